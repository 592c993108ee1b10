/*
 * Shows a scrollable ranking of teams. On enable, it clears the rows, finds the signed-in user's
 * team, then takes the newest in-progress competition, or the latest expired one if none is
 * running. It builds that competition's ranking id, stores it in xpProgId, and draws the ranking.
 * Each team row needs its own TeamGetInfo reply, so rows appear asynchronously. Finishing a drag
 * pages the ranking through LoadNext or LoadPrevious, based on the first and last positions of the
 * current page. Search and GoToMyPosition redraw the table using xpProgId and myTeamId from an
 * earlier UpdateTeamList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CyteTec.Localization;

public class TeamListBehaviour : MonoBehaviour {

    private Transform teamsTable;
    public UIInput lookForInput;

    /// <summary>
    /// initPos and lastPost hold the positions of the first and last team entries in the latest
    /// DrawList. initPos is -1 until a team entry is read.
    /// </summary>
    private int initPos;
    private int lastPost;

    private UIDraggablePanel draggablePanel;

    /// <summary>
    /// -1 means the signed-in user has no known team. GoToMyPosition does nothing in that case.
    /// </summary>
    private int myTeamId = - 1;
    /// <summary>
    /// Empty until DrawTeams finds a competition. Search results, paging and GoToMyPosition all
    /// query the ranking under this id.
    /// </summary>
    private string xpProgId = string.Empty;

    void Awake ()
    {
        teamsTable = transform.FindChild("TeamsTable");
        draggablePanel = GetComponent<UIDraggablePanel>();
    }

    void Start()
    {
        // Subscribed once in Start and removed in OnDestroy, so the handler stays across disable
        // and enable.
        GetComponent<UIDraggablePanel>().onDragFinished += onFinished;
    }

    void OnDestroy()
    {
        draggablePanel.onDragFinished -= onFinished;
    }

    void OnEnable()
    {
        ClearTeams();
        UpdateTeamList();
    }

    public void UpdateTeamList()
    {
        // Reset before the request. If the reply fails, no teams are drawn and the id stays -1.
        myTeamId = -1;
        WaitingPopUpBehaviour.instance.Show();
        BackendMethods.TeamGetMyTeams(Account.instance.useridInt, (myTeamsResponse, myTeamsResponseData) => {
            if (myTeamsResponse)
            {
                List<object> myTeamsList = myTeamsResponseData.Response["teams"] as List<object>;
                // Only the first team in the user's list is used.
                if (myTeamsList.Count != 0)
                {
                    Dictionary<string, object> myTeamData = myTeamsList[0] as Dictionary<string, object>;
                    myTeamId = (int)myTeamData["id"];
                }
                DrawTeams(myTeamId);
            }
            WaitingPopUpBehaviour.instance.Hide();
        });
    }

    void DrawTeams(int teamId)
    {
        WaitingPopUpBehaviour.instance.Show();
        // page 1 with rows 1 asks for a single competition. The first entry of the reply is taken
        // as the one to show.
        BackendMethods3.EventGetCompetitions(CompetitionSituation.inprogress, Config.instance.COMMUNITY, page: 1, rows: 1, callback: (boolResponse, dataResponse) =>
        {
            if (boolResponse)
            {
                List<object> listCompetitions = dataResponse.Response["competitions"] as List<object>;
                if (listCompetitions.Count != 0)
                {
                    Dictionary<string, object> competitionData = listCompetitions[0] as Dictionary<string, object>;
                    // For example, a competition id of 12 gives "AlbeRixCompetition12".
                    string competitionProgId = "AlbeRixCompetition" + ((int)competitionData["id"]).ToString();
                    xpProgId = competitionProgId;
                    BackendMethods3.GetRanking(competitionProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, teamId, callback: (boolRanking, dataRanking) =>
                    {
                        if (boolRanking)
                        {
                            List<object> teamList = dataRanking.Response["global"] as List<object>;
                            DrawList(teamList);
                        }
                    });
                }
                else
                {
                    // The expired lookup runs only when no in-progress competition came back. If
                    // it also returns none, the table stays empty.
                    BackendMethods3.EventGetCompetitions(CompetitionSituation.expired, Config.instance.COMMUNITY, page: 1, rows: 1, callback: (boolResponseExpired, dataResponseExpired) =>
                    {
                        if (boolResponseExpired)
                        {
                            listCompetitions = dataResponseExpired.Response["competitions"] as List<object>;
                            if (listCompetitions.Count != 0)
                            {
                                Dictionary<string, object> competitionData = listCompetitions[0] as Dictionary<string, object>;
                                string competitionProgId = "AlbeRixCompetition" + ((int) competitionData["id"]).ToString();
                                xpProgId = competitionProgId;
                                BackendMethods3.GetRanking(competitionProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, teamId, callback: (boolRanking, dataRanking) =>
                                {
                                    if (boolRanking)
                                    {
                                        List<object> teamList = dataRanking.Response["global"] as List<object>;
                                        DrawList(teamList);
                                    }
                                });
                            }
                        }
                    });
                }

            }
            // Runs when the competitions reply arrives, before the ranking reply that actually
            // draws the rows.
            WaitingPopUpBehaviour.instance.Hide();
        });
    }

    /// <summary>
    /// Entries whose entityType is not "team" are skipped and do not move initPos or lastPost.
    /// </summary>
    void DrawList(List<object> teamList)
    {
        ClearTeams();
        initPos = - 1;
        for (int i = 0; i < teamList.Count; i++)
        {
            Dictionary<string, object> teamData = teamList[i] as Dictionary<string, object>;
            string entity = teamData["entityType"] as string;
            if (entity.Equals("team"))
            {
                int idTeam = (int)teamData["entityId"];
                int pos = (int)teamData["position"];
                if (initPos < 0)
                {
                    initPos = pos;
                }
                lastPost = pos;
                int points = (int)teamData["amount"];


                // One request per team. Rows are attached in reply order, which need not match
                // ranking order.
                BackendMethods.TeamGetInfo(idTeam, (infoResponse, infoTeamData) =>
                {
                    if (infoResponse)
                    {
                        Dictionary<string, object> teamInfo = infoTeamData.Response["team"] as Dictionary<string, object>;
                        List<object> teamProperties = teamInfo["properties"] as List<object>;
                        // The team icon is the first entry of the team's properties list.
                        string teamIcon = teamProperties[0] as string;
                        string teamName = teamInfo["name"] as string;
                        List<object> listMembers = teamInfo["members"] as List<object>;

                        GameObject team = (GameObject)Instantiate(Resources.Load("CompetitionMenu/Team"));
                        // The position is zero-padded so that names compare in ranking order; for
                        // example, 7 gives "Team0007", which sorts before "Team0012".
                        team.name = "Team" + pos.ToString("0000");

                        var wonCompetitions = 0;

                        // This reply arrives after Init below has drawn the row with 0, so it
                        // sets the count on the row itself, if the row is still there.
                        BackendMethods3.GetEntityObjects(idTeam, "CompetitionWonCount", (boolUser2Object, dataUserObjects2) =>
                        {
                            if (boolUser2Object)
                            {
                                var listCompetitionWonCounter = dataUserObjects2.Response["objects"] as List<object>;
                                if (listCompetitionWonCounter.Count != 0)
                                {
                                    wonCompetitions = (int) (listCompetitionWonCounter[0] as Dictionary<string, object>)["amount"];
                                    if (team != null)
                                        team.GetComponent<CompetitionTeamListItem>().SetTeamTrophies(wonCompetitions);
                                }
                            }
                        });


                        // The true or false flag passed here only says whether the signed-in user
                        // has any team.
                        team.GetComponent<CompetitionTeamListItem>().Init(pos, wonCompetitions, teamName, teamIcon, points, idTeam.ToString(), myTeamId != -1, members: listMembers.Count);
                        team.transform.parent = teamsTable;
                        team.transform.localScale = Vector3.one;
                        team.transform.localPosition = new Vector3(0, 0, - 0.1f);

                        teamsTable.GetComponent<UIGrid>().repositionNow = true;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Draws search results. Each found team's position and points are looked up in the xpProgId
    /// ranking, and both become -1 when that lookup fails, so the name becomes "TeamSearched-0001".
    /// </summary>
    void DrawResults(List<object> teamList)
    {
        ClearTeams();
        for (int i = 0; i < teamList.Count; i++)
        {
            Dictionary<string, object> teamData = teamList[i] as Dictionary<string, object>;
            int idTeam = (int)teamData["id"];
            BackendMethods3.GetRankingPosition(xpProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, idTeam, callback: (boolTeamPos, dataTeamPos) =>
            {
                int pos = - 1;
                int points = -1;
                if (boolTeamPos)
                {
                    Dictionary<string, object> teamPos = dataTeamPos.Response["global"] as Dictionary<string, object>;
                    pos = (int)teamPos["position"];
                    points = (int)teamPos["amount"];
                }
                BackendMethods.TeamGetInfo(idTeam, (infoResponse, infoTeamData) =>
                {
                    if (infoResponse)
                    {
                        Dictionary<string, object> teamInfo = infoTeamData.Response["team"] as Dictionary<string, object>;
                        List<object> teamProperties = teamInfo["properties"] as List<object>;
                        string teamIcon = teamProperties[0] as string;
                        string teamName = teamInfo["name"] as string;
                        List<object> listMembers = teamInfo["members"] as List<object>;

                        GameObject team = (GameObject)Instantiate(Resources.Load("CompetitionMenu/Team"));
                        team.name = "TeamSearched" + pos.ToString("0000");

                        var wonCompetitions = 0;

                        BackendMethods3.GetEntityObjects(idTeam, "CompetitionWonCount", (boolUser2Object, dataUserObjects2) =>
                        {
                            if (boolUser2Object)
                            {
                                var listCompetitionWonCounter = dataUserObjects2.Response["objects"] as List<object>;
                                if (listCompetitionWonCounter.Count != 0)
                                {
                                    wonCompetitions = (int)(listCompetitionWonCounter[0] as Dictionary<string, object>)["amount"];
                                    if (team != null)
                                        team.GetComponent<CompetitionTeamListItem>().SetTeamTrophies(wonCompetitions);
                                }
                            }
                        });

                        team.GetComponent<CompetitionTeamListItem>().Init(pos, wonCompetitions, teamName, teamIcon, points, idTeam.ToString(), myTeamId != -1, members: listMembers.Count);
                        team.transform.parent = teamsTable;
                        team.transform.localScale = Vector3.one;
                        team.transform.localPosition = new Vector3(0, 0, - 0.1f);

                        teamsTable.GetComponent<UIGrid>().repositionNow = true;
                    }
                });
            });
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the index loop reaches every child. The
    /// panel is then scrolled back to its start.
    /// </summary>
    void ClearTeams()
    {
        for (int i = 0; i < teamsTable.childCount; i++)
        {
            Destroy(teamsTable.GetChild(i).gameObject);
        }
        draggablePanel.ResetPosition();
    }

    public void Search()
    {
        string teamName = lookForInput.text.Trim();
        BackendMethods3.FindTeams(teamName, Config.instance.COMMUNITY, callback: (boolFind, dataFind) =>
        {
            if (boolFind)
            {
                List<object> listFindTeams = dataFind.Response["teams"] as List<object>;
                DrawResults(listFindTeams);
            }
        });

    }

    /// <summary>
    /// Takes the team's ranking position and draws the window from that position to 10 past it. An
    /// empty window shows a notice instead of clearing the table.
    /// </summary>
    public void GoToMyPosition()
    {
        if (myTeamId != - 1)
        {
            BackendMethods3.GetRankingPosition(xpProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, myTeamId, callback: (boolMyTeamPos, dataMyTeamPos) =>
            {
                if (boolMyTeamPos)
                {
                    Dictionary<string, object> teamPos = dataMyTeamPos.Response["global"] as Dictionary<string, object>;
                    int pos = (int)teamPos["position"];

                    BackendMethods3.GetRanking(xpProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, myTeamId, pos, pos + 10, callback: (boolRankingPosisioned, dataRankingPositioned) =>
                    {
                        if (boolRankingPosisioned)
                        {
                            List<object> teamList = dataRankingPositioned.Response["global"] as List<object>;
                            if (teamList.Count > 0)
                            {
                                DrawList(teamList);
                            }else
                            {
                                MessagePopupBehaviour.instance.Show("default", Localization.Localize("teams_has_no_points"), (action) =>
                                {
                                    switch (action)
                                    {
                                        case MessagePopupActions.Accept:
                                            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                                            break;
                                    }
                                }, "button_accept");

                            }
                        }
                    });
                }
            });
        }
    }

    /// <summary>
    /// Requests the window that starts at the last drawn position; for example, a page ending at 21
    /// asks for 21 to 31. It redraws only when more than three entries come back, so the current
    /// page stays otherwise.
    /// </summary>
    void LoadPrevious()
    {
        BackendMethods3.GetRanking(xpProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, myTeamId, lastPost, lastPost + 10, callback: (boolRanking, dataRanking) =>
        {
            if (boolRanking)
            {
                List<object> teamList = dataRanking.Response["global"] as List<object>;
                if (teamList.Count > 3)
                {
                    DrawList(teamList);
                }
            }
        });
    }

    /// <summary>
    /// Requests up to 10 positions before the first drawn one. initPos 25 asks for 15 to 25.
    /// initPos 6 gives -4, so 4 rows from 1, that is 1 to 5. initPos 10 gives 0, so the default 10
    /// rows from 1. It redraws only when more than three entries return.
    /// </summary>
    void LoadNext()
    {
        int init = initPos - 10;
        int rows = 10;

        if (init <= 0)
        {
            rows = Math.Abs(init) != 0 ? Math.Abs(init) : rows;
            init = 1;
        }

        BackendMethods3.GetRanking(xpProgId, Config.instance.COMMUNITY, Config.instance.COMMUNITY, myTeamId, init, init + rows, callback: (boolRanking, dataRanking) =>
        {
            if (boolRanking)
            {
                List<object> teamList = dataRanking.Response["global"] as List<object>;
                if (teamList.Count > 3)
                {
                    DrawList(teamList);
                }
            }
        });
    }

    /// <summary>
    /// Acts only while a SpringPanel is enabled after a drag. If its target y is above the panel's
    /// current y, LoadNext runs; if below, LoadPrevious runs; if equal, nothing happens.
    /// </summary>
    void onFinished()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null && sp.enabled)
        {
            if(sp.target.y > transform.localPosition.y) 
            {
                LoadNext();
            } 
            else if (sp.target.y < transform.localPosition.y) 
            {
                LoadPrevious();
            } 
        }
    }

}
