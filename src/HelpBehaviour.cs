/*
 * Pages through a help panel whose pages are children named Page0, Page1 and so on. The next and
 * previous buttons both go through GoToPage, which shows one page at a time and then refreshes the
 * counter and the button states. Each time the panel is enabled it starts again at the first page.
 */
using UnityEngine;


public class HelpBehaviour : MonoBehaviour
{
    private Transform pages;

    private UIButton buttonPrevious;
    private UIButton buttonNext;
    private UILabel counter;

    private GameObject currentPage;
    private int pageIndex;

    private int PagesCount { get { return pages != null ? pages.childCount : 0; } }

    private void Awake()
    {
        counter = transform.Find("FrontPanel/Generic/Counter").GetComponent<UILabel>();

        buttonPrevious = transform.Find("FrontPanel/Generic/PreviousButton").GetComponent<UIButton>();
        buttonNext = transform.Find("FrontPanel/Generic/NextButton").GetComponent<UIButton>();

        pages = transform.Find("FrontPanel/Pages");
    }

    private void OnEnable()
    {
        // Set to -1 so that GoToPage(0) passes its index != pageIndex check even when page 0 was
        // showing when the panel was last closed.
        pageIndex = -1;
        GoToPage(0);
    }

    public void nextPage ()
    {
        GoToPage(pageIndex + 1);
    }

    public void previousPage ()
    {
        GoToPage(pageIndex - 1);
    }

    private void Quit()
    {
        gameObject.SetActive(false);
    }

    private void GoToPage(int index = 0)
    {
        // Indexes outside 0..PagesCount-1, or equal to the page already shown, are ignored, so
        // pressing next on the last page does nothing.
        if ((index >= 0) && (index < PagesCount) && (index != pageIndex))
        {
            pageIndex = index;

            if (pageIndex == (PagesCount - 1))
            {
                // Adds to the readRules stat every time the last page is shown, not only the first
                // time.
                GameStats.Instance.Add("readRules", 1f);
            }

            if (currentPage != null)
            {
                currentPage.SetActive(false);
            }

            currentPage = pages.FindChild("Page" + index).gameObject;
            currentPage.SetActive(true);

            UpdateState();
        }
    }

    private void UpdateState()
    {
        int displayedIndex = pageIndex + 1;

        // With 5 pages and pageIndex 4 this shows 5/5, enables previous and disables next.
        counter.text = string.Format("{0}/{1}", displayedIndex, PagesCount);

        buttonPrevious.isEnabled = pageIndex > 0;
        buttonNext.isEnabled = displayedIndex < PagesCount;
    }
}
