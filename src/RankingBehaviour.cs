using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

/// <summary>
/// Paged leaderboard over three periods with a nickname search. _initialEntry and _finalEntry hold
/// the 1-based window of the loaded page; in search mode initialSearchedIndex and
/// finalSearchedIndex play that role.
/// </summary>
public class RankingBehaviour : MonoBehaviour
{
    string[] periodCicleName;
    RankingPeriods[] periodCicle;
    int periodIndex;
    UILabel previousLabel;
    MultiLabel currentLabel;
    UILabel nextLabel;
    UIInput lookForInput;
    getRanking getRanking;

    int _initialEntry;	// Position of the first entry of the page showed in this ranking.
    int _finalEntry;	// Position of the last entry of the page showed in this ranking.
    int entriesPerPage;	// Positions spaces between the first entry and last entry of the ranking page.

    bool recharge;
    string searchedNick;
    List<object> searchedEntries;
    int initialSearchedIndex;
    int finalSearchedIndex;
    bool lookForMode;
    int searchRequest;	// Bumped by each search sent or cancelled; replies to an older number are dropped.

	private delegate void AddEntries(List<Dictionary<string, object>> entries);

    private enum SearchDirection
    {
        forwards = 0,
        backwards = 1,
    }

    private static RankingBehaviour instance = null;
	/// <summary>
	/// Gets the initial entry of the page showed in this ranking.
	/// </summary>
	/// <value>The initial entry.</value>
	public int InitialEntry
    {
        get { return _initialEntry; }
    }
	/// <summary>
	/// Gets the final entry of the page showed in this ranking.
	/// </summary>
	/// <value>The final entry.</value>
    public int FinalEntry
    {
        get { return _finalEntry; }
    }
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
    public static RankingBehaviour Instance
    {
        get { return instance; }
        private set { instance = value; }
    }
	/// <summary>
	/// Gets the period type of ranking in this time.
	/// </summary>
	/// <value>The periodicity of ranking.</value>
    public RankingPeriods Period
    {
        get
        {
        	return periodCicle[periodIndex];
        }
    }

    public void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        //In which order will be showed the periods buttons
        periodCicle = new RankingPeriods[] { RankingPeriods.weekly, RankingPeriods.global, RankingPeriods.monthly };

        //Sructure to place the Component for each button
        previousLabel = transform.FindChild("Ranking Panel/Center Anchor/Week/Label").GetComponent<UILabel>();
        currentLabel = transform.FindChild("Ranking Panel/Center Anchor/Global").GetComponent<MultiLabel>();
        nextLabel = transform.FindChild("Ranking Panel/Center Anchor/Month/Label").GetComponent<UILabel>();

        lookForInput = transform.FindChild("Ranking Panel/Center Anchor/Look For").GetComponent<UIInput>();
        getRanking = transform.FindChild("Clipped Panel/Users Grid").GetComponent<getRanking>();

        //Located first in the button, making global the current type
        periodIndex = 1;

        //Num. of entries per page, asociate with the Clipped Panel
        entriesPerPage = getRanking.numEntries;

        //Temporal container fro search
        searchedEntries = new List<object>();
        searchedNick = string.Empty;
    }

    /// <summary>
    /// Awake, OnEnable and Start run in that order, so the first load happens here; OnEnable
    /// reloads only on later enables, guarded by recharge.
    /// </summary>
    public void Start()
    {
        Clear();
        GoFirst();
    }

    public void OnEnable()
    {
        // Names are localized on every enable and must exist before UpdatePeriodButtons below
        // reads them.
        periodCicleName = new string[]{
            Localization.Localize("SEMANAL"),
            Localization.Localize("GLOBAL"),
            Localization.Localize("MENSUAL")
        };

        HUDBehaviour.instance.SetMiniprofileActive(false);
        HUDBehaviour.instance.SetSettingsActive(false);
        HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);

        // Each time the screen opens it returns to the global period.
        if (periodIndex != 1)
        {
            periodIndex = 1;
            UpdatePeriodButtons(periodIndex);
        }

        if (recharge)
        {
            Clear();
            GoFirst();
        }
        recharge = true;

        if (Backend.instance.IsAnonymous())
        {
            MessagePopupPredefined.ShowJoin(false);
        }
    }

    public void OnDisable()
    {
        // Clearing and freeing cached textures on exit makes the next open fetch the ranking
        // again.
        getRanking.Exit();
        Clear();
        TextureCache.instance.FreeCache();
    }

	/// <summary>
	/// Update page in next range
	/// </summary>
    public void NextPage()
    {
        if (!lookForMode)
        {
            // Continues after the current window, e.g. 1..20 becomes 21..40 with 20 entries per
            // page.
            getRankingRange(periodCicle[periodIndex], _finalEntry + 1, _finalEntry + entriesPerPage);
        }
        else
        {
            FindUsers(finalSearchedIndex + 1, finalSearchedIndex + entriesPerPage, SearchDirection.forwards);
        }
    }
	/// <summary>
	/// Update page in previous range
	/// </summary>
    public void PreviousPage()
    {
        if (!lookForMode)
        {
            // Only past the first page. After the earlier page loads, the view moves to its
            // second-to-last entry, e.g. from 21..40 back to 1..20 and position 19.
            if (_finalEntry > entriesPerPage)
            {
                getRankingRange(periodCicle[periodIndex], _initialEntry - entriesPerPage, _initialEntry - 1,
                    ok => getRanking.Move(_finalEntry - 1));
            }
        }
        else
        {
            FindUsers(initialSearchedIndex - entriesPerPage, initialSearchedIndex - 1, SearchDirection.backwards);
        }
    }
	/// <summary>
	/// Gets the range in a period of ranking (weekly, montly, global).
	/// </summary>
	/// <param name="period">Period.</param>
	/// <param name="fromPos">From position.</param>
	/// <param name="toPos">To position.</param>
	/// <param name="onFinish">On finish.</param>
    void getRankingRange(RankingPeriods period, int fromPos, int toPos, System.Action<bool> onFinish = null)
    {
        getRanking.getRankingRange(period, fromPos, toPos, (ok) =>
        {
            if (ok)
            {
                int totalEntries = getRanking.GetTotalEntries();
                // Bounds change only on a successful load with a known total (-1 means unknown),
                // so a failed request keeps the previous window.
                if (totalEntries != -1)
                {
                    _initialEntry = fromPos;

                    // A total smaller than a full page shrinks the window to the initial entry
                    // plus that total.
                    if (totalEntries < getRanking.numEntries)
                    {
                        _finalEntry = _initialEntry + getRanking.GetTotalEntries();
                    }
                    else
                    {
                        _finalEntry = toPos;
                    }
                }
            }

            if(onFinish!=null) onFinish(ok);
        });
    }
	/// <summary>
	/// Permit to move to the next window in the ranking (from Weekly to Global, and then to Monthly)
	/// </summary>
    void Next()
    {
        UpdatePeriodButtons(periodIndex + 1);
    }

    void Previous()
    {
        UpdatePeriodButtons(periodIndex - 1);
    }

	/// <summary>
	/// Updates the period index. Moves the period buttons when the user click in Next or Previous button.
	/// </summary>
	/// <param name="newPeriodIndex">New period index.</param>
    void UpdatePeriodButtons(int newPeriodIndex)
    {
        if (!getRanking.Loading)
        {
            // Wraps both ways: -1 becomes 2 (monthly) and 3 becomes 0 (weekly). The whole change
            // is ignored while a page is loading.
            periodIndex = (newPeriodIndex + periodCicle.Length) % periodCicle.Length;

            Clear();
            GoFirst();

            // Neighbour labels follow the same wrap, e.g. periodIndex 0 gives previous 2 and next
            // 1.
            int nextIndex = (newPeriodIndex + 1) % periodCicle.Length;
            int previousIndex = (newPeriodIndex + periodCicle.Length - 1) % periodCicle.Length;

            previousLabel.text = periodCicleName[previousIndex];
            currentLabel.text = periodCicleName[periodIndex];
            nextLabel.text = periodCicleName[nextIndex];
        }
    }
	/// <summary>
	/// Clear this instance. Clear the attributtes of this class and getRanking.
	/// </summary>
    void Clear()
    {
        searchedEntries.Clear();
        searchedNick = string.Empty;

        getRanking.Clear();
        // An empty window (MaxValue..MinValue) makes any GoTo position fall outside it and forces
        // a fetch.
        _initialEntry = int.MaxValue;
        _finalEntry = int.MinValue;
        lookForMode = false;
        lookForInput.text = string.Empty;
    }
	/// <summary>
	/// Goes to the first entry of ranking in the window of this moment.
	/// </summary>
    void GoFirst()
    {
        if (lookForMode)
        {
            Clear();
        }

        if (!getRanking.Loading)
        {
            GoTo(1);
        }
    }

    void MyPosition()
    {
        if (Backend.instance.IsAnonymous())
        {
            MessagePopupPredefined.ShowJoin(true);
        }
        else
        {
            if (!getRanking.Loading)
            {
                RankingPeriods period = periodCicle[periodIndex];

                BackendMethods3.GetRankingPosition("experience_TriviaFun", Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME,
                    Account.instance.useridInt, (int)period, (ok, result) =>
                    {
                        if (result.Result)
                        {
                            int pos = 0;
                            Dictionary<string, object> dictionary = null;

                            dictionary = result.Response[period.ToString()] as Dictionary<string, object>;

                            // A missing or unparsable position stays 0 and shows the no-points
                            // message.
                            int.TryParse(dictionary["position"].ToString(), out pos);

                            if (pos > 0)
                            {
                                Clear();
                                GoTo(pos, true);
                            }
                            else
                            {
                                MessagePopupPredefined.ShowNoPoints();
                            }
                        }
                    });
            }
        }
    }
	/// <summary>
	/// Filter of displayed entries by searching for a user.
	/// </summary>
    void LookFor()
    {
        if (!getRanking.Loading)
        {
            // Trimmed; a blank result makes FindUsers fall back to the normal ranking.
            searchedNick = lookForInput.text.Trim();
            lookForMode = true;

            searchedEntries.Clear();

            FindUsers(1, entriesPerPage, SearchDirection.forwards);
        }
    }
	/// <summary>
	/// Finds the users between ranges.
	/// </summary>
	/// <param name="from">From.</param>
	/// <param name="to">To.</param>
	/// <param name="direction">Direction.</param>
    void FindUsers(int from, int to, SearchDirection direction)
    {
        // Paging back from the first search page gives from below 1 and is ignored.
        if (from < 1) return;

        // Forwards only when nothing is held yet or the last page was full; a short page means the
        // results ended. Backwards always queries.
        if ((direction == SearchDirection.forwards && 
            (searchedEntries.Count <= 0 || searchedEntries.Count >= entriesPerPage)) ||
            direction == SearchDirection.backwards)
        {
            if (!string.IsNullOrEmpty(searchedNick))
            {
                // Cancelling the wait ends the search silently, drops its replies and returns to
                // the normal ranking.
                int request = ++searchRequest;
                WaitingPopUpBehaviour.instance.Show(() => 
                {                    
					searchRequest++;
					WaitingPopUpBehaviour.instance.Hide(false);
					UnsuccessfullSearch(false);
				});

                BackendMethods.FindUsers(searchedNick, false, Config.instance.COMMUNITY, from, to, (ok, result) =>
                {
                    if (request != searchRequest) return;

                    if (ok && result.Result)
                    {
                        List<object> responseUsersInfo = result.Response["users"] as List<object>;
                        
                        if (responseUsersInfo.Count > 0)
                        {
                            Dictionary<string, object> dictionary = null;
                            int user_id = 0;
                            initialSearchedIndex = from;
                            finalSearchedIndex = to;
                            
                            getRanking.Clear();
                            searchedEntries.Clear();
                            int pending = responseUsersInfo.Count;

                            for (int i = 0; i < responseUsersInfo.Count; i++)
                            {
                                dictionary = responseUsersInfo[i] as Dictionary<string, object>;
                                int.TryParse(dictionary["id"].ToString(), out user_id);

                                UserInfo user_info = new UserInfo();
                                RankingPeriods period = periodCicle[periodIndex];

                                // One request per user; the replies may come in any order, and the
                                // entries are shown once every reply has come.
                                GetUserInfo(user_info, user_id, period, i, (success, user, index) =>
                                {
                                    if (request != searchRequest) return;

                                    if (success)
                                    {
                                        int score = 0;
                                        int globalPosition = 0;

                                        Dictionary<string, object> dictionaryUserInfo = (Dictionary<string, object>)user_info.GetValue(GameInfo.instance.GameObjects.GetId("experience_TriviaFun").ToString());
                                        score = (int)dictionaryUserInfo["amount"];

                                        Dictionary<string, object> periodUserInfo = (Dictionary<string, object>)dictionaryUserInfo[period.ToString()];
                                        globalPosition = (int)periodUserInfo["position"];

                                        Dictionary<string, object> element = new Dictionary<string, object>();
                                        element.Add("user", user);
                                        element.Add("posicion", globalPosition);
                                        element.Add("puntuacion", score);

                                        searchedEntries.Add(element);
                                    }

                                    // A user whose info failed is left out; with none at all the
                                    // search fails as a failed FindUsers does.
                                    if (--pending == 0)
                                    {
					                    WaitingPopUpBehaviour.instance.Hide(false);
                                        if (searchedEntries.Count > 0)
                                            AppendSearchedEntries();
                                        else
                                            UnsuccessfullSearch();
                                    }
                                });
                            }
                        }
                        else
                        {
					        WaitingPopUpBehaviour.instance.Hide(false);
                            // An empty page while results are held keeps them, so paging past the
                            // end leaves the last page on screen.
                            if (searchedEntries.Count <= 0)
                            {   
			                    UnsuccessfullSearch();
                            }
                        }
                    }
                    else
                    {                       
		                UnsuccessfullSearch();
                    }
                });
            }
            else
            {
                // An empty nickname returns to the first page of the ordinary ranking.
                Clear();
                GoFirst();
            }
        }
    }
    
    void GetUserInfo(UserInfo user, int userId, RankingPeriods ranking, int index, System.Action<bool, UserInfo, int> onDone = null)
    {
        user.LoadInfo3(userId,
            GameInfo.instance.GameObjects.GetId("experience_TriviaFun"),
            Config.instance.CONCRETE_GAME_NAME, 
            "experience_TriviaFun", 
			"achievement", //Nombre de la subcategoria
            (int)ranking,
            (success) => 
            {
            	// onDone is called without a null check, so callers must pass one.
            	onDone(success, user, index);                 
            });
    }
    
    void AppendSearchedEntries()
    {
        if (searchedEntries.Count > 0)
        {
            getRanking.AppendSearch(searchedEntries);
        }
    }

    /// <summary>
    /// Restores normal paging from the first entry; showMessage is false when the user cancelled.
    /// </summary>
    void UnsuccessfullSearch(bool showMessage = true)
    {
        WaitingPopUpBehaviour.instance.Hide(false);
        if (showMessage)
        {
            MessagePopupPredefined.ShowNoUserFound();
        }
        Clear();
        GoFirst();
        lookForInput.text = string.Empty;
        lookForMode = false;
    }
	/// <summary>
	/// Gotos the position of the entry in the users ranking.
	/// </summary>
	/// <param name="pos">Position of the entry in the ranking table.</param>
	/// <param name="toMyPosition">If set to <c>true</c> to my position.</param>
    public void GoTo(int pos, bool toMyPosition = false)
    {
        if (pos > _finalEntry || pos < _initialEntry)
        {
            Clear();
            // Aligns to the page containing pos: pos 45 with 20 per page gives 41..60. Clear runs
            // first because it resets both bounds.
            _initialEntry = (((pos - 1) / entriesPerPage) * entriesPerPage) + 1;
            _finalEntry = _initialEntry + entriesPerPage - 1;

            getRankingRange(periodCicle[periodIndex], _initialEntry, _finalEntry, ok =>
            {
                if (ok)
                {
                    // Calls itself once the page is loaded; pos then lies in the window and the
                    // else branch scrolls to it.
                    GoTo(pos, toMyPosition);
                }
            });
        }
        else
        {
            getRanking.Move(pos, toMyPosition);
        }
    }
}
