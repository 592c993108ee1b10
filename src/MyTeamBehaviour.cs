/*
 * Shows the user's team screen. On each enable it asks the backend for the user's teams and keeps
 * only the first one. It then looks for one in-progress competition in the community, and failing
 * that one expired competition. With a competition it fetches the team's ranking and then the team
 * details, and fills the TeamInfo, ListPlayers and CompetitionInfo children. Without one it fills
 * them with defaults. The callbacks set teamId and teamCaptainID, which ShowPlayerDetails and the
 * getters read later, and a user with no team gets the no-team popup whose buttons call GoToCreate
 * or GoToSearchTeam.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

using Medalla;
using CyteTecs;
using CyteTec.Localization;



public class MyTeamBehaviour : MonoBehaviour 
{	
    /// <summary>
    /// Set only by a successful TeamGetInfo callback, so GetTeamName returns an empty string until
    /// the team details have arrived.
    /// </summary>
    private string nameTeam = string.Empty;    
    

    // Game Objects
    private GameObject teamInfo, listPlayers, competitionInfo, DontHaveTeamScreen;
    /// <summary>
    /// Player detail popup assigned in the inspector; ShowPlayerDetails fills it with the clicked
    /// player's data before showing it.
    /// </summary>
    public GameObject playerInfoDetail;    

    // Ids 
    private int teamCaptainID;
    /// <summary>
    /// Both ids start at 0. teamId is set from the first team in the teams response. teamCaptainID
    /// is set from the member flagged isOwner, with the last such member winning; if none is
    /// flagged, the previous value stays.
    /// </summary>
    private int teamId;


    // ------------------------------------------------------
    // Methods

    void Awake()
    {
        // Children are found by fixed names, and a missing child makes the .gameObject access
        // throw here.
        teamInfo    = transform.FindChild("TeamInfo").gameObject;
        listPlayers = transform.FindChild("ListPlayers").gameObject;
        competitionInfo = transform.FindChild("CompetitionInfo").gameObject;

        // The no-team screen is a sibling, reached through the parent with the "../" path.
        DontHaveTeamScreen = transform.Find("../NoTeamScreen").gameObject;
    }


    void OnEnable()
    {
        // Reloading on every enable refreshes the team each time the screen is shown.
        LoadMyTeam();
        competitionInfo.SetActive(true);
    }

    void OnDisable()
    {
        // Clears the player rows so a hidden screen keeps no stale rows; LoadMyTeam clears them
        // again before loading.
        listPlayers.GetComponent<MyTeamPlayerList>().RemovePlayers();
    }


    /// <summary>
    /// The sender is the clicked player icon, whose UIButtonMessage is aimed here by
    /// MyTeamPlayerBehaviour.Start. The icon's SerializableDictionary already holds that player's
    /// data, and the team ids are added to it.
    /// </summary>
    public void ShowPlayerDetails(object sender)
    {
        GameObject player = sender as GameObject;
        SerializableDictionary data = player.GetComponent<SerializableDictionary>();

        // Dictionary.Add throws on an existing key, so these guards let the same row be clicked
        // again; the values written on the first click are kept.
        if (!data.Dictionary.ContainsKey("captainId"))
        {
            data.Dictionary.Add("captainId", teamCaptainID.ToString());
        }

        if (!data.Dictionary.ContainsKey("teamId"))
        {
            data.Dictionary.Add("teamId", teamId.ToString());
        }

        // The data is saved before the popup is shown so it opens with this player's details.
        playerInfoDetail.GetComponent<MyTeamPlayerInfo>().SaveData(data.Dictionary);

        MenuControllerBehaviour.instance.ShowPopup(playerInfoDetail);        
    }



    private void ShowDontHaveTeam()
    {
        MenuControllerBehaviour.instance.ShowPopup(DontHaveTeamScreen);
    }

    /// <summary>
    /// The order matters: close the no-team popup, switch the parent menu to the team list with the
    /// all-teams check on, then open team creation.
    /// </summary>
    public void GoToCreate()
    {
        MenuControllerBehaviour.instance.HidePopup();
        transform.parent.GetComponent<CompetitionsMenuBehaviour>().ShowTeams();
        transform.parent.GetComponent<CompetitionsMenuBehaviour>().SetAllTeamCheck(true);
        transform.parent.GetComponent<CompetitionsMenuBehaviour>().CreateTeam();
    }

    /// <summary>
    /// Same route as GoToCreate but stops at the team list so the user can search.
    /// </summary>
    public void GoToSearchTeam()
    {
        MenuControllerBehaviour.instance.HidePopup();
        transform.parent.GetComponent<CompetitionsMenuBehaviour>().ShowTeams();
        transform.parent.GetComponent<CompetitionsMenuBehaviour>().SetAllTeamCheck(true);
    }



    // -------------------------------------------------
    // Data Methods

    public void LoadMyTeam()
    {                
        // Empties the list first so rows from an earlier load don't mix with the new ones.
        listPlayers.GetComponent<MyTeamPlayerList>().RemovePlayers();

        WaitingPopUpBehaviour.instance.Show(null);
        // userid is stored as a string; int.Parse throws if it isn't numeric.
        BackendMethods.TeamGetMyTeams(int.Parse(Account.instance.userid),
            (respondMyTeams, dataResponseMyTeams) => 
            {
                if(respondMyTeams)
                {
                    // Only the first team is used; any further teams are ignored.
                    List<object> myTeams = (List<object>)dataResponseMyTeams.Response["teams"];

                    if(myTeams.Count >= 1)
                    {
                        Dictionary<string, object> myTeam = myTeams[0] as Dictionary<string, object>;
                        teamId = (int)myTeam["id"];

                        // First try: a competition currently in progress in the configured
                        // community.
                        BackendMethods3.EventGetCompetitions(
                            CompetitionSituation.inprogress,
                            Config.instance.COMMUNITY, 
                            1,
                            1,
                            (boolResponse, dataResponse) => 
                            {
                                if(boolResponse)
                                {                                
                                    List<object> competitions = dataResponse.Response["competitions"] as List<object>;
                                    if(competitions.Count != 0)
                                    {
                                        LoadCompetitionInfo(competitions[0], dataResponseMyTeams);
                                    }
                                    else
                                    {
                                        // No competition in progress, so fall back to the latest
                                        // expired one before giving up.
                                        BackendMethods3.EventGetCompetitions(
                                            CompetitionSituation.expired,
                                            Config.instance.COMMUNITY, 
                                            1,
                                            1,
                                            (boolPastComp, dataPastComp) => 
                                            {
                                                if(boolPastComp)
                                                {                                
                                                    List<object> pastCompetitions = dataPastComp.Response["competitions"] as List<object>;
                                                    if(pastCompetitions.Count != 0)
                                                    {
                                                        LoadCompetitionInfo(pastCompetitions[0], dataResponseMyTeams);
                                                    }
                                                    else
                                                    {                                                    
                                                        // Neither request returned a competition, so the
                                                        // panels are filled with defaults.
                                                        LoadNoCompetitionInfo();
                                                    }
                                                }
                                                else
                                                {
                                                    // As for the other requests, a failure offers the
                                                    // connection popup, which goes back a menu.
                                                    MessagePopupPredefined.ShowNeedConnection((MessagePopupActions action) =>
                                                    {
                                                        MenuControllerBehaviour.instance.GoBack();
                                                    });
                                                }
                                            }
                                        );
                                    }
                                }
                                else
                                {
                                    // A failed in-progress request offers the connection popup,
                                    // which goes back a menu.
                                    MessagePopupPredefined.ShowNeedConnection((MessagePopupActions action) =>
                                    {
                                        MenuControllerBehaviour.instance.GoBack();                                    
                                    });
                                }
                            }
                        );                                            
                    }
                    else
                    {
                        // A successful response with an empty teams list means the user has no
                        // team.
                        ShowDontHaveTeam();
                    }
                }
                else
                {
                    // A failed teams request offers the connection popup, whose action goes back a
                    // menu.
                    MessagePopupPredefined.ShowNeedConnection((MessagePopupActions action) =>
                    {
                        MenuControllerBehaviour.instance.GoBack();                                    
                    });
                }

                // This runs as soon as the teams response is handled. The nested competition,
                // ranking and team requests may still be pending when the waiting popup hides.
                WaitingPopUpBehaviour.instance.Hide(true);
            }
        );     
    }


    /// <summary>
    /// Reads a competition dictionary laid out as follows: properties[0] is the description,
    /// properties[1] the prize, properties[2] onward are game names, integers[0] is the round
    /// count, and dates[0] and dates[1] are the start and end. It then chains a ranking request and
    /// a team request that fill the three panels.
    /// </summary>
    public void LoadCompetitionInfo(object Competition, BackendResponse dataResponseMyTeams)
    {
        string competitionPoints = null;
        string competitionUserPoints = null;
        string nameCompetition = null;
        string descriptionCompetition = null;
        string prizeCompetition = null;
        string initDate, endDate;
        int myPositionCompetition, myPointsCompetition, maxRounds;

        Dictionary<string, object> competition = Competition as Dictionary<string, object>;
        nameCompetition          = competition["name"] as string;
        descriptionCompetition   = (competition["properties"] as List<object>)[0] as string;
        prizeCompetition         = (competition["properties"] as List<object>)[1] as string;        

        // Ranking keys are built from the competition id, e.g. id 42 gives "AlbeRixCompetition42"
        // for team points and "AlbeRixCompetitionUser42" for member points.
        competitionPoints      = "AlbeRixCompetition" + (int)competition["id"];
        competitionUserPoints  = "AlbeRixCompetitionUser" + (int)competition["id"];    
        // maxRounds is passed to the player list with the member ranking key.
        maxRounds = (int)(competition["integers"] as List<object>)[0];

        bool isThisGame = false;
        string otherGame = String.Empty;
        // Game names start at index 2. isThisGame becomes true if any of them equals
        // CONCRETE_GAME_NAME, and otherGame keeps the last one that doesn't. For example, with
        // properties ["d","p","A","B"] and a configured name of "A", isThisGame is true and
        // otherGame is "B".
        for (int i = 2; i < (competition["properties"] as List<object>).Count; i++)
        {
            if ((competition["properties"] as List<object>)[i] as string == Config.instance.CONCRETE_GAME_NAME)
            {
                isThisGame = true;
            }
            else
            {
                otherGame = (competition["properties"] as List<object>)[i] as string;

            }
        }
     
        List<object> timeDates = competition["dates"] as List<object>;

        // ------------- Calculate progres Bar
        initDate = timeDates[0] as string;
        endDate = timeDates[1] as string;        

        // Convert.ToDateTime parses with the current culture and throws FormatException on a date
        // string it can't read.
        DateTime dtInit = Convert.ToDateTime(timeDates[0] as string);
        DateTime dtEnd = Convert.ToDateTime(timeDates[1] as string);

        DateTime dtActual = DateTime.Now;

        TimeSpan tspElapsed = dtActual.Subtract(dtInit);
        double dElapsed = tspElapsed.TotalSeconds;

        TimeSpan tspTotal = dtEnd.Subtract(dtInit);
        double dTotal = tspTotal.TotalSeconds;

        float percenAux = (float)((dTotal - dElapsed) / dTotal);

        List<object> myTeams = (List<object>)dataResponseMyTeams.Response["teams"];
        if (myTeams.Count >= 1)
        {
            // Defaults for when the ranking request fails: -1 shows as "?" in the team header, and
            // the points show as 0.
            myPositionCompetition = -1; 
            myPointsCompetition = 0;

            // Asks for the team's position in the team ranking keyed by this competition's id.
            BackendMethods3.GetRankingPosition(
                competitionPoints, Config.instance.COMMUNITY, Config.instance.COMMUNITY, teamId,                
                (boolMyTeamPos, dataMyTeamPos) => 
                {
                    if(boolMyTeamPos)
                    {
                        Dictionary<string, object> myActualPositionCompetition = dataMyTeamPos.Response["global"] as Dictionary<string, object>;
                        // A position of 0 is treated as unranked and becomes -1.
                        myPositionCompetition = (int)myActualPositionCompetition["position"] != 0 ? (int)myActualPositionCompetition["position"] : -1;
                        myPointsCompetition = (int)myActualPositionCompetition["amount"];
                    }      

                        // This runs whether or not the ranking request succeeded, so the panel
                        // shows the defaults on failure.
                        competitionInfo.GetComponent<MyTeamInfoCompetition>().Init(nameCompetition, descriptionCompetition, prizeCompetition, myPointsCompetition, dtInit, dtEnd);                        

                        // If this request fails nothing further happens; the team header and the
                        // player list, cleared at the start of LoadMyTeam, stay unfilled.
                        BackendMethods.TeamGetInfo(teamId, 
						    (respond, dataResponseThisTeam) =>
						    {
						        if(respond) 
						        {
						            // Get the team info
						            Dictionary<string, object> team = dataResponseThisTeam.Response["team"] as Dictionary<string, object>;
						            nameTeam = team["name"] as string;
						            
						            // Get the team Captain ID
						            List<object> members = team["members"] as List<object>;
						            for(int i = 0; i < members.Count; i++)
						            {
						                Dictionary<string, object> member = members[i] as Dictionary<string, object>;
						                // The cast throws if a member has no isOwner value or it
						                // isn't a bool.
						                if((bool)member["isOwner"])
						                {
						                    teamCaptainID = (int)member["id"];
						                }
						            }

						            // The url for our team icon
                                    string urlImg = string.Empty;
						            List<object> propertiesList = team["properties"] as List<object>;
						            // The team icon URL is the first team property; without
						            // properties the icon gets an empty URL.
						            if(propertiesList != null && propertiesList.Count >= 1) 
						            {
						                urlImg = propertiesList[0] as string;
						            }

						            // Team Info - this
						            teamInfo.GetComponent<MyTeamInfoBehaviour>().Init(urlImg, nameTeam, myPositionCompetition);

						                        
						            // Team list of players
						            listPlayers.GetComponent<MyTeamPlayerList>().Init(members, competitionUserPoints, maxRounds);
					            
                                    // The flag is reset on every load, so a team that gained
                                    // members becomes playable again.
                                    competitionInfo.GetComponent<MyTeamInfoCompetition>().SetNotPlayable(false);
					                // Playable only with exactly five members. For example, a team
					                // of 4 sets notPlayable, and Compite then shows the
					                // needs-players message.
					                if (members.Count != 5)
					                {
					                    competitionInfo.GetComponent<MyTeamInfoCompetition>().SetNotPlayable(true);
					                }
					                else if (!isThisGame)
					                {
					                    // When this game isn't among the competition's games, the
					                    // other game's store URL is looked up. Once it is set,
					                    // Compite opens that URL instead of starting a match.
					                    string store = ConfigAsset.Instance.GetValue<string>("Store");
					                    BackendMethods.GetGameInfo(otherGame, store, delegate(bool ok, BackendResponse response)
					                    {
					                        if (ok)
					                        {
					                            // An empty string is given as the fallback when the
					                            // response has no redirectURLStore.
					                            competitionInfo.GetComponent<MyTeamInfoCompetition>().SetGameURL(SecureDictionaryAccesor.Get<string>(response.Response, "redirectURLStore", string.Empty));
					                        }
					                    });
					                }

    						    }
						    }
                        );
                    }
                        
                );
        }
    }


    /// <summary>
    /// Used when no competition, in progress or expired, was found. The competition panel gets its
    /// empty state, the team header shows position -1 ("?"), and the player list gets no ranking
    /// key and -1 rounds.
    /// </summary>
    public void LoadNoCompetitionInfo()
    {
        // Set before the team request so the empty competition panel shows even if that request
        // fails.
        competitionInfo.GetComponent<MyTeamInfoCompetition>().Init();

        BackendMethods.TeamGetInfo(teamId, 
            (respond, dataResponseThisTeam) =>
            {
                if(respond) 
                {
                    // Get the team info
                    Dictionary<string, object> team = dataResponseThisTeam.Response["team"] as Dictionary<string, object>;
                    nameTeam = team["name"] as string;
                    
                    // Get the team Captain ID
                    List<object> members = team["members"] as List<object>;
                    for(int i = 0; i < members.Count; i++)
                    {
                        Dictionary<string, object> member = members[i] as Dictionary<string, object>;
                        if((bool)member["isOwner"])
                        {
                            teamCaptainID = (int)member["id"];
                        }                        
                    }

                    // The url for our team icon
                    string urlImg = string.Empty;
                    List<object> propertiesList = team["properties"] as List<object>;
                    if(propertiesList != null && propertiesList.Count >= 1) 
                    {
                        urlImg = propertiesList[0] as string;
                    }

                    // ---------------------                                                                           
                    // No Good Competition - just print default
                    
                    // Team Info - this
                    teamInfo.GetComponent<MyTeamInfoBehaviour>().Init(urlImg, nameTeam, -1);

                    // Team list of players
                    listPlayers.GetComponent<MyTeamPlayerList>().Init(members, string.Empty, -1);                    
                }
            }
        );                
    }

    // ------------------------------------------
    // Access

    public int GetTeamId() { return teamId; }
    /// <summary>
    /// Both getters return whatever the last successful load stored: 0 and an empty name before any
    /// load.
    /// </summary>
    public string GetTeamName() { return nameTeam; }
}
