/*
 * A Unity menu for the avatar shop that lets the user dress an avatar, see the price of what is
 * worn, and buy and save the outfit. Update waits for the user objects to be marked dirty before
 * DoOnEnable loads the facial tab, the body texture and the profile labels. Checking an item in
 * the paged grid calls vestir, which uses ActivateItem and DeactivateItem to keep slotsConfigured,
 * the map from slot to the complement worn there, and to show or hide the matching SlotBehaviour.
 * InPorgressObjects counters track pending downloads; when one reaches zero, LoadEnded either
 * fills the saved-default cache or shows a connection popup. comprar buys the unowned complements,
 * merges the shown slot textures into one PNG, uploads it and stores an "id:colour" avatar
 * configuration string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using CyteTec.Localization;

using UnityEngine;

using System.Text;

public class shopAvatarBehaviour : MonoBehaviour, IMenu
{
    /// <summary>
    /// Raised through the static event after the first facial tab load in DoOnEnable; since the
    /// event is static, every enabled instance that subscribed in OnEnable receives it.
    /// </summary>
    public delegate void OnBlockLoaded();
    public static event OnBlockLoaded onBlockLoaded;
    
    /// <summary>
    /// Each match is a decimal complement id, optionally followed by a colon and exactly eight hex
    /// digits. Matching "12:ffffffff, 34" gives id 12 with that colour, then id 34 with an empty
    /// colour group; separators between entries are skipped by NextMatch. GetAvatarConfig writes
    /// the same shape.
    /// </summary>
    private static Regex AVATARCONFIG_PARSER = new Regex(
        "(?<id>\\d+)"                       /* complement id */
        + "(\\s*:\\s*(?<colour_hex>[\\da-f]{8}))?" /* colour as hex argb (optional) */,
        RegexOptions.IgnoreCase);
    
    /// <summary>
    /// Set by SelectTab on a tab change and kept on page changes; onDragFinished reloads this tab,
    /// and DeactivateItem destroys the item only while it equals "carrito".
    /// </summary>
    private string currentTab = string.Empty;
    
    private const string SLOT_BODY = "cuerpo";
    private const string SLOT_DRESS = "vestido";
    private const string SLOT_SHIRT = "camiseta";
    private const string SLOT_JEANS = "pantalon";
    /// <summary>
    /// Sentinel meaning "no complement", used for an empty previous slot occupant, as vestir's
    /// default id and as the int ShowPalette's "attach to this menu" value.
    /// </summary>
    private const int INVALID_COMPLEMENT_ID = -1;
    /// <summary>
    /// Palette key used by ShowHideSkinPalette; it shares its string with SLOT_BODY.
    /// </summary>
    private const string SKIN_PALETTE = "cuerpo";

    /// <summary>
    /// Page size for the grid. LoadTab shows at most this many items per page and derives numPages
    /// from it.
    /// </summary>
    public int itemsPerTab = 30;
    /// <summary>
    /// Minimum vertical distance between the SpringPanel target and the panel's position for a
    /// finished drag to change page.
    /// </summary>
    public int tabSensitivity = 140;
    /// <summary>
    /// Minimum absolute vertical drag movement that returns to the previous page when the grid is
    /// almost empty and no spring is active.
    /// </summary>
    public float pressSensitivity = 0.02f;

    private bool gotDress;
    private bool gotShirt;
    private bool gotJeans;
    /// <summary>
    /// Cached result of TotalPrice; only recomputed when totalPriceDirty is set.
    /// </summary>
    private int totalPrice;
    private bool totalPriceDirty;
    /// <summary>
    /// Grid items keyed by their root GameObject, with complementIdToItem as the reverse map;
    /// RegisterItem fills both and UnregisterItem and Clear empty them.
    /// </summary>
    private Dictionary<GameObject, int> itemToComplementId = new Dictionary<GameObject, int>();
    private Dictionary<GameObject, int> itemAvatarToComplementId = new Dictionary<GameObject, int>();
    private Dictionary<int, GameObject> complementIdToItem = new Dictionary<int, GameObject>();
    private Dictionary<int, GameObject> complementAvatarIdToItem = new Dictionary<int, GameObject>();
    /// <summary>
    /// Slot name to the complement currently worn in it. This is what TotalPrice prices, comprar
    /// buys and saves, and ActivateGrid uses to tick items.
    /// </summary>
    private Dictionary<string, int> slotsConfigured;
    /// <summary>
    /// One SlotBehaviour per backend "slot" object, created in Awake and parented under the avatar
    /// anchor.
    /// </summary>
    private Dictionary<string, SlotBehaviour> slotToBehaviour;
    private GameObject creditsGameObject;
    private GameObject usernameGameObject;
    private GameObject levelLabel;
    private GameObject flagGameObject;
    private GameObject totalGameObject;
    private Transform avatarReference;
    private SlotBehaviour bodySlot;
    /// <summary>
    /// Slot name to the slots listed in its "associated" field; putting something in the slot
    /// clears those slots.
    /// </summary>
    private Dictionary<string, string[]> slotsToDeactivate;
    /// <summary>
    /// Slot name to the palette key that ShowPalette opens when a complement is worn there.
    /// </summary>
    private Dictionary<string, string> slotToPalette;
    /// <summary>
    /// Slot name to the avatarcomplement whose "name" equals the slot's "model" field; its image is
    /// drawn as the mannequin behind each grid item.
    /// </summary>
    private Dictionary<string, BackendGameObjectInfo> slotToModel;
    private List<string> NameRootGridsElementTempNoDestroy;
    private int previousComplemenId;
    private int newComplementId;
    /// <summary>
    /// Body id taken from SetBody's first entry; comprar adds it to the saved configuration with
    /// the body colour but never buys it.
    /// </summary>
    private int bodyId;
    private bool VIPUser = false;
    /// <summary>
    /// Cleared by any failed texture download. While false, vestir ignores dressing and LoadEnded
    /// shows the connection popup instead of filling the default cache.
    /// </summary>
    private bool okFullLoad;
    /// <summary>
    /// Maps complement pixel offsets onto the avatar: a slot is shown at texturesOrigin plus offset
    /// times texturesAvatarRatio. CombineTextures inverts this to get pixel positions back. SetBody
    /// replaces both values once the body texture is known.
    /// </summary>
    private Vector2 texturesOrigin;
    private float texturesAvatarRatio;
    /// <summary>
    /// Slot name to the complement from the saved configuration, then topped up with owned gender
    /// defaults by AddDefaultCacheAvatarComplements. DeactivateItem restores from it when a
    /// non-removable slot is emptied.
    /// </summary>
    private Dictionary<string, int> avatarCacheSlots;
    /// <summary>
    /// Slots whose backend "removible" field is "false"; only these trigger the restore logic in
    /// DeactivateItem.
    /// </summary>
    private HashSet<string> slotsNotRemovable;
    /// <summary>
    /// Counters of pending work: body download, item and tab loads, and a page change started by a
    /// drag. The first two trigger LoadEnded when they reach zero.
    /// </summary>
    private InPorgressObjects inProgressSetBody;
    private InPorgressObjects inProgressObjects;
    private InPorgressObjects inProgressTabs;
    private bool bodySet;
	/// <summary>
	/// The UITable whose children are the items of the current page; its parent holds the
	/// UIDraggablePanel and SpringPanel used for paging.
	/// </summary>
	private GameObject tabGrid;
	private GameObject facialTabButton;
	private bool loadingTab;
    /// <summary>
    /// Created in Awake; the LoadingTab property locks on it, so the property must not be used
    /// before Awake has run.
    /// </summary>
    private object loadingLock;
    /// <summary>
    /// Zero-based page of currentTab shown in the grid, and the page count computed by the last
    /// LoadTab.
    /// </summary>
    private int currentPage;
    private int numPages;
    /// <summary>
    /// Filtered ids of the current tab across all pages; filled by LoadAvatarComplements only when
    /// empty, and cleared by SelectTab on a tab change.
    /// </summary>
    private List<int> totalItemsToShow;
    /// <summary>
    /// Start-up gate stepped by Update and reset to 0 by every OnEnable.
    /// </summary>
    private int initedCount = 0;

    /// <summary>
    /// Set by DeactivateItem and reset by CompleteProcessActivateItem. While true, an activation
    /// into an empty slot, such as a restore from avatarCacheSlots, does not open the colour
    /// palette.
    /// </summary>
    private bool ItemDeactivate;

    /// <summary>
    /// The slot the open colour palette recolours; ShowPalette sets it, HidePalette sets it to
    /// null, and ColorDealer ignores colours while it is empty.
    /// </summary>
    private string slot;

    /// <summary>
    /// Raised by OnInProgressChange each time the object counter drops to zero.
    /// </summary>
    private event EventHandler onReady;

    /// <summary>
    /// Filled in Awake by pushing slot names in backend order, so enumerating it yields the reverse
    /// order. CombineTextures builds its layer list in this order. Static, so every instance shares
    /// it and Awake clears it first.
    /// </summary>
    private static Stack<string> slotOrder = new Stack<string>();

	/// <summary>
	/// Static, so it outlives this instance; DoOnEnable passes it to PopupRecommendationBehaviour
	/// and stores the value returned.
	/// </summary>
	private static bool isActivePopupRecommendation=false; //Se activará cuando se haya mostrado el popup de recomendaciones

    public enum blocks_type
    {
        BODY,
        TABS,
        ARMCHAIR
    }

    /// <summary>
    /// Sum of the prices of worn complements the account does not own. VIP accounts pay
    /// ceil(price/100 × (100 − vip_user config)): a price of 250 with a config value of 20 gives
    /// ceil(2.5 × 80) = 200.
    /// </summary>
    public int TotalPrice
    {
        get
        {
            if (totalPriceDirty)
            {
                totalPrice = 0;

                List<int> keys = new List<int>();
                foreach (string slot in slotsConfigured.Keys)
                    keys.Add(slotsConfigured[slot]);

                // Owned complements are free and never count toward the total.
                foreach (int complementId in keys)
                {
                    if (Account.instance.HasObject(complementId))
                        continue;

                    BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[complementId];
                    int priceMod = Account.instance.IsVIP ?
                        Mathf.CeilToInt(((int)objectInfo["price"] / 100f) * (100 - Convert.ToInt32(GameInfo.instance.GetValue("vip_user", "config"))))
                        : (int)objectInfo["price"];
                    totalPrice += priceMod;
                }
            }

            // The flag is cleared on every read, so a later change only shows up after something
            // marks the total dirty again.
            totalPriceDirty = false;
            return totalPrice;
        }
        // The assigned value is ignored; any assignment, such as TotalPrice = 0, only forces a
        // recount on the next read.
        private set
        {
            totalPriceDirty = true;
        }
    }

    public bool LoadingTab
    {
        get
        {
            lock (loadingLock)
            {
                return loadingTab;
            }
        }
        private set
        {
            lock (loadingLock)
            {
                loadingTab = value;
            }
        }
    }

    /// <summary>
    /// Forces a recount and writes it to the total label; vestir calls this after every dress or
    /// undress.
    /// </summary>
    public void SetTotalPrice()
    {
        totalPriceDirty = true;

        SetTotal(TotalPrice);
    }

    /// <summary>
    /// Caches UI children by path, creates the progress counters, and builds the per-slot tables
    /// from every backend "slot" object. The paths must exist in the prefab, or FindChild returns
    /// null and the following dereference throws.
    /// </summary>
    void Awake()
    {
        inProgressSetBody = new InPorgressObjects();
        inProgressSetBody.onChange += OnInProgressSetBody;

        inProgressObjects = new InPorgressObjects();
        inProgressObjects.onChange += OnInProgressChange;

        inProgressTabs = new InPorgressObjects();

        // All slot behaviours are parented here, and avatarReference inside it gives SetBody the
        // rectangle the body must fit.
        Transform atachLeft = transform.FindChild("Profile/atachLeft/Avatar");
        avatarReference = atachLeft.FindChild("reference");
        creditsGameObject = transform.FindChild("Profile/Coins/Label").gameObject;
        usernameGameObject = transform.FindChild("Profile/Name/Label").gameObject;
        levelLabel = transform.FindChild("Profile/Level/Label").gameObject;
        flagGameObject = transform.FindChild("Profile/Bandera/Texture").gameObject;
        totalGameObject = transform.FindChild("PrecioTotal/Total").gameObject;
		facialTabButton = transform.FindChild("Tabs/Facial").gameObject;

		tabGrid = transform.FindChild("Grid/Root/ClippingPanel/Grid").gameObject;
		// Drag-end events drive paging; OnDestroy removes this handler.
		tabGrid.transform.parent.GetComponent<UIDraggablePanel>().onDragFinishedWithSensitivity += onDragFinished;

        NameRootGridsElementTempNoDestroy = new List<string>(new string[] { "CarritoRoot" });

        itemToComplementId = new Dictionary<GameObject, int>();
        complementIdToItem = new Dictionary<int, GameObject>();

        // Each slot is placed 0.1 further down the z axis than the previous one, in backend order,
        // giving every slot its own depth.
        float zOrder = 0f;
        slotsToDeactivate = new Dictionary<string, string[]>();
        slotToBehaviour = new Dictionary<string, SlotBehaviour>();
        slotToPalette = new Dictionary<string, string>();
        slotToModel = new Dictionary<string, BackendGameObjectInfo>();
        slotsNotRemovable = new HashSet<string>();
        // Get slots dictionary
        ICollection<int> facials = GameInfo.instance.GetIdsForShopAvatarTab("facial");
        ICollection<int> models = GameInfo.instance.GetIdsForShopAvatarTab("model");

        foreach (int id in GameInfo.instance.GameObjects.GetIdsByType("slot"))
        {
            BackendGameObjectInfo slotInfo = GameInfo.instance.GameObjects[id];
            string slotName = slotInfo["name"].ToString();
            string associated = slotInfo["associated"].ToString();
            string palette = slotInfo["palette"].ToString();
            SlotBehaviour slotBehaviour = SlotBehaviour.InstanceNew(slotName);

            slotToBehaviour[slotName] = slotBehaviour;
            // Splits on commas with any surrounding whitespace, so "a , b" gives two slot names.
            slotsToDeactivate[slotName] = Regex.Split(associated, "\\s*,\\s*");
            slotToPalette[slotName] = palette;

            // slot -> model slot

            string model = (string)slotInfo["model"];

            // First avatarcomplement whose name equals the slot's model wins. A slot with no match
            // gets no slotToModel entry, and building an item for it fails inside
            // InstantiateComplementGameObject's try block.
            IEnumerable<int> ids = GameInfo.instance.GameObjects.GetIdsByType("avatarcomplement");
            foreach (int idc in ids)
            {
                BackendGameObjectInfo objectModelSlot = GameInfo.instance.GameObjects[idc];
                if(objectModelSlot["name"].ToString().Equals(model))
                {
                    slotToModel[slotName] = objectModelSlot;
                    break;
                }
            }
            // Avatar positioning
            slotBehaviour.transform.parent = atachLeft;
            slotBehaviour.transform.localScale = Vector3.one;
            slotBehaviour.transform.localPosition = new Vector3(0, 0, zOrder);
            zOrder -= 0.1f;

            // Cache body
            if (slotName == SLOT_BODY)
                bodySlot = slotBehaviour;

            // According to removible
            if(((string)slotInfo["removible"]).Equals("false"))
                slotsNotRemovable.Add(slotName);
        }

        slotsConfigured = new Dictionary<string, int>();

        // Stack for item order
        slotOrder.Clear();
        // Second pass over the same slot ids to refill the shared stack.
        foreach (int id in GameInfo.instance.GameObjects.GetIdsByType("slot"))
        {
            BackendGameObjectInfo slotInfo = GameInfo.instance.GameObjects[id];
            string slotName = slotInfo["name"].ToString();

            slotOrder.Push(slotName);
        }

        loadingLock = new object();
		
        totalItemsToShow = new List<int>();
		initedCount = 0;
    }

	private void RememberShowPopupRecommendation()
    {
		isActivePopupRecommendation=true;
    }

    /// <summary>
    /// Two-step start-up gate. The first frame that sees userObjectsDirty moves to 1, and the
    /// following frame runs DoOnEnable. After the count reaches 2, nothing more happens here
    /// until OnEnable sets it back to 0.
    /// </summary>
    void Update()
    {
		if (initedCount==0){
			if (GameInfo.instance.userObjectsDirty){
				initedCount++;
			}
		} else if (initedCount==1){
			initedCount++;
			DoOnEnable();
		}
    }

	/// <summary>
	/// Runs on every activation. It shows a waiting popup whose cancel goes back, hides HUD parts
	/// and subscribes handlers; the real loading is delayed to DoOnEnable via Update.
	/// </summary>
	void OnEnable()
    {
        // We must check if user has VIP
        VIPUser = Account.instance.GetUserObjectAmount("vip_user") > 0;

        // The popup stays up until a progress counter handler sees the object counter at zero and
        // hides it.
        WaitingPopUpBehaviour.instance.Show(() =>
                                         {
                                             MenuControllerBehaviour.instance.GoBack();
                                         });
        
        HUDBehaviour.instance.SetMiniprofileActive(false);
        HUDBehaviour.instance.SetSettingsActive(false);
        HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);

        // Static event; unsubscribed in OnDisable so a disabled menu does not react to another
        // instance's block load.
        shopAvatarBehaviour.onBlockLoaded += _OnBlockLoaded;
        ToroBarBehaviour.Instance.SetEnableMiniProfile(false);

        // Setup event handlers, released in OnDisable
        Account.instance.onCreditsUpdated += onCreditUpdate;
        PopupRecommendationBehaviour.instance.onRemeberRecommendationPopup += RememberShowPopupRecommendation;

        // Every enable loads the menu again through Update.
        initedCount = 0;
    }

	/// <summary>
	/// Loads the shop once user objects are ready: VIP or normal skin, facial tab, profile labels,
	/// flag and body texture. The facial tab's completion raises onBlockLoaded, which dresses the
	/// saved avatar.
	/// </summary>
	void DoOnEnable(){
		transform.FindChild("VipSkin").gameObject.SetActive(Account.instance.IsVIP);
		transform.FindChild("NormalSkin").gameObject.SetActive(!Account.instance.IsVIP);
		transform.FindChild("Discount").gameObject.SetActive(!Account.instance.IsVIP);

        // One anonymous entry is held until _OnBlockLoaded releases it, so the object counter
        // cannot reach zero and run LoadEnded before the saved outfit and the facial tab have
        // queued their own downloads.
        inProgressObjects.Reset();
        inProgressObjects.AddAnonymous();

		// Any failed texture download clears this flag. LoadEnded then shows the connection popup,
		// and vestir ignores further dressing. Set before the first load starts, since a tab with
		// nothing to load ends at once.
		okFullLoad = true;

		// Load facial
		StartCoroutine(LoadTab("facial", () =>
		{
			// Invoked through the static event, so every subscribed instance runs _OnBlockLoaded.
			shopAvatarBehaviour.onBlockLoaded();
		}));

		// Set total price
		TotalPrice = 0;

		// Complement out of the body
		texturesAvatarRatio = 1;
		texturesOrigin = new Vector2
			(bodySlot.transform.localPosition.x, bodySlot.transform.localPosition.y);

		// Configure credit
		SetCredits(Account.instance.Credits);
		
		// Configure username
		usernameGameObject.GetComponent<UILabel>().text = Account.instance.GetUserValueObject<string>("userName");
		SetLevel(Account.instance.level);
		
		// Configure flag
		flagGameObject.GetComponent<Texture2DCached>().CacheUrl(Account.instance.FlagURL, (texture) =>
		{
			// this != null uses Unity's destroyed-object check, so a flag arriving after the menu
			// is destroyed is dropped.
			if (texture != null && this != null)
			{
				flagGameObject.GetComponent<UITexture>().mainTexture = texture;
			}
		});

		// Body urlavatares
		StartCoroutine(SetBody(GameInfo.instance.GetInfoBodyAvatarGender(Account.instance.GenderSelected)));

		// If user need a Popup for show we will use it
		isActivePopupRecommendation = PopupRecommendationBehaviour.instance.RememberShowPopupRecommendation
			(isActivePopupRecommendation);
    }
	
	/// <summary>
	/// Undoes OnEnable: clears the grid and the worn state, unsubscribes handlers and frees the
	/// texture cache.
	/// </summary>
	void OnDisable()
	{
		Clear();
        
		Account.instance.onCreditsUpdated -= onCreditUpdate;
		TextureCache.instance.FreeCache();

        shopAvatarBehaviour.onBlockLoaded -= this._OnBlockLoaded;

        PopupRecommendationBehaviour.instance.onRemeberRecommendationPopup -= RememberShowPopupRecommendation;
    }

	/// <summary>
	/// Removes the drag handler added in Awake.
	/// </summary>
	void OnDestroy() {
		tabGrid.transform.parent.GetComponent<UIDraggablePanel>().onDragFinishedWithSensitivity -= onDragFinished;
	}

	/// <summary>
	/// Forgets worn complements and grid registrations, hides every slot but the body, and destroys
	/// the grid items. avatarCacheSlots and totalItemsToShow are not touched here.
	/// </summary>
	void Clear()
	{
        itemToComplementId.Clear();
        complementIdToItem.Clear();
		slotsConfigured.Clear();
		
		foreach (KeyValuePair<string, SlotBehaviour> item in slotToBehaviour)
		{
			if (item.Key == SLOT_BODY)
				continue;

			item.Value.Hide();
		}

		// Destroy is deferred to the end of the frame, so the children stay in the grid for the
		// rest of this frame.
		foreach (Transform child in tabGrid.transform)
		{
			Destroy(child.gameObject);
		}
	}

    /// <summary>
    /// Fills the avatar-side item maps in both directions; a later call with the same id or item
    /// overwrites the earlier entry.
    /// </summary>
    private void RegisterItemAvatar(int id, GameObject item)
    {
        itemAvatarToComplementId[item] = id;
        complementAvatarIdToItem[id] = item;
    }

	/// <summary>
	/// Records a grid item in both directions so a checkbox can find its complement and a
	/// complement its item; overwrites on a repeated id or item.
	/// </summary>
	private void RegisterItem(int id, GameObject item)
	{
        itemToComplementId[item] = id;
		complementIdToItem[id] = item;
	}

    /// <summary>
    /// Rebuilds the saved outfit from Account.AvatarConfig. Each entry is looked up; a body entry
    /// only recolours the body slot. Any other entry is marked worn, cached for restores, and its
    /// texture is downloaded into a temporary item, then dressed through vestir, recoloured and the
    /// temporary item destroyed. An empty or null configuration dresses nothing but still gives an
    /// empty cache.
    /// </summary>
    private void dressFirstTime()
    {
        string avatarConfig = Account.instance.AvatarConfig;

        avatarCacheSlots = new Dictionary<string, int>();
        if (!string.IsNullOrEmpty(avatarConfig))
        {
            // Scans the whole string match by match; text that is not an id is skipped.
            Match match = AVATARCONFIG_PARSER.Match(avatarConfig);
            while (match.Success)
            {
                int complementId = int.Parse(match.Groups["id"].Value);
                string colourHex = match.Groups["colour_hex"].Value;

                BackendGameObjectInfo complementInfo = GetElement(complementId);
                if (complementInfo != null)
                {
                    Dictionary<string, object> complement = (Dictionary<string, object>) complementInfo["info"];
                    string url = (string) complement["url"];
                    string slot = (string) complement["slot"];

                    // The body is never bought or dressed from here; only its colour is taken from
                    // the configuration.
                    if (slot == SLOT_BODY)
                    {
                        bodySlot.SetColor(ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(colourHex));
                    }
                    else
                    {
                        // One counter entry per complement, released by the download callback or
                        // by the catch below, so LoadEnded waits for every saved complement.
                        inProgressObjects.AddAnonymous ();

                        GameObject item;
                        try
                        {
                            InstantiateComplementGameObject(out item, complementInfo, complementInfo);

                            slotsConfigured[slot] = complementId;
                            GameObject texture = item.transform.FindChild("Checkbox/texture").gameObject;
                                
                            // Add throws for a second entry in the same slot; the catch logs it
                            // and releases the counter, and that entry's texture is not loaded.
                            avatarCacheSlots.Add(slot, complementId);
                            
                            // ***** SECTION:  CARGA EN SLOT
                            texture.transform.GetComponent<Texture2DCached>().CacheUrl(url, textureCached =>
                            {
                                // ***** SECTION:  CARGA BODY
                                vestir(true, textureCached, null, complementId);
                                    
                                // ***** SECTION:  CARGA TEXTURA / COLOR
                                slotToBehaviour[slot].SetColor(ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(colourHex));
                                    
                                // The temporary item only hosted the download; the texture now
                                // lives on the slot behaviour.
                                DestroyComplementGameObject(item);

                                inProgressObjects.RemoveAnonymous ();
                            });
                        }
                        catch (Exception exception)
                        {
                            Logging.LogError(exception.ToString(), exception);
                            inProgressObjects.RemoveAnonymous ();
                        }
                    }
                }
                
                match = match.NextMatch();
            }
        }
    }		
	
	#region BLOCKS
	/// <summary>
	/// Handles the facial tab's first load: hides the progress HUD, dresses the saved outfit, ticks
	/// the facial tab button and reloads that tab through SelectTab. The DoOnEnable counter entry
	/// is released last, after dressFirstTime has added its own entries.
	/// </summary>
	private void _OnBlockLoaded()
	{
        ProgressHUD.instance.Hide();

        //Load first time all data for each slot content
        dressFirstTime();

		// Deactivate current grid
		DeactivateGrid(tabGrid, () => {});

		// Enable facial tab
		facialTabButton.GetComponent<UICheckbox>().isChecked = true;
		facial();

        // Release once, since this was incremented from OnEnable.
        inProgressObjects.RemoveAnonymous ();
    }

    /// <summary>
    /// The cart: ids of worn complements the account does not own, in slotsConfigured's key order.
    /// </summary>
    private List<int> carritoElements()
    {
        List<int> listComplementsId = new List<int>();

        foreach (string slot in slotsConfigured.Keys)
        {
            if (Account.instance.HasObject(slotsConfigured[slot]))
                continue;

            listComplementsId.Add(slotsConfigured[slot]);
        }

        return listComplementsId;
    }

    /// <summary>
    /// Coroutine that fills the grid with one page of the tab. It builds the filtered id list if
    /// needed, computes the page count, instantiates and registers one item per frame, ticks owned
    /// items, then calls onDone.
    /// </summary>
    private IEnumerator LoadTab(string bdTab, Action onDone = null)
	{
        TextureCache.instance.FreeCache();

		// The grid must be emptied first, as SelectTab does through DeactivateGrid; otherwise this
		// returns without loading and without calling onDone.
		if (tabGrid.transform.GetChildCount() > 0)
			yield break;

        // 1. Get tab backend element for items
        ICollection<int> tabComplementsId = null;
        // "carrito" is the cart of unowned worn items, "armario" the account's owned complements,
        // and any other name a backend shop tab.
        switch (bdTab)
        {
            case "carrito":
                tabComplementsId = carritoElements();
                break;
            case "armario":
                tabComplementsId = Account.instance.GetUserObjectsByType("avatarcomplement");
                break;
            default:
                tabComplementsId = GameInfo.instance.GetIdsForShopAvatarTab(bdTab);
                break;
        }

        // Kept across page changes, so the filter runs only on the first page of a tab.
        if (totalItemsToShow.Count == 0)
            LoadAvatarComplements(bdTab, new List<int>(tabComplementsId));

        // 2. Get sublist
        int itemsToShow = 0;
        // Page size capped by the number of items: 12 items give 12, 65 items give 30.
        if (totalItemsToShow.Count < itemsPerTab)
        {
            itemsToShow = totalItemsToShow.Count;
        }
        else
        {
            itemsToShow = itemsPerTab;
        }
        
        // Compute valores numpage
        numPages = totalItemsToShow.Count / itemsPerTab + (totalItemsToShow.Count % itemsPerTab == 0 ? 0 : 1);

        // Generamos el startIndex
        int startItem = currentPage * itemsPerTab;
        // Page start is currentPage × itemsPerTab and the end is capped at the list length; with
        // 65 items, page 2 runs from 60 to 65, showing 5 items.
        int finishItem = startItem + itemsToShow <= totalItemsToShow.Count ? startItem + itemsToShow : totalItemsToShow.Count;

        // 3. Read loaded data
        for (int i = startItem; i < finishItem; i++)
        {
            // ***** SECTION: LOAD OBJECT SELECTION
            BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[totalItemsToShow[i]];

            if (objectInfo != null)
            {
                // ******** LOAD ITEM
                GameObject item;

                InstantiateComplementGameObject(out item, objectInfo, objectInfo, tabGrid);

                // ***** SECTION: ITEM CREATION AND REGISTER
                if (item != null)
                {
                    RegisterItem(totalItemsToShow[i], item);
                    
                    // ******** CONFIGURE CHECKBOX
                    if (Account.instance.HasObject(totalItemsToShow[i]))
                        item.transform.FindChild("Checkbox").GetComponent<UICheckbox>().isChecked = true;
                }
            }

            // One item per frame spreads instantiation and the downloads it starts over several
            // frames.
            yield return new WaitForEndOfFrame();
        }

        if (onDone != null)
            onDone();
    }

	/// <summary>
	/// Appends to totalItemsToShow the ids that exist and are owned, unisex ("u") or of the user's
	/// gender; a non-owned item for the other gender is dropped. The list is not cleared here.
	/// </summary>
	private void LoadAvatarComplements (string bdTab, List<int> rawList)
	{
        string userGender = Account.instance.GetUserValue("gender");

		for (int i = 0; i < rawList.Count; i++)
        {
            BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[rawList[i]];
            if (objectInfo != null)
            {
                // ***** SECTION: CONFIGURE BASE DATA
                string objectGender = (string)objectInfo["gender"];
                bool fromMyGender = objectGender == "u" || objectGender == userGender;

                bool owned = Account.instance.HasObject(objectInfo.Id);
                
                // ***** SECTION: FILTERS
                // GENDER
                bool rejected = !owned && !fromMyGender;
                if (rejected)
                    continue;

                totalItemsToShow.Add(rawList[i]);
            }
        }
	}

    /// <summary>
    /// Builds a shop item from the Item prefab: price or status label, mannequin and complement
    /// textures scaled to fit. Body-slot complements are skipped and item stays null. Every exit
    /// path releases the counter entry it adds: a failed download, a finished layout or an
    /// exception during setup.
    /// </summary>
    private void InstantiateComplementGameObject(out GameObject item, BackendGameObjectInfo objectInfo, BackendGameObjectInfo complementInfo, GameObject grid = null, Action<bool> done = null)
	{
		// ***** SECTION: CONFIGURE BASE DATA
		string slot = (string)complementInfo["slot"];

		item = null;
		if (slot != SLOT_BODY)
		{
            inProgressObjects.AddAnonymous ();

            string url = (string)complementInfo["url"];
            Vector2 offset = new Vector2(float.Parse(complementInfo["offsetX"].ToString()), float.Parse(complementInfo["offsetY"].ToString()));

            int complementId = (int)objectInfo["id"];
			int price = Account.instance.IsVIP ?
				Mathf.CeilToInt( ((int)objectInfo["price"] / 100f) * (100 - Convert.ToInt32(GameInfo.instance.GetValue("vip_user", "config"))) ) 
					: (int)objectInfo["price"];
            // True when the complement's "vip" field is "0"; this value decides whether a non-VIP
            // user sees the VIP label.
            bool vip = ((string)complementInfo["vip"]).Equals("0");
            
            // ***** SECTION: STRING SELECTION
            string priceString = string.Empty;
            bool modifyAlpha = false;
            // Owned items show the wardrobe label. Unowned items show the price, discounted for
            // VIP accounts, unless they are VIP-only and the user is not VIP; then they show the
            // VIP label and are dimmed to half alpha.
            if (!Account.instance.HasObject(complementId))
            {
                if (!vip || (vip && Account.instance.IsVIP))
                {
                    string pricenS = price.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo);
                    // Appended after the number formatted with the current culture.
                    char add = '≠';
                    priceString = pricenS + add;
                }
                else
                {
                    priceString = Localization.Localize("VIP");
                    modifyAlpha = true;
                }
            }
            else
            {
                priceString = Localization.Localize("ARMARIO");
            }

            // ***** SECTION: LOAD OBJECTS
            try
            {
                // ***** SECTION: LOAD ITEM
                item = Instantiate(Resources.Load("ShopAvatar/Item")) as GameObject;
                // Grid items are named with their five-digit child index, then the id: the 7th
                // child with id 123 becomes "00007_ItemId_123". GetItemInTab parses the id back
                // from this.
                item.name = grid == null ? complementId.ToString() :
                    string.Format("{1:00000}_ItemId_{0}", complementId, grid.transform.childCount);

                //Ponemos el item como hijo del grid
                //Y reposicionamos la tabla para que 
                //no se superpongan los elementos
                item.transform.parent = grid == null ? null : grid.transform;
                grid.GetComponent<UITable>().repositionNow = grid != null;
                if (grid != null)
                {
                    item.transform.localScale = Vector3.one;
                    item.transform.localRotation = Quaternion.identity;
                    item.transform.localPosition = Vector3.zero;

                    // Lets dragging on the item scroll the grid's panel.
                    item.transform.FindChild("Checkbox").GetComponent<UIDragPanelContents>().draggablePanel = item.transform.parent.parent.GetComponent<UIDraggablePanel>();
                    
                    // ******** CONFIGURE WARDROBE SIGN
                    item.transform.FindChild("Checkbox/Wardrobe").gameObject.SetActive(Account.instance.GetUserObjectAmount(complementId) > 0);
                    // Background sprite and wardrobe sign depend on whether the account holds at
                    // least one of the complement.
                    item.transform.FindChild("Checkbox/bigBg").GetComponent<UISprite>().spriteName = Account.instance.GetUserObjectAmount(complementId) == 0 ? "level_panel" : "level_panel3";
                }
                else
                {
                    item.SetActive(false);
                }

                // ******** CONFIGURE PRICE
                item.transform.FindChild("Checkbox/Precio").GetComponent<UILabel>().text = priceString;

                // ***** SECTION: LOAD MODELS
                // ******** CREATION (URL)
                string urlModel = string.Empty;
                Vector2 offsetModel = new Vector2();

                // Throws if the slot has no model, which the catch below turns into done(false).
                BackendGameObjectInfo nodeModel = slotToModel[slot];

                urlModel = nodeModel["url"].ToString();
                offsetModel = new Vector2(float.Parse( ((Dictionary<string,object>)nodeModel["info"])["offsetX"].ToString() )
				                              , float.Parse( ((Dictionary<string,object>)nodeModel["info"])["offsetY"].ToString() ));
                
                // Backend percentage of the box the mannequin may fill: 90 gives 0.9.
                float percentage = float.Parse( ((Dictionary<string,object>)nodeModel["info"])["percentage"].ToString() ) / 100f;
                string pivot = ((Dictionary<string, object>)nodeModel["info"])["pivot"].ToString();
                
                Transform modelTransform = item.transform.FindChild("Checkbox/Maniqui");
                Transform textureTransform = item.transform.FindChild("Checkbox/texture");
                // The mannequin is downloaded first and the complement after it. A failure in
                // either clears okFullLoad and releases the counter without laying the item out.
                modelTransform.GetComponent<Texture2DCached>().CacheUrl(urlModel, (texture) =>
                {
                    if (texture == null)
                    {
                        okFullLoad = false;
                        inProgressObjects.RemoveAnonymous ();
                        return;
                    }
                    
                    textureTransform.GetComponent<Texture2DCached>().CacheUrl(url, (texture2) =>
                    {
                        if (texture2 == null)
                        {
                            okFullLoad = false;
                            inProgressObjects.RemoveAnonymous ();
                            return;
                        }

						Vector2 modelLocalPosition = new Vector2(modelTransform.localPosition.x, modelTransform.localPosition.y);
						Vector2 modelLocalScale = new Vector2(modelTransform.localScale.x, modelTransform.localScale.y);
						
						float scaleX, scaleY, ratio;
						// Shrinks only: an axis factor is the box size over the texture size when
						// the texture is larger, else 1. Box 100×120 with mannequin 200×150 gives
						// 0.5 and 1; the smaller, times 0.9, gives a ratio of 0.45 and a mannequin
						// of 90×67.5.
						scaleX = texture.width > modelTransform.localScale.x ? modelTransform.localScale.x / texture.width : 1;
						scaleY = texture.height > modelTransform.localScale.y ? modelTransform.localScale.y / texture.height : 1;

                        ratio = Math.Min(scaleX, scaleY) * percentage;
                        modelTransform.localScale = new Vector2(texture.width * ratio, texture.height * ratio);
						// The complement uses the mannequin's ratio so both images keep their
						// relative size.
						textureTransform.localScale = new Vector2(texture2.width * ratio, texture2.height * ratio);

                        // Shifts the complement by the difference between its offset and the
                        // mannequin's, scaled: offsets (40,10) and (30,0) with ratio 0.45 move it
                        // by (4.5, 4.5).
                        Vector2 offsetDiff = (offset - offsetModel) * ratio;
                        textureTransform.localPosition = new Vector3(textureTransform.localPosition.x + offsetDiff.x
                                                                     , textureTransform.localPosition.y + offsetDiff.y
                                                                     , textureTransform.localPosition.z);

						// ***** SECTION: ADAPTATION MANIQUI TO TABLE
						//Damos posicion inicial con el offset y recolocamos el pivote
						float multiplyerY = 0;
						float multiplyerX = 0;
						// Keeps the edge or corner named by pivot where it was before rescaling.
						// Multipliers of −1, 0 or 1 pick that anchor on each axis; any other pivot
						// value leaves both at 0, so the image stays centred.
						switch (pivot) {
						case "TOPLEFT":
							multiplyerX = -1;
							multiplyerY = 1;
						break;
						case "TOP":
							multiplyerY = 1;
						break;
						case "TOPRIGHT":
							multiplyerX = 1;
							multiplyerY = 1;
						break;
						case "MIDDLELEFT":
							multiplyerX = -1;
						break;
						case "MIDDLERIGHT":
							multiplyerX = 1;
						break;
						case "BOTTOMLEFT":
							multiplyerX = -1;
							multiplyerY = -1;
						break;
						case "BOTTOM":
							multiplyerY = -1;
						break;
						case "BOTTOMRIGHT":
							multiplyerX = 1;
							multiplyerY = -1;
						break;
						
						}

						// Anchor before rescaling uses the saved position and scale. TOPLEFT at
						// (0,0) with scale 100×120 gives (−50, 60); after scaling to 90×67.5 the
						// anchor is (−45, 33.75), so both images move by (−5, 26.25).
						Vector2 modelLocalCentralPoint = new Vector2(modelLocalPosition.x + multiplyerX*(modelLocalScale.x/2f)
						                                             , modelLocalPosition.y + multiplyerY*(modelLocalScale.y/2f));
						Vector2 modelLocalCentralPointWithOffset = new Vector2(modelTransform.localPosition.x + multiplyerX*(modelTransform.localScale.x/2f)
						                                                      , modelTransform.localPosition.y + multiplyerY*(modelTransform.localScale.y/2f));
						Vector3 adapterVector = new Vector3(modelLocalCentralPoint.x - modelLocalCentralPointWithOffset.x
						                                    , modelLocalCentralPoint.y - modelLocalCentralPointWithOffset.y, 0);
						modelTransform.localPosition += adapterVector;
						textureTransform.localPosition += adapterVector;

                        // ******** CONFIGURE COLOUR
                        if (modifyAlpha)
                        {
                            // Dims locked VIP-only items.
                            modelTransform.GetComponent<UITexture>().alpha = 0.5f;
                            textureTransform.GetComponent<UITexture>().alpha = 0.5f;
                        }
                        
                        // Layout finished; this releases the entry added at the top and reports
                        // success.
                        inProgressObjects.RemoveAnonymous ();

                        if (done != null)
                            done(true);
                    });
                });
			}
            catch
            {
                // Only setup errors are caught here; the download callbacks run later, outside
                // this try.
                inProgressObjects.RemoveAnonymous ();

                if(done != null)
                    done(false);
            }
		}
    }

    /// <summary>
    /// Detaching before Destroy removes the item from its grid at once, since Destroy is deferred.
    /// DeactivateGrid relies on this when it always takes child 0.
    /// </summary>
    private void DestroyComplementGameObject(GameObject item)
    {
        item.transform.parent = null;
        //DESTROY
        Destroy(item);
    }

	#endregion

    /// <summary>
    /// Loads the gender's body, given as [id, url], into the body slot. It derives the avatar
    /// mapping from avatarReference and releases the body counter, which triggers
    /// OnInProgressSetBody.
    /// </summary>
    private IEnumerator SetBody(List<string> infoBody)
    {
        bodyId = Convert.ToInt32(infoBody[0]);
        string url = infoBody[1];
        // A single entry for the body download; reaching zero again runs LoadEnded through
        // OnInProgressSetBody.
        inProgressSetBody.Reset();
        inProgressSetBody.AddAnonymous();
        // ***** SECTION: SET BODY

        try
        {
            bodySlot.textureCached.CacheUrl(url, (texture) =>
            {
                if (texture == null)
                {
                    okFullLoad = false;
                    inProgressSetBody.RemoveAnonymous();
                    return;
                }

				// Fits the body into avatarReference's rectangle: reference 300×600 and body
				// 600×1000 give min(0.5, 0.6) = 0.5.
				texturesAvatarRatio = Math.Min(avatarReference.localScale.x / texture.width
                                               , avatarReference.localScale.y / texture.height);
				// Bottom-left corner of the reference rectangle: centred at (0,0) with size
				// 300×600, it is (−150, −300).
				texturesOrigin = new Vector2(avatarReference.localPosition.x - avatarReference.localScale.x/2
                                             , avatarReference.localPosition.y - avatarReference.localScale.y/2);

                bodySlot.Show(texture, new Vector3(texturesOrigin.x, texturesOrigin.y, 0), texturesAvatarRatio);

				// The body is moved onto the reference centre after Show.
				bodySlot.transform.localPosition = avatarReference.localPosition;

                // ******** RELEASE CACHE
                inProgressSetBody.RemoveAnonymous();
            });
        }
        catch
        {
            inProgressSetBody.RemoveAnonymous();
        }

        yield return new WaitForEndOfFrame();
    }

    private void SetLevel(int level)
	{
        levelLabel.GetComponent<UILabel>().text = level.ToString();
    }

	private BackendGameObjectInfo GetElement(int complementId)
	{
		return GameInfo.instance.GameObjects[complementId];
	}

    private void facial() {SelectTab("facial");}
    private void pelo() { SelectTab("pelo"); }
    private void ropa() { SelectTab("ropa"); }
    private void armario() { SelectTab("armario"); }
    private void carrito() { SelectTab("carrito"); }

    /// <summary>
    /// Swaps the grid to a tab, or to another page of it. A new tab resets the page, the filtered
    /// list and the scroll position; a page change keeps them. It then empties the grid, loads the
    /// page and activates it, one coroutine after another, and finally resets the scroll, hides the
    /// palette and releases the paging entry that onDragFinished took.
    /// </summary>
    private void SelectTab(string name, bool changingPage = false)
	{
        if (!changingPage)
        {
            currentPage = 0;

            currentTab = name;            
            totalItemsToShow.Clear();
            tabGrid.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
        }

        WaitingPopUpBehaviour.instance.Show(null);

        // Released at the end of ActivateGrid, so the object counter stays above zero while the
        // tab loads.
        inProgressObjects.AddAnonymous ();

        // ***** SECTION: MAKE THIS GRID INVISIBLE
		StartCoroutine(DeactivateGrid(tabGrid, () =>
        {
        		// ***** SECTION: CREATE GRID ELEMENTS AND PUT THEM INVISIBLES
			StartCoroutine(LoadTab(name, () =>
            {
					// ***** SECTION: MAKE THIS GRID VISIBLE
                StartCoroutine(ActivateGrid(tabGrid, name, () => 
                               {
                                               tabGrid.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
                        HidePalette();

                        inProgressTabs.RemoveAnonymous();
                    }));
            }));
        }));
    }

    /// <summary>
    /// Throws if the item was never registered.
    /// </summary>
    private void UnregisterItem(GameObject item)
    {
        int complementId = itemToComplementId[item];
        complementIdToItem.Remove(complementId);
        itemToComplementId.Remove(item);
    }

	/// <summary>
	/// Destroys the grid's items one per frame, unhooking each checkbox first so a later
	/// ActivateGrid does not add a second handler. It then hides the grid, its panel and its
	/// collider, and calls onDone.
	/// </summary>
	private IEnumerator DeactivateGrid(GameObject grid, Action onDone)
	{
		if (tabGrid != null)
		{
			int count = grid.transform.GetChildCount();
			
			for (int i = 0; i < count; i++)
			{
				// Always child 0: DestroyComplementGameObject detaches it, so the next item moves
				// to index 0, and the loop runs the count taken before it started.
				Transform item = grid.transform.GetChild(0);
				item.FindChild("Checkbox").GetComponent<UICheckbox>().onStateChange -= OnItemChanged;
                
                UnregisterItem(item.gameObject);
                DestroyComplementGameObject(item.gameObject);
                
                yield return new WaitForEndOfFrame();
            }
            
			grid.SetActive(false);
			grid.transform.parent.parent.FindChild("ClippingPanel").GetComponent<UIDraggablePanel>().enabled = false;
			grid.transform.parent.parent.FindChild("colliderClipping").gameObject.SetActive(false);
			grid.transform.parent.parent.gameObject.SetActive(false);
		}
		
		onDone();
	}
	
	/// <summary>
	/// Shows the grid and its panel, then for each item ticks the checkbox and cross when its
	/// complement is the one worn in its slot. OnItemChanged is attached after isChecked is set, so
	/// this restored state is not handled as a user choice.
	/// </summary>
	private IEnumerator ActivateGrid(GameObject grid, string name, Action onDone)
	{
		grid.SetActive(true);
		grid.transform.parent.parent.FindChild("ClippingPanel").GetComponent<UIDraggablePanel>().enabled = true;
		grid.transform.parent.parent.FindChild("colliderClipping").gameObject.SetActive(true);
		grid.transform.parent.parent.gameObject.SetActive(true);

		for (int i = 0; i < grid.transform.GetChildCount(); i++)
		{
			Transform item = grid.transform.GetChild(i);
			UICheckbox itemCheckbox = item.FindChild("Checkbox").GetComponent<UICheckbox>();

			// ***** SECTION: CONFIGURE COMPLEMENT CHECKED
			int complementId = itemToComplementId[item.gameObject];
            BackendGameObjectInfo complement = GetElement(complementId);

			Dictionary<string, object> complementInfo = (Dictionary<string, object>)complement["info"];

			string slot = (string)complementInfo["slot"];

			bool activate = false;
			if (slotsConfigured.ContainsKey(slot) && slotsConfigured[slot] == complementId)
			{
				activate = true;
			}
			
			item.transform.FindChild("Checkbox/Cross").gameObject.SetActive(activate);
			itemCheckbox.isChecked = activate;
			itemCheckbox.onStateChange += OnItemChanged;

			yield return new WaitForEndOfFrame();
		}

        // Releases the entry SelectTab added for this tab load.
        inProgressObjects.RemoveAnonymous ();

		onDone();
	}

	/// <summary>
	/// Checkbox handler for grid items. It toggles the cross, then dresses or undresses through
	/// vestir once the item's texture has downloaded. A VIP-only item the user neither owns nor may
	/// buy is unticked instead; an anonymous user is sent to account creation and a registrant gets
	/// the VIP popup.
	/// </summary>
	public void OnItemChanged(bool active)
	{
		if (UICheckbox.current != null)
		{
			// The checkbox's parent is the item root, which is the key RegisterItem used.
			GameObject item = UICheckbox.current.transform.parent.transform.gameObject;
			GameObject objectCross = UICheckbox.current.transform.parent.transform.FindChild("Checkbox/Cross").gameObject;
			objectCross.SetActive(active);

			if (itemToComplementId.ContainsKey(item))
			{
                GameObject objectTexture = UICheckbox.current.transform.FindChild("texture").gameObject;
                Texture texture = objectTexture.GetComponent<UITexture>().mainTexture;
                // Before the texture has arrived, nothing is dressed.
                if (texture != null)
                {
                    BackendGameObjectInfo complementInfo = GetElement(itemToComplementId[item]);
                    if (complementInfo != null)
                    {
                        Dictionary<string, object> complement = (Dictionary<string, object>)complementInfo["info"];

                        bool vip = complement["vip"].Equals("0");
						bool exists = Account.instance.HasObject(itemToComplementId[item]);

                        bool showingVipDialog = false;
						
						// Uses the same "vip" field rule as InstantiateComplementGameObject; only
						// a tick, not an untick, is blocked.
						if (active && vip && !Account.instance.IsVIP && !exists)
						{
							UICheckbox.current.isChecked = false;
							showingVipDialog = true;
						}

                        if(!showingVipDialog)
                        {
                            vestir(active, texture, item);
                        }
                        else if(vip)
                        {
                            if(Backend.instance.IsAnonymous())
                            {
                                MenuControllerBehaviour.instance.AvanceToMenuInAnyScene(
                                    "MenusScene",
                                    "MenuCreateAccount");
                            }
                            else if(Backend.instance.IsRegistrant())
                            {
                                MenuControllerBehaviour.instance.ShowVipPopup ();
                            }
                        }
                    }
                }
			}
		}
	}
	
	/// <summary>
	/// Entry point for dressing. The complement id comes from the item's registration, else from
	/// idElement; put chooses ActivateItem or DeactivateItem, and the total is recounted after
	/// either.
	/// </summary>
	private void vestir(bool put, Texture texture, GameObject item = null, int idElement = INVALID_COMPLEMENT_ID, bool destroyGameObjectTemp = false)
	{
        // After any failed download, dressing requests are ignored.
        if (!okFullLoad)
            return;
        
		int complementId = (item != null && itemToComplementId.ContainsKey(item)) ? itemToComplementId[item] : idElement;
		if (put)
		{
            ActivateItem(complementId, item, texture);
		}
		else
		{
            DeactivateItem(complementId, item);
        }
        
        SetTotalPrice();
	}
    
    /// <summary>
    /// Puts a complement on the avatar. It hides the palette, computes the slot position, and finds
    /// an item to read the texture from: the one given, the registered one, or a new one built into
    /// tabGrid and destroyed once its download finishes.
    /// </summary>
    private void ActivateItem(int complementId, GameObject item = null, Texture texture = null)
    {
        // ***** SECTION: HIDE PALETTE
        HidePalette();

        // ***** SECTION: CONFIGURE COMPLEMENT
        BackendGameObjectInfo complement = GetElement(complementId);
        
        string slot = (string)complement["slot"];
		// Backend offsets are parsed as integers and scaled by the avatar ratio; x also adds the
		// reference's x. With reference x 0, offsetX 40 and ratio 0.5, x is 20; texturesOrigin is
		// added later in CompleteProcessActivateItem.
		float offsetX = avatarReference.transform.localPosition.x + int.Parse(complement["offsetX"].ToString()) * texturesAvatarRatio;
		float offsetY = int.Parse(complement["offsetY"].ToString()) * texturesAvatarRatio;
        
        // ***** SECTION: PREMENTALLY LOAD ITEM IF ITEM IS NULL
        bool destroyGameObjectTemp = false;
        if (item == null)
        {
            if(complementIdToItem.ContainsKey(complementId) && complementIdToItem[complementId] != null)
            {
                item = complementIdToItem[complementId];
                CompleteProcessActivateItem(item, complementId, complement, slot, offsetX, offsetY, texture);
            }
            else
            {
                InstantiateComplementGameObject(out item, complement, complement, tabGrid, 
                                                (ok) =>
                {
                    if(ok && item != null)
                    {
                        RegisterItem(complementId, item);
                        CompleteProcessActivateItem(item, complementId, complement, slot, offsetX, offsetY, texture);
                        DestroyComplementGameObject(item);
                    }
                });
            }
        }
        else
        {
            CompleteProcessActivateItem(item, complementId, complement, slot, offsetX, offsetY, texture);
        }
    }

    /// <summary>
    /// Finishes dressing once a texture is known; with no texture nothing changes. It marks the
    /// slot as worn, shows it, clears the associated slots and opens the palette. It also unticks
    /// or undresses the slot's previous complement.
    /// </summary>
    private void CompleteProcessActivateItem(GameObject item, int complementId, BackendGameObjectInfo complement, string slot, float offsetX, float offsetY, Texture texture = null)
    {
        if (texture == null)
        {
            // ******** CONFIGURE ITEM
            texture = item.transform.FindChild("Checkbox/texture").GetComponent<UITexture>().mainTexture;
        }

        // ***** SECTION: GET PRICE
        int totalPriceAux = 0;
        // Previous occupant of the slot, or INVALID_COMPLEMENT_ID when the slot was empty.
        int complementIdPrev = INVALID_COMPLEMENT_ID;
        if (slotsConfigured.ContainsKey(slot))
            complementIdPrev = slotsConfigured[slot];

		if (texture != null)
		{
			// ********** CONFIGURE CACHE
			slotsConfigured[slot] = complementId;

			// ********** SHOW
			SlotBehaviour slotBehaviour = slotToBehaviour[slot];
			// Slot position is origin plus scaled offset; the slot keeps its own z set in Awake.
			slotBehaviour.Show(texture, new Vector3(offsetX + texturesOrigin.x, offsetY + texturesOrigin.y,
			                                        slotBehaviour.transform.localPosition.z), texturesAvatarRatio);
			
			// ********** DEACTIVATE ASSOCIATED ITEMS
			foreach (string otherSlot in slotsToDeactivate[slot])
			{
				// Visible grid items are unticked so OnItemChanged undresses them and updates
				// their cross; items not in the grid are undressed directly. These DeactivateItem
				// calls hide the palette, which is why the palette is shown only after this loop.
				if (slotsConfigured.ContainsKey(otherSlot))
				{
                    GameObject itemInTab = GetItemInTab(slotsConfigured[otherSlot]);
                    if (itemInTab != null)
                    {
                        UICheckbox itemCheckbox = itemInTab.transform.FindChild("Checkbox").GetComponent<UICheckbox>();
                        itemCheckbox.isChecked = false;
                    }
                    else
                    {
                        DeactivateItem(slotsConfigured[otherSlot]);
                    }
				}
			}

			// ********** ADD TO PRICE / CREDITS OF COMPLEMENT IF DONT HAVE
			if (Account.instance.GetUserObjectAmount(complementId) == 0)
			{
				if ((complementIdPrev == INVALID_COMPLEMENT_ID || complementIdPrev != complementId))
				{
					// ******** CONFIGURE COMPLEMENT PRICE
					totalPriceAux = totalPriceAux + ((int)complement["price"]);
				}
			}

			// ********** SHOW FOR NEW ITEM AND UNCHECK LAST
			if (complementIdPrev != INVALID_COMPLEMENT_ID && complementIdPrev != complementId)
            {
				// The slot already holds the new id, so undressing the previous complement,
				// directly or through its unticked checkbox, does not hide this slot or the
				// palette; DeactivateItem only clears ItemDeactivate for it.
				ShowPalette(slotToPalette[slot], slot, complementId);

                int complementIdPrevRef = complementIdPrev;
                GameObject itemInTab = GetItemInTab(complementIdPrevRef);
                if (itemInTab != null)
				{
                    UICheckbox itemCheckbox = itemInTab.transform.FindChild("Checkbox").GetComponent<UICheckbox>();
                    itemCheckbox.isChecked = false;
                }
                else
                {
                    DeactivateItem(complementIdPrevRef);
                }
			}
			else if (complementIdPrev == INVALID_COMPLEMENT_ID && !ItemDeactivate)
            {
				// An empty slot gets the palette only for a user action; restores run with
				// ItemDeactivate set and skip it.
				ShowPalette(slotToPalette[slot], slot, complementId);
			}

            ItemDeactivate = false;
		}
	}

    /// <summary>
    /// Takes a complement off when it is the one worn in its slot; otherwise it only clears
    /// ItemDeactivate. After hiding the slot, a slot in slotsNotRemovable that has at least one
    /// empty associated slot restores from avatarCacheSlots. It restores the empty associated slots
    /// that have a saved complement, or, failing those, the slot itself.
    /// </summary>
    private void DeactivateItem(int complementId, GameObject item = null)
    {
        ItemDeactivate = true;

        BackendGameObjectInfo complement = GetElement(complementId);
        string slot = (string)complement["slot"];

		// ***** SECTION: DESACTIVATE CURRENT ITEM
		if (slotsConfigured.ContainsKey(slot) && slotsConfigured[slot] == complementId)
		{
            // ***** SECTION: HIDE PALLETE
            HidePalette();
            slotsConfigured.Remove(slot);
            SlotBehaviour complementBehaviour = slotToBehaviour[slot];
            complementBehaviour.Hide();

            // ***** SECTION: GET ITEM IF NOT GIVEN
            if (item == null)
            {
                if (complementIdToItem.ContainsKey(complementId))
                    item = complementIdToItem[complementId];
            }

			// ***** SECTION: REMOVE ASSOCIATED ITEMS
			List<string> associatedNotChecked = new List<string>();
			// Always true here, since the slot was just removed.
			if (!slotsConfigured.ContainsKey(slot))
			{
				bool hasAssociatedSlotsConfigured = false;
				int i = 0, length = slotsToDeactivate[slot].Length;
				// Stops at the first associated slot that is not worn; the flag is true when at
				// least one associated slot is empty.
				while (!hasAssociatedSlotsConfigured && i < length)
				{
					hasAssociatedSlotsConfigured = !slotsConfigured.ContainsKey(slotsToDeactivate[slot][i]);
					i++;
				}

				// Restores happen only for slots in slotsNotRemovable, i.e. those whose "removible"
				// is "false".
				hasAssociatedSlotsConfigured = hasAssociatedSlotsConfigured && slotsNotRemovable.Contains(slot);
				if (hasAssociatedSlotsConfigured)
				{
					foreach (string otherSlot in slotsToDeactivate[slot])
					{
						// Example: a non-removable slot A listing B and C, with both empty and
						// only B saved, restores B. With neither saved, A's own saved complement
						// is restored.
						if (!slotsConfigured.ContainsKey(otherSlot) && 
						    avatarCacheSlots.ContainsKey(otherSlot))
						{
							associatedNotChecked.Add(otherSlot);
						}
					}

					if (associatedNotChecked.Count == 0)
						associatedNotChecked.Add(slot);
				}
                else
                {
                    ItemDeactivate = false;
                }
            }

			// A visible grid item is ticked so OnItemChanged dresses it; otherwise ActivateItem
			// dresses it directly. ItemDeactivate is still true during this, so the restore opens
			// no palette.
			foreach (string slotItemForCheck in associatedNotChecked)
			{
                if (!avatarCacheSlots.ContainsKey(slotItemForCheck))
                    continue;

				int complementIdNotChecked = avatarCacheSlots[slotItemForCheck];
				
                GameObject itemInTab = GetItemInTab(complementIdNotChecked);
                if (itemInTab != null)
				{
                    UICheckbox itemCheckbox = itemInTab.transform.FindChild("Checkbox").GetComponent<UICheckbox>();
                    itemCheckbox.isChecked = true;
                }
                else
                {
                    ActivateItem(complementIdNotChecked);
                }
			}
            
			// ***** SECTION: DESTROY ITEM IF TAB = CARRITO
			if (item != null && currentTab.Equals("carrito"))
                DestroyComplementGameObject(item);
		}
        else
        {
            ItemDeactivate = false;
        }
	}
    
    /// <summary>
    /// Finds the grid item for a complement id by parsing the number after the second underscore of
    /// each child's name, e.g. 123 from "00007_ItemId_123". It returns the first match, or null
    /// when the id is not on the current page.
    /// </summary>
    private GameObject GetItemInTab(int idElement)
    {
        int idElementInt = INVALID_COMPLEMENT_ID;
        Regex regex = new Regex("(?<rest>[0-9]+[_]{1}[a-zA-Z]+[_]{1})(?<idElement>[0-9]+)");
        for (int i = 0; i < tabGrid.transform.childCount; i++)
        {
            GameObject itemInTab = tabGrid.transform.GetChild(i).gameObject;
            MatchCollection matches = regex.Matches(itemInTab.name);
            foreach (Match match in matches)
            {
                idElementInt = Convert.ToInt32(match.Groups["idElement"].Value);
            }

            if (idElementInt == idElement)
                return itemInTab;
        }

        return null;
    }

	private void onCreditUpdate(object raiser, EventArgs args)
	{
		SetCredits(Account.instance.Credits);
	}

	/// <summary>
	/// Formats with thousands separators for the current culture: 12345 shows as "12,345" under an
	/// English culture.
	/// </summary>
	private void SetTotal(int total)
	{
		totalGameObject.GetComponent<UILabel>().text = total.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo);
	}

	private void SetCredits(int credits)
	{
		creditsGameObject.GetComponent<UILabel>().text = credits.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo);
	}

	#region BUY

    /// <summary>
    /// Buy-and-save coroutine. With enough credits and a connected backend, it collects every worn
    /// complement with its price and colour, buys the unowned ones, then uploads the merged avatar
    /// image and stores the configuration. On success it reloads the scene; on failure it shows the
    /// connection popup and hides the HUD.
    /// </summary>
    private IEnumerator comprar()
    {
        yield return new WaitForEndOfFrame();

        // Reads the cached field last refreshed by SetTotalPrice.
        if (totalPrice > Account.instance.Credits)
        {
            MessagePopupPredefined.ShowWhenNoToros();
            yield break;
        }

		bool ok = Backend.instance.State == Backend.BackendState.CONNECTED;
        if (ok)
        {
            // ***** SECTION: SHOW HUD
            MenuControllerBehaviour.instance.ShowProgressHud("Configurando");
            yield return new WaitForEndOfFrame();

            // ***** SECTION: GATHER DATA
            Dictionary<int, Color> idToColor = new Dictionary<int, Color>();
            // configuredIds and productPrices are filled in step, so an index in one matches the
            // other; prices get the same VIP discount as TotalPrice.
            List<int> configuredIds = new List<int>();
            List<int> productPrices = new List<int>();
            foreach (string slot in slotToBehaviour.Keys)
            {
                if (slotsConfigured.ContainsKey(slot))
                {
                    int complementId = slotsConfigured[slot];
                    configuredIds.Add(complementId);
                    BackendGameObjectInfo objectInfo = GetElement(complementId);
                    productPrices.Add(Account.instance.IsVIP ?
						Mathf.CeilToInt( ((int)objectInfo["price"] / 100f) * (100 - Convert.ToInt32(GameInfo.instance.GetValue("vip_user", "config"))) )
                        : (int)objectInfo["price"]);
                    idToColor.Add(complementId, slotToBehaviour[slot].GetColor());
                }
            }
            // The body's colour is saved along with the worn complements.
            idToColor.Add(bodyId, bodySlot.GetColor());

            // ***** SECTION: BUY ELEMENTS
            List<int> productPricesToBuy = new List<int>();
            List<int> complementsToBuy = new List<int>();
            int index = 0;
            foreach (int complementId in configuredIds)
            {
                if(!Account.instance.HasObject(complementId))
                {
                    complementsToBuy.Add(complementId);
                    productPricesToBuy.Add(productPrices[index]);
                }
                ++index;
            }
            // Added after the buy list is built, so the body is saved in the configuration but
            // never bought.
            configuredIds.Add(bodyId);

			// With nothing to buy, the purchase step is skipped and ok keeps its connection value.
			if (complementsToBuy.Count > 0)
			{
				bool buying = true;
				BackendMethods3.NotifyObjectsConsecution3(Account.instance.useridInt, ConsecutionMotiveV3.buy, Config.instance.CONCRETE_GAME_NAME
				                                          , complementsToBuy, null, productPricesToBuy
				                                          , (okBuying, messageBuy) =>
				                                          {
					ok = okBuying;
					
					// ******** UPDATE CREDITS
					if (ok)
					{
						// The response lists objects with their new totals; a total of 0 leaves
						// the local amount unchanged.
						List<object> objects = (List<object>) messageBuy.Response["objects"];
						foreach (object value in objects)
						{
							Dictionary<string, object> node = value as Dictionary<string, object>;
							if (node != null)
							{
								int total = (int)node["total"];
								int id = (int)node["id"];

								if (total != 0)
									Account.instance.SetUserObjectAmount(id, total);
							}
						}
						
						Account.instance.Credits -= TotalPrice;						
					}
					
					buying = false;
					TotalPrice = 0;
				});
				
				// ::: Lock until responses
				while (buying && ok)
				{
					// Waits until the callback clears buying; ok stays true while waiting.
					yield return new WaitForEndOfFrame();
				}
			}

            // ***** SECTION: BUY CONFIGURATION
            bool inProgress = true;
            if (ok)
			{
                // ******** CONFIGURING EXISTENT PARTS
                // ***** SECTION: GET AVATAR URL
                Texture2D combinedTexture = CombineTextures();
                // The merged image is uploaded first, because SetAvatarConfig needs its URL.
                StartCoroutine(UploadTexture(CreateUploadTextureWWW(combinedTexture), (avatarUrl) =>
                {
                    if (avatarUrl != null)
                    {
                        Account.instance.AvatarURL = avatarUrl;

                        // ***** SECTION: GET USER CONFIGURATION
                        string avatarConfig = GetAvatarConfig(configuredIds, idToColor);

                        BackendMethods.SetAvatarConfig(Int32.Parse(Account.instance.userid), avatarConfig, avatarUrl,
                                                       (okConfig, message) =>
                                                       {
                            ok = okConfig;
                            if (ok)
                            {
                                Account.instance.AvatarConfig = avatarConfig;
                            }

                            inProgress = false;
                        });
                    }
                    else
                    {
                        ok = false;
                    }
                }));
			}

            // ******** LOCK UNTIL COMPLETE
            while (true)
			{
                Logging.LogVerbose("Waiting...");
                // Ends on any failure, or once SetAvatarConfig has answered; a null upload URL
                // sets ok to false and ends it.
                if(!ok || !inProgress)
                    break;
					
                yield return new WaitForEndOfFrame();
            }
        }

        if (ok)
        {
            MenuControllerBehaviour.instance.ReloadSceneActual();
        }
        else
        {
            MessagePopupPredefined.ShowNeedConnection();
            ProgressHUD.instance.Hide();
        }
    }
    
    /// <summary>
    /// Collects the texture, pixel position and colour of every shown slot, in slotOrder, and
    /// merges them. Position is converted back to texture pixels: local x 20 with origin −150 and
    /// ratio 0.5 gives (20 + 150) / 0.5 = 340.
    /// </summary>
    private Texture2D CombineTextures()
    {
        // ***** SECTION: GET CURRENT SLOTS SELECTION
        Dictionary<string, Texture2DOffset> slotToTexture = new Dictionary<string, Texture2DOffset>();
        foreach (string slot in slotOrder)
        {
            SlotBehaviour behaviour = slotToBehaviour[slot];
            if(!behaviour.IsShown())
                continue;

            UITexture uiTexture = behaviour.uiTexture;
            Texture texture = uiTexture.mainTexture;
            float x = (behaviour.transform.localPosition.x - texturesOrigin.x) / texturesAvatarRatio;
            float y = (behaviour.transform.localPosition.y - texturesOrigin.y) / texturesAvatarRatio;

            // The slot's main texture is cast to Texture2D, so a texture of another type throws
            // here.
            slotToTexture[slot] = new Texture2DOffset((Texture2D)texture, (int)(x), (int)(y), behaviour.GetColor());
        }

        return CombineTextures(slotToTexture);
    }

    /// <summary>
    /// Aligns the layers to the widest texture and merges them with UtilTexture.Combine in
    /// slotOrder. Each position is moved left and down by half its size, and x is also shifted by
    /// the widest texture's left edge, so that texture starts at x 0.
    /// </summary>
    public static Texture2D CombineTextures(Dictionary<string, Texture2DOffset> slotToTexture)
    {
        List<Texture2DOffset> texture2DOffsetList = new List<Texture2DOffset>();
        float priorityXToMove = 0;
        float priorityXValue = float.MinValue;
        
        // ***** SECTION: GET OFFSET X
        foreach (KeyValuePair<string, Texture2DOffset> entries in slotToTexture)
        {
            Texture2DOffset texture2DOffset = entries.Value;
            // Strictly wider only, so on a tie the first widest in dictionary order is kept.
            if (texture2DOffset.texture.width > priorityXValue)
            {
                priorityXValue = texture2DOffset.texture.width;
                priorityXToMove = texture2DOffset.x - priorityXValue / 2f;
            }
        }

        // ***** SECTION: GENERATE TEXTURES OFFSET LIST
        foreach (string itemSlot in slotOrder)
        {
            if (slotToTexture.ContainsKey(itemSlot))
            {
                Texture2DOffset texture2DOffset = slotToTexture[itemSlot];

                Texture2D texture = texture2DOffset.texture;

                // Widest 400 px at x 340 gives a shift of 140. A 100 px layer at 360 moves to 360
                // − (140 + 50) = 170; the widest moves to 340 − (140 + 200) = 0.
                texture2DOffset.x -= (int)(priorityXToMove + texture.width / 2);
                texture2DOffset.y -= texture.height / 2;

                texture2DOffsetList.Add(texture2DOffset);
            }
        }

        // ***** SECTION: COMBINE TEXTURES
        return UtilTexture.Combine(texture2DOffsetList.ToArray());
    }

    /// <summary>
    /// Encodes the texture as PNG and starts an upload named from the user name and the size, such
    /// as "avatar_name_512x512.png".
    /// </summary>
    public static WWW CreateUploadTextureWWW(Texture2D texture)
    {
        // ***** SECTION: GET PNG IMAGE
        byte[] imageBytes = texture.EncodeToPNG();
        
        // ***** SECTION: SET UPLOAD ELEMENTS
        string fileName = string.Format("avatar_{0}_{1}x{2}.png", Account.instance.UserName, texture.width, texture.height);

        Web web = new Web();
        return web.UploadFile(ImageFile.InstanceNew(imageBytes, fileName));
    }

    /// <summary>
    /// Returns Web.YieldWWW's enumerator for the upload. The JSON reply must hold "result" and, on
    /// success, "message.url"; onDone receives that URL, or null when the request fails or result
    /// is false.
    /// </summary>
    public static IEnumerator UploadTexture(WWW wwwUpload, Action<string> onDone)
    {
        string url = null;
        bool ok = true;

        Web web = new Web();
        return web.YieldWWW(wwwUpload, (uploadOk, www) =>
        {
            ok = uploadOk;
            
            // ***** SECTION: GET RESPONSE URL
            if (ok)
            {
                Dictionary<string, object> avatarUploadResult = null;
                if (ok)
                {
                    avatarUploadResult = (Dictionary<string, object>)MiniJSON.JsonDecode(www.text);
                    ok = (bool)avatarUploadResult["result"];
                }
                if (ok)
                {
                    Dictionary<string, object> message = (Dictionary<string, object>)avatarUploadResult["message"];
                    url = (string)message["url"];
                }
            }

            onDone(url);
        });
    }


    #endregion

    
    /// <summary>
    /// Toggles the skin palette: hidden when it is open for the body, otherwise opened for the body
    /// and attached to the sender.
    /// </summary>
    public void ShowHideSkinPalette(object sender)
	{
		ColourPaletteBehaviour cpb = ColourPaletteBehaviour.Instance;
		if (cpb != null)
		{
			if (cpb.IsShown() && slot == SLOT_BODY)
                HidePalette();
			else
                ShowPalette(SKIN_PALETTE, SLOT_BODY, sender as GameObject);
		}
	}
	
    /// <summary>
    /// Opens a palette attached to parent, or to this menu when parent is null, and records which
    /// slot ColorDealer will recolour.
    /// </summary>
    public void ShowPalette(string palette, string slot, GameObject parent)
    {
        ColourPaletteBehaviour cpb = ColourPaletteBehaviour.Instance;
		if (cpb != null)
		{
			cpb.Show(palette, parent == null ? this.gameObject : parent, ColorDealer);
            
			this.slot = slot;
		}
    }

	public void ShowPalette(string palette, string slot, int parent)
	{
		ColourPaletteBehaviour cpb = ColourPaletteBehaviour.Instance;
		if (cpb != null)
		{
			// The id is resolved to its grid item, so the palette is attached to that item when it
			// is on the current page.
			cpb.Show(palette, parent == INVALID_COMPLEMENT_ID ? this.gameObject : GetItemInTab(parent), ColorDealer);
			
			this.slot = slot;
		}
	}

    /// <summary>
    /// Also clears the recorded slot, so colours from a closing palette change nothing.
    /// </summary>
    public void HidePalette()
	{
		ColourPaletteBehaviour cpb = ColourPaletteBehaviour.Instance;
		if (cpb != null)
		{
			cpb.Hide();

            slot = null;
		}
	}

    /// <summary>
    /// Palette callback; recolours the slot recorded by ShowPalette.
    /// </summary>
    private void ColorDealer(Color colour)
    {
        // Avoid reseted slot
        if (!string.IsNullOrEmpty(slot))
        {
            slotToBehaviour[slot].SetColor(colour);
        }
    }

    /// <summary>
    /// Builds the saved configuration as comma-separated "id:colour" pairs in list order, using the
    /// ARGB hex serializer. Ids without a colour get white, and an empty list gives an empty
    /// string. AVATARCONFIG_PARSER reads the colour back when it is eight hex digits.
    /// </summary>
    public static string GetAvatarConfig(List<int> complementIds,
        Dictionary<int, Color> idToColor = null)
    {
        StringBuilder avatarConfig = new StringBuilder(string.Empty);
        if (idToColor == null)
            idToColor = new Dictionary<int, Color>();
        ColourSerializer serializer = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB);

        string avatarConfigFormat = "{0}:{1}";
        for (int i = 0; i < complementIds.Count; ++i)
        {
            if (i > 0)
            {
                avatarConfig.Append(",");
            }

            int complem = complementIds[i];
            Color colour = idToColor.ContainsKey(complem) ? idToColor[complem] : Color.white;
            avatarConfig.AppendFormat(avatarConfigFormat, complem,
                serializer.Serialize(colour));
        }

        return avatarConfig.ToString();
    }

    public void RegisterOnReady(EventHandler onReadyHandler)
    {
        onReady += onReadyHandler;
    }

    public void UnregisterOnReady(EventHandler onReadyHandler)
    {
        onReady -= onReadyHandler;
    }

    /// <summary>
    /// Body counter handler. At zero it marks the body as set, runs LoadEnded, and hides the
    /// waiting popup if no object loads are pending. LoadEnded can therefore run once for each
    /// counter.
    /// </summary>
    private void OnInProgressSetBody(InPorgressObjects inProgress, int count)
    {
        if (count == 0)
        {
            Logging.LogVerbose("OnInProgressSetBody: Load finished");
            bodySet = true;
            LoadEnded();
            
            // ******** CHECK AND HIDE HUD IF ANYTHING ELSE
            if (inProgressObjects.TotalCount == 0)
            {
                WaitingPopUpBehaviour.instance.Hide(false);
            }
        }
    }

    /// <summary>
    /// Object counter handler. At zero it runs LoadEnded, notifies onReady listeners and hides the
    /// waiting popup.
    /// </summary>
    private void OnInProgressChange(InPorgressObjects inProgress, int count)
	{
        if (count == 0)
        {
            Logging.LogVerbose("OnInProgressChange: Load finished");
            LoadEnded();
            
            if(onReady != null)
                onReady(this, EventArgs.Empty);

            // ******** CHECK AND HIDE HUD IF ANYTHING ELSE
            if (inProgressObjects.TotalCount == 0)
            {
                WaitingPopUpBehaviour.instance.Hide(false);
            }
        }
	}

    /// <summary>
    /// After a full load, it caches the owned defaults for restores; after any failed download, it
    /// shows the connection popup, which goes back when dismissed.
    /// </summary>
    private void LoadEnded()
    {
        if (okFullLoad)
        {
            AddDefaultCacheAvatarComplements();
        }
        else
        {
            MessagePopupPredefined.ShowNeedConnection((action) =>
            {
                MenuControllerBehaviour.instance.GoBack();
            });
        }
    }

	/// <summary>
	/// For each owned complement whose "default" field is "u" or the user's gender, fills its slot
	/// in avatarCacheSlots if that slot is still free. Entries from the saved configuration, added
	/// earlier, are kept; the first default found wins the rest. Nothing is added before
	/// dressFirstTime has created the cache.
	/// </summary>
	private void AddDefaultCacheAvatarComplements()
    {
		string userGender = Account.instance.GetUserValue("gender");

		IEnumerable<int> complements = GameInfo.instance.GameObjects.GetIdsByType("avatarcomplement");
		foreach (int complementId in complements)
        {
            // ***** SECTION: ONLY PUT THE OBJECTS WITH DEFAULT VALUE FOR MY SEXE
            if (Account.instance.GetUserObjectAmount(complementId) == 0)
                continue;

            BackendGameObjectInfo complementInfo = GameInfo.instance.GameObjects[complementId];
            string gender = (string)complementInfo["default"];
							
            string url = (string)complementInfo["url"];
            string slot = (string)complementInfo["slot"];
			
			if ("u".Equals(gender) || userGender.Equals(gender))
            { 
				if (avatarCacheSlots != null && !avatarCacheSlots.ContainsKey(slot))
                    avatarCacheSlots.Add(slot, complementId);
            }
			
        }
    }

	public string GetLoadingMessage(){
		return "Descargando_Avatares";
	}

	public void OnMenuReady(){
	}

	/// <summary>
	/// Pages the grid after a drag, one change at a time: the paging counter must be empty, and it
	/// takes an entry that SelectTab's chain releases. When no page change happens, it is released
	/// at once.
	/// </summary>
	private void onDragFinished(Vector3 move)
	{
        if (inProgressTabs.TotalCount == 0)
        {
            inProgressTabs.AddAnonymous();
            
            Transform grid = tabGrid.transform.parent;
            SpringPanel panelSpring = grid.GetComponent<SpringPanel>();
            if (panelSpring != null && panelSpring.enabled)
            {
                // Positive when the spring pulls the panel up past its content start. With
                // tabSensitivity 140, target 300 and position 100, diff 200 moves to the previous
                // page if there is one, and −200 moves to the next.
                float diff = panelSpring.target.y - grid.localPosition.y;
                if (diff > tabSensitivity)
                {
                    // previous tab
                    if (currentPage - 1 >= 0)
                    {
                        currentPage--;
                        SelectTab(currentTab, true);
                    }
                    else
                    {
                        inProgressTabs.RemoveAnonymous();
                    }
                }
                else if(diff < -tabSensitivity)
                {
                    // next tab
                    if (currentPage + 1 < numPages)
                    {
                        currentPage++;
                        SelectTab(currentTab, true);
                    }
                    else
                    {
                        inProgressTabs.RemoveAnonymous();
                    }
                }
                else
                {
                    inProgressTabs.RemoveAnonymous();
                }
            }
            else if(tabGrid.transform.childCount <= 3 && currentPage > 0 && Math.Abs(move.y) > pressSensitivity)
            {
                // Vacio, vuelve a la anterior
                // previous tab
                currentPage--;
                // Without an active spring, a grid holding three items or fewer that is not on the
                // first page goes back a page once the drag exceeds pressSensitivity.
                SelectTab(currentTab, true);
            }
            else
            {
                inProgressTabs.RemoveAnonymous();
            }
        }
	}
}
