/*
 * Turns backend notifications into client actions. DealWithNotification switches on the
 * notification type, decodes the JSON config for the four interaction types and hands the parsed
 * interaction to a handler for that type. Each interaction handler reads the interaction state
 * and, for the states it handles, fills in a popup type, localized text, button keys and a
 * popupAction delegate that applies the player's choice through account and backend calls. A
 * shared block then wraps a confirmation callback and a parameter dictionary holding the
 * notification into a TaskAction and shows it; that callback acknowledges the notification with an
 * empty reason. Most handlers acknowledge unhandled states at once with no_dealt and a missing
 * interaction with wrong, while message and entity-object notifications skip interaction parsing
 * and act directly on the config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyteTec.Concurrent;
using CyteTec.Localization;
using ValneviaLibrary.NovaData.Utils;
using CyteTec.Principal;
using CyteTec;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Core;
using Sfs2X.Requests;
using ValneviaLibrary.NovaData.Async.Response;
using ValneviaLibrary.NovaData.Backend;
using ValneviaLibrary.NovaData.Backend.Notification;
using ValneviaLibrary.NovaData.Backend.V3.Model;
using ValneviaLibrary.NovaData.Backend.Route;
using ValneviaLibrary.NovaData.Utils.Security;

public class NotificationDealer
{
    #region CONSTAT
    private const string MESSAGE_TEXT = "text";
    /// <summary>
    /// Key under which the notification travels in the TaskAction parameter dictionary, so the
    /// confirmation callback can read its id back from the parameters instead of from a captured
    /// variable.
    /// </summary>
    private const string CONFIRMATION_NOTIFICATION = "notification";
    private const string ACTION_SEND_RECEIVER = "receiver";
    private const string ACTION_SEND_METHOD = "method";
    private const string ACTION_SEND_PARAMETER = "parameter";
    /// <summary>
    /// Parameter keys read by ActionGoToWeb and ActionGetReward; the reward key is also used as the
    /// filter key in the GetRewards request, so both sides must agree on this exact string.
    /// </summary>
    private const string ACTION_WEB_URL = "url";
    private const string ACTION_REWARD_ID = "rewardId";
    #endregion CONSTAT

    #region NOTIFCATIONS_FRIENDSHIP

    /// <summary>
    /// Entry point for every incoming notification. The four interaction types decode Config and
    /// look up its interaction entry with null as the default, then build a BackendInteraction from
    /// it; each handler treats a null interaction as wrong. Message and entity-object notifications
    /// get the raw notification instead.
    /// </summary>
    public void DealWithNotification (BackendNotification notification)
    {
        switch (notification.Type) {
            case BackendNotificationType.friendship :
                // The as IDictionary cast yields null instead of throwing when the decoded JSON is
                // not an object, and that null then flows into the interaction lookup.
                IDictionary notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;
                this.DealWithFriendship(notification, BackendInteraction.NewInstance(SecureDictionaryAccesor.GetValue<IDictionary>(notificationConfig, "interaction", null)));

                break;

            case BackendNotificationType.teamrequest :
                // Reuses the variable declared in the friendship case; all sections of a C# switch
                // share one scope, so it cannot be declared again here.
                notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;
                this.DealWithTeamJoinRequest(notification, BackendInteraction.NewInstance(SecureDictionaryAccesor.GetValue<IDictionary>(notificationConfig, "interaction", null)));

                break;

            case BackendNotificationType.teaminvitation :
                notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;
                this.DealWithTeamInvitation(notification, BackendInteraction.NewInstance(SecureDictionaryAccesor.GetValue<IDictionary>(notificationConfig, "interaction", null)));
                break;

            case BackendNotificationType.teamjoin :
                notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;
                this.DealWithTeamJoin(notification, BackendInteraction.NewInstance(SecureDictionaryAccesor.GetValue<IDictionary>(notificationConfig, "interaction", null)));
                break;

            case BackendNotificationType.message :
                this.DealWithMessage(notification);
                break;

            case BackendNotificationType.entity_object :
                this.DealWithEntityObject(notification);
                break;

            // Unknown types are logged and still reported back through NotificationNotified with a
            // reason string instead of being ignored.
            default :
                Logging.LogError("Notfication type not supported: {0}", notification.Type);
                BackendMethods.NotificationNotified(notification.Id, "not supporterd");
                break;
        }
    }


    /// <summary>
    /// Ends in one of three ways: a state that sets messageType shows a popup whose callback
    /// acknowledges with an empty reason; a valid interaction in any other state (removed,
    /// rejected, failed or unknown) is acknowledged at once with no_dealt; a null interaction is
    /// acknowledged with wrong.
    /// </summary>
    private void DealWithFriendship (BackendNotification notification, BackendInteraction interaction)
    {
        // valid only turns false through the null check below, so the later checks split purely on
        // whether an interaction was built.
        bool valid = true;
        bool dealt = false;

        if (valid) {
            valid = null != interaction;
        }

        if (valid) {
            // State and user1Id are parsed with failed and int.MinValue given as defaults; a
            // failed state falls to the default case, keeps dealt false and ends as no_dealt.
            BackendInteractionState state = SecureEnum.Parse(interaction["state"].ToString(), BackendInteractionState.failed);
            int user1Id = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);

            string messageType = null;
            string text = null;
            string accept = null;
            string cancel = null;
            Action<MessagePopupActions> popupAction = null;

            switch (state)
            {
                // The other user accepted: user2 is the new friend, and recommendation
                // interactions (email or Facebook) switch to the recommendation text and add a
                // credit bonus inside popupAction.
                case BackendInteractionState.accepted :
                    dealt = true;
                    int user2Id = SecurestringConverter.toInt(interaction["user2Id"].ToString(), int.MinValue);
                    string user2Name = interaction["user2Name"].ToString();

                    messageType = "success";

                    if (interaction.Type == BackendInteractionType.recommendation_email || interaction.Type == BackendInteractionType.recommendation_fb) {
                      text = Localization.Localize("recommendation_union_succesful", user2Name);
                    } else {
                      text = Localization.Localize("friend_request_accepted", user2Name);
                    }

                    accept = "button_accept";
                    // Stored in the parameter dictionary under popupAction. When invoked it adds
                    // user2 locally, sends the current friends stat and stores the count the
                    // backend returns only on success, grants 25 credits for recommendations, then
                    // spends one limited_friends unit locally and at the backend; e.g. a local
                    // amount of 3 becomes 2.
                    popupAction = delegate (MessagePopupActions action) {
                        Account.instance.AddFriend(user2Id);
                        int friendAmount = (int)GameStats.Instance.Get("friends");
                        Account.instance.SendNotifyAddFriend(friendAmount, delegate(bool result, int amountFriendsAfter) {
                            if (result) {
                                GameStats.Instance.Set("friends", amountFriendsAfter);
                            }
                        });
                        if (interaction.Type == BackendInteractionType.recommendation_email || interaction.Type == BackendInteractionType.recommendation_fb) {
                          Account.instance.AddCredits(25, null);
                        }

                        // Actualiza número de frinds gratuitos limitados
                        Account.instance.SetUserObjectAmount("limited_friends", Account.instance.GetUserObjectAmount("limited_friends") - 1);
                        // Reports the same one-unit use to the backend; the callback ignores both
                        // the result flag and the response.
                        BackendMethods3.NotifyObjectUse3(GameInfo.instance.GameObjects.GetId("limited_friends"),
                            ConsecutionMotiveNegativeV3.use, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1, delegate(bool result, BackendResponse response) {
                        });
                    };

                    break;

                // Removal is applied immediately with no popup, using user1Id, and dealt stays
                // false so the notification is then acknowledged with no_dealt.
                case BackendInteractionState.removed :
                    dealt = false;
                    Account.instance.RemoveFriend (user1Id);
                    break;

                // Another user asked to befriend this player; the popup offers accept and decline
                // buttons, and popupAction decides which state goes back through
                // InteractionUpdate.
                case BackendInteractionState.requested :
                    dealt = true;
                    messageType = "success";
                    text = Localization.Localize("accept_friend_request", interaction.User1Name);
                    accept = "button_accept";
                    cancel = "button_decline";
                    popupAction = delegate (MessagePopupActions action) {
                        // Rejected is the starting value, so Close, Cancel, a denied Accept and
                        // any action not listed all send rejected.
                        FriendshipoUpdateState updaateFriendshipState = FriendshipoUpdateState.rejected;
                        switch (action)
                        {
                            case MessagePopupActions.Close :
                            case MessagePopupActions.Cancel :
                                updaateFriendshipState = FriendshipoUpdateState.rejected;
                                break;
                            
                            case MessagePopupActions.Accept :

                                // Si no es VIP comprobamos el número de friends que tiene, y pedimos un setUserObject si los friends gratuitos se han agotado
                                int numCurrentFriends = 0;
                                // Accept goes through when the player owns at least one vip_user
                                // object or has fewer friends than the configured limited_friends
                                // value; e.g. with a limit of 10, a non-VIP player with 10 friends
                                // gets the limited-friends popup and the request is rejected.
                                // Convert.ToInt32 turns a null config value into 0, which leaves
                                // only VIP players able to accept.
                                List<int> friends = new List<int>(Account.instance.GetFriends());
                                numCurrentFriends = friends.Count;
                                int limitedFriends = Convert.ToInt32(GameInfo.instance.GetValue("limited_friends", "config"));
                                if (Account.instance.GetUserObjectAmount("vip_user") > 0 || numCurrentFriends < limitedFriends) {
                                    Account.instance.AddFriend(interaction.User1Id);
                                    int amountFriend = (int)GameStats.Instance.Get("friends");
                                    Account.instance.SendNotifyAddFriend(amountFriend, delegate(bool result, int amountFriendsAfter) {
                                        if (result) {
                                            GameStats.Instance.Set("friends", amountFriendsAfter);
                                        }
                                    });
                                    updaateFriendshipState = FriendshipoUpdateState.accepted;
                                } else {
                                    MessagePopupPredefined.ShowLimitedFriends();
                                } 
                                
                                break;
                        }

                        // Runs after every action the delegate receives, so the backend gets
                        // either accepted or rejected for this interaction.
                        BackendMethods.InteractionUpdate(interaction.Id, updaateFriendshipState.ToString(), Config.instance.COMMUNITY, string.Empty);
                    };

                    break;

                // A rejected request spends one limited_friends unit locally and at the backend,
                // shows no popup, and leaves dealt false, so it is acknowledged with no_dealt.
                case BackendInteractionState.rejected :
                    // Actualiza número de frinds gratuitos limitados
                    Account.instance.SetUserObjectAmount("limited_friends", Account.instance.GetUserObjectAmount("limited_friends") - 1);
                    BackendMethods3.NotifyObjectUse3(GameInfo.instance.GameObjects.GetId("limited_friends"),
                        ConsecutionMotiveNegativeV3.use, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1, delegate(bool result, BackendResponse response) {
                    });

                    break;

                default :
                    break;
            } 

            // Only states that set messageType reach the popup. The callback takes the
            // notification from the parameter dictionary and acknowledges it with an empty reason,
            // so acknowledgement is tied to the popup task rather than sent here.
            if (messageType != null)
            {
                Action<Dictionary<string,object>> callback = delegate(Dictionary<string, object> parameters) {
                    BackendNotification curNotification = (BackendNotification) parameters[NotificationDealer.CONFIRMATION_NOTIFICATION];
                    BackendMethods.NotificationNotified (curNotification.Id, string.Empty);
                };

                Dictionary<string,object> clbPar = new Dictionary<string, object>();
                clbPar.Add("popupAction", popupAction);
                clbPar.Add(NotificationDealer.CONFIRMATION_NOTIFICATION, notification);

                TaskAction action = new TaskAction (callback, clbPar);

                MessagePopupBehaviour.instance.ShowTask(messageType, text, action, accept, cancel, null, null, true);
            }
        }
       
        if (valid && !dealt) {
            Logging.LogWarning("no dealt: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "no_dealt");
        }

        if (!valid) {
            Logging.LogWarning("wrong interaction: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "wrong");
        }
    }

    #endregion NOTIFICATIONS_FRIENDSHIP

    #region NOTIFCATIONS_TEAM

    /// <summary>
    /// Handles a team join request: accepted shows an informational popup, requested first checks
    /// the requester's teams, and failed, rejected, removed and unknown states are acknowledged
    /// with no_dealt. valid mirrors the null check, so a null interaction takes the else branch and
    /// is reported as wrong.
    /// </summary>
    private void DealWithTeamJoinRequest (BackendNotification notification, BackendInteraction interaction)
    {
        bool valid = !(null == interaction);
        bool dealt = false;

        if (interaction != null) {
            if (valid) {
                BackendInteractionState state = SecureEnum.Parse(interaction["state"].ToString(), BackendInteractionState.failed);

                string messageType = null;
                string text = null;
                string accept = null;
                string cancel = null;
                Action<MessagePopupActions> popupAction = null;

                switch (state)
                {
                    case BackendInteractionState.accepted :
                        dealt = true;
                        messageType = "success";
                        // popupAction is an empty delegate, so this popup only informs; its
                        // confirmation callback still acknowledges the notification.
                        string user2Name = interaction["user2Name"].ToString();

                        text = Localization.Localize("user_has_accepted", user2Name);
                        accept = "button_accept";
                        
                        popupAction = delegate (MessagePopupActions action) {
                        };
                    break;

                    case BackendInteractionState.failed :
                    break;

                    case BackendInteractionState.rejected :
                    break;

                    case BackendInteractionState.removed :
                    break;

                    case BackendInteractionState.requested :
                        // The popup is built inside this callback, which deals with the request.
                        // The shared block below runs earlier with messageType still null, so it
                        // never shows the requested case.
                        dealt = true;
                        // The teams of User1Id decide the outcome. When ok2 is false nothing is
                        // shown and this method sends no acknowledgement for the notification.
                        BackendMethods.TeamGetMyTeams(interaction.User1Id, delegate(bool ok2, BackendResponse dataResponseMyTeams) {
                            if (ok2) {
                                List<object> myTeams = (List<object>)dataResponseMyTeams.Response["teams"];
                                // A requester who already has one or more teams is rejected
                                // without showing a popup, and the notification is acknowledged
                                // only when that update succeeds; an empty list leads to the
                                // accept and decline popup instead.
                                if (myTeams.Count >= 1) {
                                    dealt = true;
                                    messageType = null;
                                    BackendMethods.InteractionUpdate(interaction.Id, TeamRequestUpdateState.rejected.ToString(), Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, delegate(bool boolReponseUpdate, BackendResponse dataResponseUpdate) {
                                        if (boolReponseUpdate) {
                                            BackendMethods.NotificationNotified(notification.Id, string.Empty);
                                        }
                                    });
                                } else {
                                    dealt = true;
                                    messageType = "success";
                                    text = Localization.Localize("accept_team_request", interaction.User1Name);
                                    accept = "button_accept";
                                    cancel = "button_decline";
                                    // Close, Cancel and any action not listed keep the rejected
                                    // default; only Accept sends accepted. The update callback
                                    // ignores its result.
                                    popupAction = delegate (MessagePopupActions action) {
                                        TeamRequestUpdateState updateTeamRequestState = TeamRequestUpdateState.rejected;
                                        switch (action)
                                        {
                                            case MessagePopupActions.Close :
                                            case MessagePopupActions.Cancel :
                                                updateTeamRequestState = TeamRequestUpdateState.rejected;
                                                break;
                                        
                                            case MessagePopupActions.Accept :
                                                updateTeamRequestState = TeamRequestUpdateState.accepted;
                                                break;
                                        }
                                        BackendMethods.InteractionUpdate(interaction.Id, updateTeamRequestState.ToString(), Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, delegate (bool boolReponseUpdate, BackendResponse dataResponseUpdate) {
                                            if (boolReponseUpdate) {
                                            }
                                        });
                                    };
                                }

                                // Reads the captured locals assigned just above in this callback,
                                // so it shows the popup built here; with one or more teams
                                // messageType was reset to null and nothing is shown.
                                if (messageType != null)
                                {
                                    Action<Dictionary<string, object>> callback = delegate(Dictionary<string,object> parameters) {
                                        BackendNotification curNotification = (BackendNotification) parameters[NotificationDealer.CONFIRMATION_NOTIFICATION];
                                        BackendMethods.NotificationNotified (curNotification.Id, string.Empty);
                                    };

                                    Dictionary<string,object> clbPar = new Dictionary<string, object>();
                                    clbPar.Add("popupAction", popupAction);
                                    clbPar.Add(NotificationDealer.CONFIRMATION_NOTIFICATION, notification);

                                    TaskAction action = new TaskAction (callback, clbPar);

                                    MessagePopupBehaviour.instance.ShowTask(messageType, text, action, accept, cancel, null, null, true);
                                }
                            }
                        });
                    break;

                    default :
                    break;
                } 

                // For the accepted state this block shows the popup immediately.
                if (messageType != null)
                {
                    Action<Dictionary<string,object>> callback = delegate(Dictionary<string,object> parameters) {
                        BackendNotification curNotification = (BackendNotification) parameters[NotificationDealer.CONFIRMATION_NOTIFICATION];
                        BackendMethods.NotificationNotified (curNotification.Id, string.Empty);
                    };

                    Dictionary<string,object> clbPar = new Dictionary<string, object>();
                    clbPar.Add("popupAction", popupAction);
                    clbPar.Add(NotificationDealer.CONFIRMATION_NOTIFICATION, notification);

                    TaskAction action = new TaskAction (callback, clbPar);

                    MessagePopupBehaviour.instance.ShowTask(messageType, text, action, accept, cancel, null, null, true);
                }

                // Requested sets dealt before its asynchronous call, so it is not reported as
                // no_dealt here whatever that call returns.
                if (!dealt) {
                    Logging.LogWarning("no dealt: {0}", notification.Config);
                    BackendMethods.NotificationNotified(notification.Id, "no_dealt");
                }
            }
        } else {
            Logging.LogWarning("wrong interaction: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "wrong");
        }
    }

    /// <summary>
    /// Only the accepted state builds a popup, and it is shown only when user1Id equals the
    /// account's useridInt. Other states leave messageType null, and this method has no no_dealt
    /// branch, so they make no backend call; an accepted interaction for another user likewise
    /// sends nothing.
    /// </summary>
    private void DealWithTeamJoin (BackendNotification notification, BackendInteraction interaction)
    {
        bool valid = !(null == interaction);
        bool dealt = false;

        if (interaction != null) {
            if (valid) {
                BackendInteractionState state = SecureEnum.Parse(interaction["state"].ToString(), BackendInteractionState.failed);
                int user1Id = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);
                int user2Id = SecurestringConverter.toInt(interaction["user2Id"].ToString(), int.MinValue);

                string messageType = null;
                string text = null;
                string accept = null;
                string cancel = null;
                Action<MessagePopupActions> popupAction = null;

                switch (state)
                {
                    case BackendInteractionState.accepted :
                        dealt = true;
                        messageType = "success";
                        string user2Name = interaction["user2Name"].ToString();

                        text = Localization.Localize("team_has_accepted", user2Name);
                        accept = "button_accept";
                        
                        popupAction = delegate (MessagePopupActions action) {};

                    break;

                    case BackendInteractionState.failed :
                    break;

                    case BackendInteractionState.rejected :
                    break;

                    case BackendInteractionState.removed :
                    break;

                    case BackendInteractionState.requested :
                    break;

                    default :
                    break;
                } 

                if (messageType != null)
                {
                    Action<Dictionary<string,object>> callback = delegate(Dictionary<string,object> parameters) {
                        BackendNotification curNotification = (BackendNotification) parameters[NotificationDealer.CONFIRMATION_NOTIFICATION];
                        BackendMethods.NotificationNotified (curNotification.Id, string.Empty);
                    };

                    Dictionary<string,object> clbPar = new Dictionary<string, object>();
                    clbPar.Add("popupAction", popupAction);
                    clbPar.Add(NotificationDealer.CONFIRMATION_NOTIFICATION, notification);

                    TaskAction action = new TaskAction (callback, clbPar);

                    if (user1Id == Account.instance.useridInt) {
                        MessagePopupBehaviour.instance.ShowTask(messageType, text, action, accept, cancel, null, null, true);
                    }
                }
            }
        } else {
            Logging.LogWarning("wrong interaction: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "wrong");
        }
    }

    /// <summary>
    /// Handles a team invitation: only requested builds a popup, other valid states are
    /// acknowledged with no_dealt, and a null interaction is reported as wrong.
    /// </summary>
    private void DealWithTeamInvitation (BackendNotification notification, BackendInteraction interaction)
    {
        bool valid = !(null == interaction);
        bool dealt = false;

        if (interaction != null) {
            if (valid) {
                BackendInteractionState state = SecureEnum.Parse(interaction["state"].ToString(), BackendInteractionState.failed);
                int user1Id = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);
                int user2Id = SecurestringConverter.toInt(interaction["user2Id"].ToString(), int.MinValue);
                string user1Name = interaction["user1Name"].ToString();

                string recommendationsKeys = interaction["recommendationKeys"] as string;

                string messageType = null;
                string text = null;
                string accept = null;
                string cancel = null;
                Action<MessagePopupActions> popupAction = null;

                switch (state)
                {
                    case BackendInteractionState.accepted :
                    break;

                    case BackendInteractionState.failed :
                    break;

                    case BackendInteractionState.rejected :
                    break;

                    case BackendInteractionState.removed :
                    break;

                    case BackendInteractionState.requested :
                        dealt = true;
                        messageType = "success";
                        text = Localization.Localize("accept_team_invitation", interaction.User1Name);
                        accept = "button_accept";
                        cancel = "button_decline";
                        // Accept is turned back into rejected for non-VIP accounts below the
                        // required level, after hiding the current popup and showing a warning
                        // that includes that level.
                        popupAction = delegate (MessagePopupActions action) {
                            TeamRequestUpdateState updateTeamRequestState = TeamRequestUpdateState.rejected;
                            switch (action)
                            {
                                case MessagePopupActions.Close :
                                case MessagePopupActions.Cancel :
                                    updateTeamRequestState = TeamRequestUpdateState.rejected;
                                    break;

                                case MessagePopupActions.Accept :
                                    updateTeamRequestState = TeamRequestUpdateState.accepted;

                                    BackendGameObjectInfo moduleConfigBackendLevelRequiredTeam = GameInfo.instance.GameObjects["level_required_team"];
                                    // Level 5 is the default; when the level_required_team object
                                    // exists, its config string replaces it, with 5 passed as the
                                    // conversion default. E.g. config "8" with account level 6 and
                                    // no VIP gives the warning and rejected.
                                    int minLevel = 5;
                                    if (moduleConfigBackendLevelRequiredTeam != null) {
                                        string minLevelString = moduleConfigBackendLevelRequiredTeam["config"] as string;
                                        minLevel = SecurestringConverter.toInt(minLevelString, minLevel);
                                    }

                                    if (Account.instance.IsVIP == false && Account.instance.level < minLevel) {
                                        MenuControllerBehaviour.instance.HidePopup();

                                        string messageWarning = Localization.Localize("PremiumText", minLevel.ToString());
                                        MessagePopupBehaviour.instance.Show("default", messageWarning, delegate(MessagePopupActions actionPopUp) {
                                            switch (action)
                                            {
                                                case MessagePopupActions.Accept :
                                                    MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                                                    break;

                                                default :
                                                    break;
                                            }
                                        }, "button_accept", null, null, null, true, false);

                                        updateTeamRequestState = TeamRequestUpdateState.rejected;
                                    }

                                    break;
                            }
                            // Sent once the action is resolved, so the backend gets accepted or
                            // rejected even when the level check blocks the join; the callback
                            // ignores the result.
                            BackendMethods.InteractionUpdate(interaction.Id, updateTeamRequestState.ToString(),
                                Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, delegate (bool boolUpdate, BackendResponse dataUpdate)
                                {

                                });
                        };
                        break;

                    default :
                    break;
                } 

                if (messageType != null)
                {
                    Action<Dictionary<string,object>> callback = delegate(Dictionary<string,object> parameters) {
                        BackendNotification curNotification = (BackendNotification) parameters[NotificationDealer.CONFIRMATION_NOTIFICATION];
                        BackendMethods.NotificationNotified (curNotification.Id, string.Empty);
                    };

                    Dictionary<string,object> clbPar = new Dictionary<string, object>();
                    clbPar.Add("popupAction", popupAction);
                    clbPar.Add(NotificationDealer.CONFIRMATION_NOTIFICATION, notification);

                    TaskAction action = new TaskAction (callback, clbPar);

                    MessagePopupBehaviour.instance.ShowTask(messageType, text, action, accept, cancel, null, null, true);
                }

                if (!dealt) {
                    Logging.LogWarning("no dealt: {0}", notification.Config);
                    BackendMethods.NotificationNotified(notification.Id, "no_dealt");
                }
            }
        } else {
            Logging.LogWarning("wrong interaction: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "wrong");
        }
    }
    #endregion NOTIFCATIONS_TEAM

    #region NOTIFICATIONS_MESSAGES

    /// <summary>
    /// Acknowledges with an empty reason before decoding, so a config without a message is still
    /// acknowledged; the popup is shown only for non-empty text and is given no TaskAction.
    /// </summary>
    private void DealWithMessage (BackendNotification notification)
    {
        BackendMethods.NotificationNotified(notification.Id, string.Empty);
        IDictionary notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;

        string text = SecureDictionaryAccesor.Get<string>(notificationConfig, "message");
        if (!string.IsNullOrEmpty(text))
        {
            MessagePopupBehaviour.instance.ShowTask ("success",
                                                               text,
                                                               null,
                                                               "accept");
        }
    }

    #endregion NOTIFICATIONS_MESSAGES

    #region NOTIFICATIONS_OTHERS

    /// <summary>
    /// Syncs one user object amount from the backend: progId and total must both be present, then
    /// the local amount is set to total and the notification is acknowledged with an empty reason;
    /// otherwise the re-encoded config is logged and acknowledged with wrong.
    /// </summary>
    private void DealWithEntityObject (BackendNotification notification)
    {
        IDictionary notificationConfig = MiniJSON.JsonDecode(notification.Config) as IDictionary;
        string progId = SecureDictionaryAccesor.Get<string>(notificationConfig, "progId");
        // The nullable type lets HasValue separate a missing total from a total of 0.
        int? total = SecureDictionaryAccesor.Get<int?>(notificationConfig, "total");

        string error = null;
        if (!string.IsNullOrEmpty(progId) && total.HasValue) {
            Account.instance.SetUserObjectAmount(progId, total.Value);
            switch (progId) {
                case "vip_user" :
                    // Dropping vip_user to 0 shows the no_longer_vip popup, whose Accept opens
                    // VipPopup; e.g. progId vip_user with total 0 sets the amount to 0 and shows
                    // it, while total 1 only sets the amount.
                    if (0 == total && total.HasValue) {
                    MessagePopupBehaviour.instance.Show ("crying", "no_longer_vip", delegate(MessagePopupActions action) {
                        switch (action) {
                            case MessagePopupActions.Accept :
                                MenuControllerBehaviour.instance.ShowPopupByName("VipPopup");
                                break;
                            default :
                                break;
                        }
                        }, "button_accept", null, null, null, true, false);
                    }
                    break;
            }
        } else {
            error = "wrong";
            Logging.LogError("Wrong entity object: {0}", MiniJSON.JsonEncode(notificationConfig));
        }
        BackendMethods.NotificationNotified (notification.Id, error == null ? string.Empty : error);
    }

    #endregion NOTIFICATIONS_OTHERS

    #region POPUP_ACTIONS

    #region LINK
    /// <summary>
    /// Opens the url parameter, and does nothing when the key is missing or its value is not a
    /// string, because the ternary and the as string cast both yield null in those cases.
    /// </summary>
    private void ActionGoToWeb (Dictionary<string, object> parameters)
    {
        string URL = parameters.ContainsKey(ACTION_WEB_URL) ? parameters[ACTION_WEB_URL] as string : null;
        if (URL != null) {
            CyteTec.Application.Application.OpenURL(URL, true);
        }
    }
    #endregion LINK

    #region REWARD
    /// <summary>
    /// Requests rewards for rewardId with situation present and motive gift. The stored value must
    /// be a boxed int, since the unboxing cast throws InvalidCastException for any other type; it
    /// is sent as a string under the rewardId key, and on success the returned rewards list goes to
    /// DealWithRewards, whose callback shows the skin unlock task.
    /// </summary>
    private void ActionGetReward (Dictionary<string, object> parameters)
    {
        if (parameters.ContainsKey(ACTION_REWARD_ID)) {
            int rewardId = (int)parameters[ACTION_REWARD_ID];

            BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME,
                RewardSituation.present, Account.instance.useridInt, ConsecutionMotiveV3.gift, Config.instance.COMMUNITY, Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME,
                new Dictionary<string, string>() { { NotificationDealer.ACTION_REWARD_ID, rewardId.ToString() } }, delegate (bool ok, BackendResponse response) {
                    if (ok) {
                        List<object> rewards = (List<object>)response.Response["rewards"];
                        List<RewardDealed> rewardsDealed = Account.instance.DealWithRewards(rewards, delegate() {
                            MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
                        });
                    }
                });
        }
    }
    #endregion REWARD

    #endregion POPUP_ACTIONS
}
