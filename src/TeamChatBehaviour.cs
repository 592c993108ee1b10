/*
 * Shows the chat of the local user's team. The team is fetched from the backend on Start, after
 * team creation and on account reload. Until it is known, the team stays -1 and incoming objects
 * are ignored. GetTeam shows either the join panel or the input row, depending on membership. For
 * a member it chains through GetTeamInfo and SetTeamInfo to fill in the team name and flag.
 * Messages travel as SFS objects holding "message" and "teamId". Received ones are kept only when
 * the team matches and the sender is not silenced. The sender's level is looked up asynchronously,
 * as in the public chat.
 */
using NvUtil.Blacklist;
using Sfs2X.Entities;
using UnityEngine;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;

public class TeamChatBehaviour : ChatBehaviour {
    /// <summary>
    /// Panel offering to join a team; it is shown only when the backend reports no team.
    /// </summary>
    GameObject teamJoinGO;

    UILabel teamName;
    UITexture flagTexture;

    /// <summary>
    /// Stays -1 until a GetTeam reply supplies an id. HandleSFS_onObjectReceived requires it to be
    /// positive.
    /// </summary>
    int team = -1;

    void Start()
    {
        // The join panel is hidden first, so it appears only once the reply arrives.
        base.Start();
        teamJoinGO.SetActive(false);
        ToggleJoinButton();
    }

    private void GetTeam()
    {
        // The reply arrives asynchronously; the panels stay as they are until then.
        BackendMethods.TeamGetMyTeams(Account.instance.useridInt,
            (ok, dataResponseMyTeams) =>
            {
                bool show = false;

                if (ok)
                {
                    // Only the first team in the list is used. A user in several teams chats with
                    // teams[0].
                    List<object> teams = (List<object>)dataResponseMyTeams.Response["teams"];
                    show = teams.Count > 0;
                    if (show)
                    {
                        Dictionary<string, object> teamData = teams[0] as Dictionary<string, object>;
                        // The direct cast requires the id to be a boxed int; any other numeric
                        // type throws InvalidCastException.
                        team = (int)teamData["id"];
                        GetTeamInfo(team);
                    }
                }

                // A failed request counts as having no team: the join panel is shown and the input
                // row hidden.
                teamJoinGO.SetActive(!show);
                // The input's parent holds the whole input row.
                input.transform.parent.gameObject.SetActive(show);
            }
        );
    }

    protected override void RegisterEventListeners()
    {
        PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onObjectReceived += HandleSFS_onObjectReceived;
        CreateTeamPopupBehaviour.onTeamCreation += OnTeamCreation;
        StartGameManagerBehaviour.instance.onStateChanged += OnAccountStateChanged;
    }

    protected override void GetSceneReferences()
    {
        this.chatPanel = this.transform.FindChild("TeamChatGridPanel").gameObject.GetComponent<UIDraggablePanel>();
        this.chatTable = this.transform.FindChild("TeamChatGridPanel/ChatTable").gameObject;
        this.usersList = this.transform.parent.FindChild("UsersComponent").gameObject.GetComponent<UsersListBehaviour>();
        this.input = gameObject.transform.FindChild("UpperPanel/chatInput").gameObject.GetComponent<UIInput>();

        // Found together with the other references; Start relies on it being set before it hides
        // the panel.
        this.teamJoinGO = transform.FindChild("TeamJoin").gameObject;

        this.teamName = transform.FindChild("UpperPanel/TeamInfo/Name").GetComponent<UILabel>();
        this.flagTexture = transform.FindChild("UpperPanel/TeamInfo/Flag").GetComponent<UITexture>();

        if (moreInfoBehaviour == null)
        {
            moreInfoBehaviour = transform.Find("MoreInfoPanel").gameObject.GetComponent<MoreInfoBehaviour>();
            if (moreInfoBehaviour == null)
                throw new ArgumentNullException("moreInfoBehaviour");
        }
    }

    void HandleSFS_onObjectReceived(object sender, SFSArgs e)
    {
        SFSUser sender_user = e.args["sender"] as SFSUser;

        SFSObject dataObj = e.args["obj"] as SFSObject;

        // SFS objects without "teamId" share this event and are ignored, as is everything before
        // the team is known.
        if (team > 0 && dataObj.ContainsKey("teamId"))
        {
            int receivedTeam = dataObj.GetInt("teamId");

            // Parsed only after the team test, so objects for other teams skip this work.
            int id = Int32.Parse(sender_user.GetVariable("id").GetStringValue());

            bool Silenced = silencedUsers.Contains(id);

            // Messages from other teams or from silenced users are dropped.
            if (receivedTeam == team && !Silenced)
            {

                string senderUserName = null;
                string message = dataObj.GetUtfString("message");

                // The name falls back in order: userName, then name, then fbFirstName, then the
                // SFS user name.
                if (sender_user.ContainsVariable("userName"))
                    senderUserName = sender_user.GetVariable("userName").GetStringValue();
                else if (sender_user.ContainsVariable("name"))
                    senderUserName = sender_user.GetVariable("name").GetStringValue();
                else if (sender_user.ContainsVariable("fbFirstName"))
                    senderUserName = sender_user.GetVariable("fbFirstName").GetStringValue();
                else
                    senderUserName = sender_user.Name;

                string avatarURL = sender_user.ContainsVariable("URLavatar") ?
                    sender_user.GetVariable("URLavatar").GetStringValue() : String.Empty;

                string country = sender_user.ContainsVariable("country") ?
                    sender_user.GetVariable("country").GetStringValue() : String.Empty;

                int points = 0;
                int level = 0;

                // The local user's own echo uses the local level without a backend call.
                if (sender_user.IsItMe)
                {
                    points = Account.instance.Points;
                    level = Account.instance.level;
                    AddMessage(id, senderUserName, level, message, sender_user.IsItMe, avatarURL, country, gameObject);
                }
                else
                {
                    // Other users' lines are added only when this lookup replies, so their order
                    // can differ from the order of arrival.
                    BackendMethods3.GetUserInfo(
                        id,
                        1,
                        GameInfo.instance.GameObjects.GetId("experience_TriviaFun").ToString(),
                        null,
                        Config.instance.CONCRETE_GAME_NAME,
                        EldeZo.instance.AppId,
                        (result, response) =>
                        {

                            // A failed lookup, or one without the amount, still shows the line, at the level of
                            // no points.
                            Dictionary<string, object> userInfo = result ? response.Response : null;
                            Dictionary<string, object> data = SecureDictionaryAccesor.Get<Dictionary<string, object>>(userInfo, GameInfo.instance.GameObjects.GetId("experience_TriviaFun").ToString());
                            points = SecureDictionaryAccesor.Get<int>(data, "amount");
                            level = Account.instance.GetLevelInt(points);
                            AddMessage(id, senderUserName, level, message, sender_user.IsItMe, avatarURL, country, gameObject);
                        });
                }
            }
        }
    }

    protected override void Send()
    {
        string message = NGUITools.StripSymbols(this.input.text);

        // Unlike the public chat, whitespace-only text passes this check, and the input is cleared
        // only when something is sent.
        if (!String.IsNullOrEmpty(message))
        {
            BlackList blackList = PerpetuousObjectBehaviour.Instance.GetComponent<BlackListBehaviour>().BlackList;
            if (blackList.IsMatch(message))
            {
                // Each blacklisted match is replaced by five asterisks.
                message = blackList.ReplaceAll(message, "*****");
            }

            SFSObject sfsObj = new SFSObject();
            sfsObj.PutUtfString("message", message);
            // The team is sent as is. While it is still -1, no receiver matches it, since
            // receivers require a positive, equal team.
            sfsObj.PutInt("teamId", team);

            // Sent with no check of the client's room state, unlike the public chat.
            PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().Send(sfsObj);

            this.input.text = String.Empty;
        }
    }

    /// <summary>
    /// Only delegates to GetTeam; the panel toggling happens in its reply.
    /// </summary>
    void ToggleJoinButton()
    {
        GetTeam();
    }

    protected override void ReleaseEventListeners()
    {
        PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onObjectReceived -= HandleSFS_onObjectReceived;
        CreateTeamPopupBehaviour.onTeamCreation -= OnTeamCreation;
        StartGameManagerBehaviour.instance.onStateChanged -= OnAccountStateChanged;
    }

    private void GetTeamInfo(int teamId)
    {
        BackendMethods.TeamGetInfo(teamId, (result, response) =>
        {
            if (result)
            {
                // The team data must sit under "team". Name and properties are read from it, and
                // the first property is taken as the flag URL.
                Dictionary<string, object> data = response.Response["team"] as Dictionary<string, object>;
                if (data != null)
                {
                    string name = data["name"] as string;

                    List<object> properties = data["properties"] as List<object>;
                    string flag = string.Empty;
                    // Missing or empty properties leave the flag empty, and it is passed to
                    // CacheUrl as is.
                    if (properties != null && properties.Count >= 1)
                    {
                        flag = properties[0] as string;
                    }
                    SetTeamInfo(name, flag);
                }
            }
        });
    }

    private void SetTeamInfo(string teamName, string flag)
    {
        // The name is shown at once; the flag follows when its download completes.
        this.teamName.text = teamName;
        Texture2DCached.NewInstance(null).CacheUrl(flag, (texture) =>
        {
            // Unity's overloaded null check skips the update once this component has been
            // destroyed before the download finishes. A null texture leaves the current flag in
            // place.
            if (texture != null && this != null)
            {
                flagTexture.mainTexture = texture;
            }
        });
    }

    void OnTeamCreation()
    {
        // Re-queries after a team is created, so the join panel hides and the input row becomes
        // usable.
        GetTeam();
    }

    void OnAccountStateChanged(StartGameManagerBehaviour.AccountState before, StartGameManagerBehaviour.AccountState after)
    {
        if (after == StartGameManagerBehaviour.AccountState.LOADING_START)
        {
            // Clears without a callback and keeps silenced users, then fetches the team again.
            CleanChatItems(null);
            GetTeam();
        }
    }

    void ShowMoreInfo(GameObject go)
    {
        // Climbs from the clicked object to its received-message entry. Other clicks do nothing.
        ChatEntryTheirsBehaviour ceb = NGUITools.FindInParents<ChatEntryTheirsBehaviour>(go);
        if (ceb != null)
            moreInfoBehaviour.Show(ceb.UserId, ceb.Name, go.transform.position);
    }
}
