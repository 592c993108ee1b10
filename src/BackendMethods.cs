/*
 * Wraps each game backend call in a static method. Each method builds a dictionary of string
 * parameters and hands it to Invoke. Invoke adds the call name under "action", sends the
 * dictionary through Backend.instance, and passes the response's Result flag and the response
 * itself to the callback. It skips the callback when that is null, and several fire-and-forget
 * calls pass null. Entries is a shared helper that turns a list in the reply into dictionaries.
 * NotificationsGet uses it here, and BackendMethods3 uses it for catalogue and entity objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Backend calls of the game. Each one sends its name under "action" with its parameters and
/// calls back with the transport result and the response.
/// </summary>
public static class BackendMethods
{
    /// <summary>
    /// Writes "action" into the caller's dictionary. The dictionary passed in is therefore changed,
    /// and any parameter already named "action" is overwritten.
    /// </summary>
    internal static void Invoke(string action, Dictionary<string, string> parameters, Action<bool, BackendResponse> callback)
    {
        parameters["action"] = action;
        // The bool handed on is the response's Result property. Callers receive no separate
        // success flag.
        Backend.instance.InvokeBackend(parameters, delegate(BackendResponse response) {
            if (callback != null)
                callback(response.Result, response);
        });
    }

    /// <summary>
    /// The dictionaries of the list under key in the reply; none when the call failed.
    /// </summary>
    internal static List<IDictionary> Entries(bool ok, BackendResponse response, string key)
    {
        List<IDictionary> entries = new List<IDictionary>();
        // A failed call, a missing key, or a value that is not a list all give an empty result.
        // Items that are not dictionaries are skipped, so a list such as [{...}, 3, null] yields
        // one entry.
        IList list = (ok && response.Response.ContainsKey(key)) ? response.Response[key] as IList : null;
        if (list != null)
        {
            foreach (object item in list)
            {
                IDictionary data = item as IDictionary;
                if (data != null)
                    entries.Add(data);
            }
        }
        return entries;
    }

    #region USER

    /// <summary>
    /// idAffiliate goes as decimal text. The string values go exactly as given, including null.
    /// </summary>
    public static void CreateUserAnonymous(string userName, int idAffiliate, string country, string language, string gender, string postProcess, Action<bool, BackendResponse> callback)
    {
        Invoke("CreateUserAnonymous", new Dictionary<string, string>() {
            {"userName", userName},
            {"idAffiliate", idAffiliate.ToString()},
            {"country", country},
            {"language", language},
            {"gender", gender},
            {"postProcess", postProcess}
        }, callback);
    }

    /// <summary>
    /// The two credentials are sent as plain parameter values, with no transformation in this
    /// method.
    /// </summary>
    public static void DoLoginInn(string userName, string password, Action<bool, BackendResponse> callback)
    {
        Invoke("DoLoginInn", new Dictionary<string, string>() {
            {"userName", userName},
            {"password", password}
        }, callback);
    }

    /// <summary>
    /// language is passed through as text alongside the user name.
    /// </summary>
    public static void ResetPass(string userName, string language, Action<bool, BackendResponse> callback)
    {
        Invoke("ResetPass", new Dictionary<string, string>() {
            {"userName", userName},
            {"language", language}
        }, callback);
    }

    /// <summary>
    /// Login and logout send the same five fields. Only login reports back.
    /// </summary>
    public static void NotifyLogin(int userId, string game, string deviceId, string deviceModel, string deviceType, Action<bool, BackendResponse> callback)
    {
        Invoke("NotifyLogin", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"game", game},
            {"deviceId", deviceId},
            {"deviceModel", deviceModel},
            {"deviceType", deviceType}
        }, callback);
    }

    /// <summary>
    /// The callback passed to Invoke is null, so the outcome of a logout is never reported.
    /// </summary>
    public static void NotifyLogout(int userId, string game, string deviceId, string deviceModel, string deviceType)
    {
        Invoke("NotifyLogout", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"game", game},
            {"deviceId", deviceId},
            {"deviceModel", deviceModel},
            {"deviceType", deviceType}
        }, null);
    }

    /// <summary>
    /// Converts the id to text and forwards to the string overload, so both overloads send
    /// identical parameters.
    /// </summary>
    public static void GetUserInfo(int userId, string game, string appId, Action<bool, BackendResponse> callback)
    {
        GetUserInfo(userId.ToString(), game, appId, callback);
    }

    public static void GetUserInfo(string userId, string game, string appId, Action<bool, BackendResponse> callback)
    {
        // appId is passed as given, and BackendMethods3.GetUserInfo also sends it.
        Invoke("GetUserInfo", new Dictionary<string, string>() {
            {"userId", userId},
            {"game", game},
            {"appId", appId}
        }, callback);
    }

    /// <summary>
    /// Each value is a dictionary {column, value, type}.
    /// </summary>
    public static void SetUserInfo(string userId, List<object> values, Action<bool, BackendResponse> callback = null)
    {
        // values is encoded into one JSON string under "values". Every {column, value, type}
        // dictionary must therefore hold values the JSON encoder accepts.
        Invoke("SetUserInfo", new Dictionary<string, string>() {
            {"userId", userId},
            {"values", MiniJSON.JsonEncode(values)}
        }, callback);
    }

    public static void SetUserInfo(string userId, BackendUserInfoData data, Action<bool, BackendResponse> callback = null)
    {
        // Wraps the single BackendUserInfoData in a one-element list, so it takes the same path as
        // the list overload.
        SetUserInfo(userId, new List<object>() { data.ToDictionary() }, callback);
    }

    public static void SetAvatarConfig(int userId, string avatarConfig, string avatarUrl, Action<bool, BackendResponse> callback)
    {
        // The config and the url go as two separate text values, not as JSON.
        Invoke("SetAvatarConfig", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"avatarConfig", avatarConfig},
            {"avatarUrl", avatarUrl}
        }, callback);
    }

    public static void GetUserStats(int userId, string game, Action<bool, BackendResponse> callback)
    {
        // game selects which game's stats are asked for, beside the numeric user id.
        Invoke("GetUserStats", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"game", game}
        }, callback);
    }

    public static void FindUsers(string nick, bool exact, string community, Action<bool, BackendResponse> callback)
    {
        // bool.ToString sends "True" or "False" with a capital letter. This overload sends no from
        // or to.
        Invoke("FindUsers", new Dictionary<string, string>() {
            {"nick", nick},
            {"exact", exact.ToString()},
            {"community", community}
        }, callback);
    }

    public static void FindUsers(string nick, bool exact, string community, int from, int to, Action<bool, BackendResponse> callback)
    {
        // The paged overload adds from and to as decimal text. For example, from 0 and to 20 send
        // "0" and "20".
        Invoke("FindUsers", new Dictionary<string, string>() {
            {"nick", nick},
            {"exact", exact.ToString()},
            {"community", community},
            {"from", from.ToString()},
            {"to", to.ToString()}
        }, callback);
    }

    #endregion USER

    #region CREDITS

    public static void AddCredits(int amount, string userId, Action<bool, BackendResponse> callback)
    {
        // Both credit calls send the same two keys and differ only in the action name.
        Invoke("AddCredits", new Dictionary<string, string>() {
            {"amount", amount.ToString()},
            {"userId", userId}
        }, callback);
    }

    /// <summary>
    /// amount is the positive number of credits taken.
    /// </summary>
    public static void SubCredits(int amount, string userId, Action<bool, BackendResponse> callback)
    {
        // The amount is sent unchanged as text. Taking 20 credits sends "20", not "-20".
        Invoke("SubCredits", new Dictionary<string, string>() {
            {"amount", amount.ToString()},
            {"userId", userId}
        }, callback);
    }

    #endregion CREDITS

    #region GAME

    public static void GetLocalInfo(Action<bool, BackendResponse> callback)
    {
        // Sends no parameters except the action name that Invoke adds.
        Invoke("GetLocalInfo", new Dictionary<string, string>(), callback);
    }

    public static void GetObjectDataFromId(int objectId, Action<bool, BackendResponse> callback)
    {
        // objectId is the only parameter, sent as decimal text.
        Invoke("GetObjectDataFromId", new Dictionary<string, string>() {
            {"objectId", objectId.ToString()}
        }, callback);
    }

    public static void GetGameInfo(string game, string store, Action<bool, BackendResponse> callback)
    {
        // store is passed through as text together with the game name.
        Invoke("GetGameInfo", new Dictionary<string, string>() {
            {"game", game},
            {"store", store}
        }, callback);
    }

    /// <summary>
    /// opponents: comma separated ids already taken ("5,9,"); count: how many are wanted.
    /// </summary>
    public static void GetOpponents(string opponents, int count, Action<bool, BackendResponse> callback)
    {
        // The comma list is passed through as given; this method neither parses nor validates it.
        Invoke("GetOpponents", new Dictionary<string, string>() {
            {"opponents", opponents},
            {"count", count.ToString()}
        }, callback);
    }

    public static void OpponentQuit(string userId, Action<bool, BackendResponse> callback)
    {
        // userId is already text here and is sent as given.
        Invoke("OpponentQuit", new Dictionary<string, string>() {
            {"userId", userId}
        }, callback);
    }

    public static void GetLastEvents(Action<bool, BackendResponse> callback)
    {
        // Like GetLocalInfo, it carries only the action name.
        Invoke("GetLastEvents", new Dictionary<string, string>(), callback);
    }

    public static void Report(string game, string userId, string deviceId, string text, string version)
    {
        // The callback is null, so a failed report is never seen. The version goes under the key
        // "gameVersion".
        Invoke("Report", new Dictionary<string, string>() {
            {"game", game},
            {"userId", userId},
            {"deviceId", deviceId},
            {"text", text},
            {"gameVersion", version}
        }, null);
    }

    #endregion GAME

    #region TRANSACTIONS

    public static void ConsultTransactions(int userId, Action<bool, BackendResponse> callback)
    {
        // Sends only the user id; the transactions come back in the raw response.
        Invoke("ConsultTransactions", new Dictionary<string, string>() {
            {"userId", userId.ToString()}
        }, callback);
    }

    public static void NotifyTransaction(int userId, string transactionId)
    {
        // The callback is null, so the outcome of this notification is never reported.
        Invoke("NotifyTransaction", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"transactionId", transactionId}
        }, null);
    }

    public static void RegisterTransactionCompleted(int userId, string game, string transactionId, int amount, float price, string receipt, string signature, string currency, Action<bool, BackendResponse> callback)
    {
        // price is written with the invariant culture, so 0.99 is sent as "0.99" even on a device
        // whose decimal separator is a comma.
        Invoke("RegisterTransactionCompleted", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"game", game},
            {"transactionId", transactionId},
            {"amount", amount.ToString()},
            {"price", price.ToString(System.Globalization.CultureInfo.InvariantCulture)},
            {"receipt", receipt},
            {"signature", signature},
            {"currency", currency}
        }, callback);
    }

    #endregion TRANSACTIONS

    #region NOTIFICATIONS

    /// <summary>
    /// The list holds the notifications of the reply in its order; it is empty, never null, when
    /// the call fails.
    /// </summary>
    public static void NotificationsGet(int userId, string community, long sinceId, string types, Action<bool, BackendResponse, List<BackendNotification>> callback)
    {
        // sinceId is sent as decimal text of a long. types is passed as one text value.
        Invoke("NotificationsGet", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"community", community},
            {"sinceId", sinceId.ToString()},
            {"types", types}
        }, delegate(bool ok, BackendResponse response) {
            // Entries has already dropped failures, non-list values and non-dictionary items, so
            // there is one notification per remaining dictionary, in reply order.
            List<BackendNotification> notifications = new List<BackendNotification>();
            foreach (IDictionary data in Entries(ok, response, "notifications"))
                notifications.Add(new BackendNotification(data));
            // The list is built even when there is no callback; with a null callback it is simply
            // discarded.
            if (callback != null)
                callback(ok, response, notifications);
        });
    }

    public static void NotificationNotified(long notificationId, string reason)
    {
        // The callback is null, so only the request is sent and its outcome is never seen.
        Invoke("NotificationNotified", new Dictionary<string, string>() {
            {"notificationId", notificationId.ToString()},
            {"reason", reason}
        }, null);
    }

    public static void InteractionUpdate(long interactionId, string state, string community, string game, Action<bool, BackendResponse> callback = null)
    {
        // The callback defaults to null, in which case Invoke drops the reply. state is sent as
        // plain text.
        Invoke("InteractionUpdate", new Dictionary<string, string>() {
            {"interactionId", interactionId.ToString()},
            {"state", state},
            {"community", community},
            {"game", game}
        }, callback);
    }

    public static void FriendshipRemove(int userId, int friendId, string community, string game, Action<bool, BackendResponse> callback)
    {
        // Both ids go as decimal text, together with the community and the game.
        Invoke("FriendshipRemove", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"friendId", friendId.ToString()},
            {"community", community},
            {"game", game}
        }, callback);
    }

    public static void RecommendMail(string userId, string userName, string community, string email, string game, string language, Action<bool, BackendResponse> callback)
    {
        // The email address and language are sent as given, next to the sender's id and name.
        Invoke("RecommendMail", new Dictionary<string, string>() {
            {"userId", userId},
            {"userName", userName},
            {"community", community},
            {"email", email},
            {"game", game},
            {"language", language}
        }, callback);
    }

    public static void RecommendFb(string userId, string userName, string community, string requestId, string game, Action<bool, BackendResponse> callback)
    {
        // requestId is passed through as text, like the other string values.
        Invoke("RecommendFb", new Dictionary<string, string>() {
            {"userId", userId},
            {"userName", userName},
            {"community", community},
            {"requestId", requestId},
            {"game", game}
        }, callback);
    }

    #endregion NOTIFICATIONS

    #region TEAMS

    public static void TeamGetMyTeams(int userId, Action<bool, BackendResponse> callback)
    {
        // Asks by user id only; the teams come back in the raw response.
        Invoke("TeamGetMyTeams", new Dictionary<string, string>() {
            {"userId", userId.ToString()}
        }, callback);
    }

    public static void TeamGetInfo(int teamId, Action<bool, BackendResponse> callback)
    {
        // Sends a single parameter, teamId, as decimal text.
        Invoke("TeamGetInfo", new Dictionary<string, string>() {
            {"teamId", teamId.ToString()}
        }, callback);
    }

    public static void TeamJoinRequest(string userId, string userName, string teamId, string teamName, string community, string game, Action<bool, BackendResponse> callback)
    {
        // The ids arrive as strings and are sent unchanged, beside the names and the community.
        Invoke("TeamJoinRequest", new Dictionary<string, string>() {
            {"userId", userId},
            {"userName", userName},
            {"teamId", teamId},
            {"teamName", teamName},
            {"community", community},
            {"game", game}
        }, callback);
    }

    public static void TeamJoinInvitation(string userId, string userName, string teamId, string teamName, int targetId, string targetName, string community, string game, Action<bool, BackendResponse> callback)
    {
        // Only targetId is converted from int. Every other value is sent as given.
        Invoke("TeamJoinInvitation", new Dictionary<string, string>() {
            {"userId", userId},
            {"userName", userName},
            {"teamId", teamId},
            {"teamName", teamName},
            {"targetId", targetId.ToString()},
            {"targetName", targetName},
            {"community", community},
            {"game", game}
        }, callback);
    }

    public static void TeamLeave(int userId, int teamId, Action<bool, BackendResponse> callback)
    {
        // Both ids are sent as decimal text.
        Invoke("TeamLeave", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"teamId", teamId.ToString()}
        }, callback);
    }

    public static void TeamDelete(int teamId, Action<bool, BackendResponse> callback)
    {
        // Sends only the team id.
        Invoke("TeamDelete", new Dictionary<string, string>() {
            {"teamId", teamId.ToString()}
        }, callback);
    }

    /// <summary>
    /// Sets one field of the team, for example "owner" to a member's id.
    /// </summary>
    public static void TeamUpdate(int teamId, string field, string value, Action<bool, BackendResponse> callback)
    {
        // Each call changes one field, so updating two fields takes two calls, each with its own
        // callback.
        Invoke("TeamUpdate", new Dictionary<string, string>() {
            {"teamId", teamId.ToString()},
            {"field", field},
            {"value", value}
        }, callback);
    }

    #endregion TEAMS
}
