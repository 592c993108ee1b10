/*
 * Shows the public room chat. It listens to SFS public messages, room entries and account state
 * changes, and turns each message from a user who is not silenced into a chat line through
 * AddMessage. Lines from the local user get the local account's level at once. For other users the
 * level comes from an asynchronous backend lookup of their experience points, so each of those
 * lines appears only when its reply arrives. Entering a different room, or restarting account
 * loading, clears the chat and then calls ForceLastEvents on the events component. Outgoing text
 * is stripped of symbols and masked against the blacklist.
 */
using System;
using System.Collections.Generic;
using NvUtil.Blacklist;
using Sfs2X.Entities;
using Sfs2X.Util;
using UnityEngine;

public class PublicChatBehaviour : ChatBehaviour
{
    /// <summary>
    /// Fetched in GetSceneReferences. Its ForceLastEvents runs after each chat clear.
    /// </summary>
    private ChatEventsBehaviour chatEventsComponent;
    /// <summary>
    /// Name of the last room entered, so re-entering the same room keeps its chat and silence list.
    /// </summary>
    string mLastJoinedRoom = string.Empty;

    protected override void RegisterEventListeners()
    {
        PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onPublicMessage += this.HandleSFS_onPublicMessage;
        PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onEnteredRoom += HandleSFS_onEnteredRoom;
        StartGameManagerBehaviour.instance.onStateChanged += OnAccountStateChanged;
    }

    protected override void GetSceneReferences()
    {
        // Each of these paths must exist under this object, or the .gameObject access throws.
        this.chatPanel = this.transform.FindChild("ChatGridPanel").gameObject.GetComponent<UIDraggablePanel>();
        this.chatTable = this.transform.FindChild("ChatGridPanel/ChatTable").gameObject;
        this.usersList = this.transform.parent.FindChild("UsersComponent").gameObject.GetComponent<UsersListBehaviour>();
        this.input = this.transform.FindChild("UpperPanel/chatInput").gameObject.GetComponent<UIInput>();
        this.chatEventsComponent = this.GetComponent<ChatEventsBehaviour>();

        // Only looked up when not assigned in the inspector. A MoreInfoPanel without the component
        // raises ArgumentNullException here rather than later in ShowMoreInfo.
        if (moreInfoBehaviour == null)
        {
            moreInfoBehaviour = transform.Find("MoreInfoPanel").gameObject.GetComponent<MoreInfoBehaviour>();
            if (moreInfoBehaviour == null)
                throw new ArgumentNullException("moreInfoBehaviour");
        }
    }

    private void HandleSFS_onPublicMessage(object _sender, SFSArgs e)
    {
        SFSUser sender = (e.args["sender"] as SFSUser);
        string message = e.args["obj"] as string;

        // The sender's "id" variable is stored as a string. A non-numeric value makes Int32.Parse
        // throw, and the message is not shown.
        int id = Int32.Parse(sender.GetVariable("id").GetStringValue());

        // Silenced senders are filtered out before any lookup, so no backend call is made for
        // them.
        bool Silenced = silencedUsers.Contains(id);

        if (!Silenced)
        {
            // The display name falls back in order: userName, then name, then fbFirstName, then
            // the SFS user name.
            string senderUserName = null;

            if (sender.ContainsVariable("userName"))
                senderUserName = sender.GetVariable("userName").GetStringValue();
            else if (sender.ContainsVariable("name"))
                senderUserName = sender.GetVariable("name").GetStringValue();
            else if (sender.ContainsVariable("fbFirstName"))
                senderUserName = sender.GetVariable("fbFirstName").GetStringValue();
            else
                senderUserName = sender.Name;

            // A missing avatar or country variable becomes an empty string.
            string avatarURL = sender.ContainsVariable("URLavatar") ? sender.GetVariable("URLavatar").GetStringValue() : String.Empty;
            string country = sender.ContainsVariable("country") ? sender.GetVariable("country").GetStringValue() : String.Empty;
            int points = 0;
            int level = 0;

            // The local user's own message uses the local account's level and needs no network
            // call.
            if (sender.IsItMe)
            {
                points = Account.instance.Points;
                level = Account.instance.level;
                AddMessage(id, senderUserName, level, message, sender.IsItMe, avatarURL, country, gameObject);
            }
            else
            {
                // The closure captures the message details. The line is added only when this reply
                // comes back, so lines from different senders can appear in a different order than
                // the messages arrived.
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
                        AddMessage(id, senderUserName, level, message, sender.IsItMe, avatarURL, country, gameObject);
                    });
            }
        }
    }

    void OnAccountStateChanged(StartGameManagerBehaviour.AccountState before, StartGameManagerBehaviour.AccountState after)
    {
        // Only a change into LOADING_START clears the chat. Silenced users are kept here, unlike
        // on room entry.
        if (after == StartGameManagerBehaviour.AccountState.LOADING_START)
        {
            CleanChatItems(() => { chatEventsComponent.ForceLastEvents(); });
        }
    }

    void HandleSFS_onEnteredRoom(object _sender, SFSArgs e)
    {
        Room r = e.args["room"] as Room;

        // A null room, or the same room entered again, leaves chat and silence list untouched.
        if (r != null && mLastJoinedRoom != r.Name)
        {
            mLastJoinedRoom = r.Name;
            CleanSilencedUsers();
            CleanChatItems(() => { chatEventsComponent.ForceLastEvents(); });
        }
    }

    protected override void Send()
    {
        // The Trim check below also rejects text that is only whitespace.
        string message = NGUITools.StripSymbols(this.input.text);

        if (!string.IsNullOrEmpty(message) && message.Trim().Length != 0)
        {
            BlackList blackList = PerpetuousObjectBehaviour.Instance.GetComponent<BlackListBehaviour>().BlackList;
            if (blackList.IsMatch(message))
            {
                // Each blacklisted match is replaced by five asterisks.
                message = blackList.ReplaceAll(message, "*****");
            }
            // When the client is not joined, the text is discarded, yet the chatUsed stat is still
            // set and the input cleared.
            if (PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().State == SFS.SFSState.JOINED)
            {
                PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().SendPublicMessage(message);
            }
            GameStats.Instance.Set("chatUsed", 1f);
        }

        // The input is cleared on every attempt, including rejected empty ones.
        this.input.text = string.Empty;
    }

    protected override void ReleaseEventListeners()
    {
        // The SFS handlers are removed only while the persistent object still exists.
        if (PerpetuousObjectBehaviour.Instance != null)
        {
            PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onPublicMessage -= this.HandleSFS_onPublicMessage;
            PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onEnteredRoom -= HandleSFS_onEnteredRoom;
        }
        StartGameManagerBehaviour.instance.onStateChanged -= OnAccountStateChanged;
    }

    void ShowMoreInfo(GameObject go)
    {
        // Climbs from the clicked object to its received-message entry. Clicks outside such an
        // entry do nothing.
        ChatEntryTheirsBehaviour ceb = NGUITools.FindInParents<ChatEntryTheirsBehaviour>(go);
        if (ceb != null)
            moreInfoBehaviour.Show(ceb.UserId, ceb.Name, go.transform.position);
    }
}
