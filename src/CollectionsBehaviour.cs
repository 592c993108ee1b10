using UnityEngine;

/// <summary>
/// Collection menu: links the book, the separator tabs and the page labels, and opens on a
/// requested sticker or on the first collection.
/// </summary>
public class CollectionsBehaviour : MonoBehaviour {
    // Index to sticker which the collection has to got to
	public static int LastGotSticker = -1;

    // If Start has already been called
	private bool started;

    // CollectionBook object reference, which is inside CollectionBook Game Object
	private CollectionsBookBehaviour book;

    // CollectionMenuBlock object reference which is inside Block Game Object
	private CollectionMenuBlockBehaviour block;

    // List of UICheckbox which belong to Separadores to use them to check if user has clicked on some one and activate it if user has not
	private UICheckbox[] separators;

    // Collections have a small arrow to go to next page or to previous page, this is the label which shows a more descriptive info for user
	private UILabel[] changePageLabels;

    // Awake should get the objects and store them for easy access while user is in CollectionMenu
	void Awake()
	{
		book = transform.Find("CollectionsBook").GetComponent<CollectionsBookBehaviour>();
		block = transform.Find("Block").GetComponent<CollectionMenuBlockBehaviour>();

		started = false;

		// Also get separators, which are the collections name, and store their UI checkboxes
		Transform separatorRoot = transform.FindChild("Main Panel/Center Anchor/Separadores");
		separators = separatorRoot.GetComponentsInChildren<UICheckbox>();

		Transform changePageButtons = transform.FindChild("Buttons");
		// Sized by the number of children of Buttons, but only the two named buttons are filled
		// in. Extra slots would stay null.
		changePageLabels = new UILabel[changePageButtons.childCount];

		int i = 0;
		foreach (string item in new string[] { "Previous Button", "Next Button"})
		{
			changePageLabels[i] = changePageButtons.FindChild(string.Format("{0}/Label", item)).GetComponent<UILabel>();
			i++;
		}

		// Register collection and page change listenes
		book.onCollectionChange += OnCollectionChange;
		book.onPageChange += OnPageChange;

		book.onCollectionChange += block.OnCollectionChange;
	}

    // Check if book .started.... finally.. start the menu. Initialize header bar
    void OnEnable()
	{
		// Minimize menu requirements like Header
		HUDBehaviour.instance.SetMiniprofileActive(true);
		HUDBehaviour.instance.SetSettingsActive(false);
		HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);

		// If onEnable happens later, e.g. during second return from a menu visit, then Start has to be explicity called to avoid user input blocking due to OnEnablew being later called than the SetOnClickObject
		if(started)
			Start();

		// VIP skin visual indicator
        transform.FindChild("VipSkin").gameObject.SetActive(false);
		transform.FindChild("Discount").gameObject.SetActive(false);
		transform.FindChild("Discount/Label").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize("vip_discount", GameInfo.instance.GetValue("vip_user", "config").ToString());
	}

    // Move the book to the last sticker visited or the first sticker in case of LastSticker = -1
	void Start () {
		started = true;
		if(LastGotSticker != -1)
		{
			book.GoToItem(LastGotSticker);
			LastGotSticker = -1;
		}
		else
			book.GoToCollection(0);
	}

    // Deactivates others collections and activates current collection, marks separators also
    public void OnClickSeparator(object sender)
	{
		// This ensures that when pressing yellow buttons for book change, separator is checked as a chain reaction
		GameObject senderGameObject = sender as GameObject;
		if (senderGameObject != null)
		{
			UICheckbox activeCheckbox = senderGameObject.GetComponent<UICheckbox>();
			if (activeCheckbox != null)
			{
				if (activeCheckbox.isChecked)
				{
					int nCollection = 0;
					// If the checkbox is not among the separators, nCollection ends equal to
					// separators.Length and that value is passed on.
					for (; nCollection < separators.Length; nCollection++)
					{
						if (activeCheckbox == separators[nCollection])
							break;
					}
					book.GoToCollection(nCollection);
				}
			}
		}
	}

    // Marks Collection separatos as active
    private void OnCollectionChange(int collectionIndex)
	{
		separators[collectionIndex].isChecked = true;
	}

    // Updates previous, next labels to show user current page
    private void OnPageChange(int firstIndexPage, int totalPages)
	{
		for (int i = 0; i < changePageLabels.Length; i++)
		{
			// Labels show consecutive 1-based page numbers, e.g. a first index of 2 with 10 pages
			// gives "3/10" and "4/10".
			changePageLabels[i].text = string.Format("{0}/{1}", firstIndexPage + i + 1, totalPages);
		}
	}
}
