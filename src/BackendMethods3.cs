/*
 * Builds the version 3 backend calls and sends each one through BackendMethods.Invoke, so all of
 * them share its transport and its Result-based callback. Lists of ints are joined with commas by
 * JoinInts, maps and string lists travel as JSON text, and enums travel by member name.
 * GetGameObjects and the callback-with-list overload of GetEntityObjects also parse the reply
 * through BackendMethods.Entries. They hand a BackendGameObjects catalogue or a list of
 * BackendEntityObject to the callback beside the raw response. Several overloads only fill in
 * defaults and forward to a fuller overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CyteTec.Text;

/// <summary>
/// Version 3 of the backend calls: game objects, entity objects, rewards, rankings, competitions
/// and teams. Same transport as BackendMethods.
/// </summary>
public static class BackendMethods3
{
    private static string JoinInts(List<int> values)
    {
        // Joins the values through ReusableStringTokenizer with a comma as the separator.
        return new ReusableStringTokenizer(null, ",").toString(values);
    }

    private static Dictionary<string, string> ObjectParameters(int objectId, string motive, int userId, string game, string rankTo, int amount)
    {
        // Sends the user id under "entityId". Both the consecution notification and the use
        // notification build their parameters here.
        return new Dictionary<string, string>() {
            {"objectId", objectId.ToString()},
            {"motive", motive},
            {"entityId", userId.ToString()},
            {"game", game},
            {"rankTo", rankTo},
            {"amount", amount.ToString()}
        };
    }

    #region USER

    public static void GetUserInfo(int userId, string objectIds, string types, string game, string appId, Action<bool, BackendResponse> callback)
    {
        // Fixes ranking at 0, an empty mask with no period bits set.
        GetUserInfo(userId, 0, objectIds, types, game, appId, callback);
    }

    public static void GetUserInfo(int userId, int ranking, string objectIds, string types, string game, Action<bool, BackendResponse> callback)
    {
        // Sends appId as the empty string.
        GetUserInfo(userId, ranking, objectIds, types, game, string.Empty, callback);
    }

    /// <summary>
    /// ranking is a mask of BackendRankingPeriodType values: the positions asked for each object.
    /// </summary>
    public static void GetUserInfo(int userId, int ranking, string objectIds, string types, string game, string appId, Action<bool, BackendResponse> callback)
    {
        // ranking goes as the decimal text of the mask. objectIds and types are already text and
        // are sent unchanged.
        BackendMethods.Invoke("GetUserInfo", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"ranking", ranking.ToString()},
            {"objectIds", objectIds},
            {"types", types},
            {"game", game},
            {"appId", appId}
        }, callback);
    }

    #endregion USER

    #region OBJECTS

    public static void GetGameObjects(string game, bool force, bool withIds, string version, Action<bool, BackendResponse, BackendGameObjects> callback)
    {
        // force and withIds are sent as "True" or "False", as produced by bool.ToString.
        BackendMethods.Invoke("GetGameObjects", new Dictionary<string, string>() {
            {"game", game},
            {"force", force.ToString()},
            {"withIds", withIds.ToString()},
            {"version", version}
        }, delegate(bool ok, BackendResponse response) {
            BackendGameObjects gameObjects = new BackendGameObjects();
            // An entry whose id was already seen replaces the earlier one through AddGameObject,
            // so the catalogue keeps the last entry for each id. A failed call yields an empty
            // catalogue, not null.
            foreach (IDictionary data in BackendMethods.Entries(ok, response, "objects"))
                gameObjects.AddGameObject(new BackendGameObjectInfo(data));
            if (callback != null)
                callback(ok, response, gameObjects);
        });
    }

    /// <summary>
    /// The list holds every object of the entity; it is empty when the call fails.
    /// </summary>
    public static void GetEntityObjects(int entityId, Action<bool, BackendResponse, List<BackendEntityObject>> callback)
    {
        BackendMethods.Invoke("GetEntityObjects", new Dictionary<string, string>() {
            {"entityId", entityId.ToString()}
        }, delegate(bool ok, BackendResponse response) {
            List<BackendEntityObject> entityObjects = new List<BackendEntityObject>();
            foreach (IDictionary data in BackendMethods.Entries(ok, response, "objects"))
                entityObjects.Add(BackendEntityObject.NewInstance(data));
            if (callback != null)
                callback(ok, response, entityObjects);
        });
    }

    /// <summary>
    /// Filters by progId and returns only the raw response; nothing is parsed here.
    /// </summary>
    public static void GetEntityObjects(int entityId, string progId, Action<bool, BackendResponse> callback)
    {
        BackendMethods.Invoke("GetEntityObjects", new Dictionary<string, string>() {
            {"entityId", entityId.ToString()},
            {"progId", progId}
        }, callback);
    }

    public static void NotifyObjectConsecution3(int objectId, ConsecutionMotiveV3 motive, int userId, string game, string rankTo, int amount, Action<bool, BackendResponse> callback)
    {
        // The caller chooses rankTo here, and no "price" key is sent.
        BackendMethods.Invoke("NotifyObjectConsecution3", ObjectParameters(objectId, motive.ToString(), userId, game, rankTo, amount), callback);
    }

    /// <summary>
    /// price is what the user paid in credits for it, 0 when nothing.
    /// </summary>
    public static void NotifyObjectConsecution3(int objectId, ConsecutionMotiveV3 motive, int userId, string game, int amount, Action<bool, BackendResponse> callback, int price = 0)
    {
        // Uses game for rankTo as well, then adds "price", which defaults to 0.
        Dictionary<string, string> parameters = ObjectParameters(objectId, motive.ToString(), userId, game, game, amount);
        parameters["price"] = price.ToString();
        BackendMethods.Invoke("NotifyObjectConsecution3", parameters, callback);
    }

    public static void NotifyObjectConsecution3(string progId, string community, ConsecutionMotiveV3 motive, int entityId, string game, int amount, int rankeable, string rankTo, Action<bool, BackendResponse> callback)
    {
        // Identifies the object by progId and community instead of objectId, and also sends the
        // rankeable value as text.
        BackendMethods.Invoke("NotifyObjectConsecution3", new Dictionary<string, string>() {
            {"progId", progId},
            {"community", community},
            {"motive", motive.ToString()},
            {"entityId", entityId.ToString()},
            {"game", game},
            {"amount", amount.ToString()},
            {"rankeable", rankeable.ToString()},
            {"rankTo", rankTo}
        }, callback);
    }

    /// <summary>
    /// objectIds, amounts and prices are sent comma separated; amounts may be null (one each).
    /// </summary>
    public static void NotifyObjectsConsecution3(int userId, ConsecutionMotiveV3 motive, string game, List<int> objectIds, List<int> amounts, List<int> prices, Action<bool, BackendResponse> callback)
    {
        // The three lists are joined separately, so their positions line up only if the caller
        // keeps them the same length.
        BackendMethods.Invoke("NotifyObjectsConsecution3", new Dictionary<string, string>() {
            {"entityId", userId.ToString()},
            {"motive", motive.ToString()},
            {"game", game},
            {"objectIds", JoinInts(objectIds)},
            {"amounts", JoinInts(amounts)},
            {"prices", JoinInts(prices)}
        }, callback);
    }

    public static void NotifyObjectUse3(int objectId, ConsecutionMotiveNegativeV3 motive, int userId, string game, string rankTo, int amount, Action<bool, BackendResponse> callback)
    {
        BackendMethods.Invoke("NotifyObjectUse3", ObjectParameters(objectId, motive.ToString(), userId, game, rankTo, amount), callback);
    }

    public static void NotifyObjectAction(BackendObjectDefinition objectDefinition, ConsecutionMotiveV3 motive, int userId, string game, string rankTo, int amount, ObjectAction3 objectAction, BackendRankingDefinition ranking, Action<bool, BackendResponse> callback)
    {
        // Starts from the definition's own parameters. The keys set below overwrite any key of the
        // same name that the definition produced.
        Dictionary<string, string> parameters = objectDefinition.ToParameters();
        parameters["motive"] = motive.ToString();
        parameters["entityId"] = userId.ToString();
        parameters["game"] = game;
        parameters["rankTo"] = rankTo;
        parameters["amount"] = amount.ToString();
        parameters["objectAction"] = objectAction.ToString();
        // Without a ranking, neither rankingGame nor rankingPeriods is sent. Mask is sent as its
        // number.
        if (ranking != null)
        {
            parameters["rankingGame"] = ranking.Game;
            parameters["rankingPeriods"] = ranking.Mask.ToString();
        }
        BackendMethods.Invoke("NotifyObjectAction", parameters, callback);
    }

    public static void NotifyObjectAction(BackendObjectDefinition objectDefinition, ConsecutionMotiveV3 motive, int userId, string game, int amount, ObjectAction3 objectAction, Action<bool, BackendResponse> callback)
    {
        // Uses game for rankTo and sends no ranking keys.
        NotifyObjectAction(objectDefinition, motive, userId, game, game, amount, objectAction, null, callback);
    }

    #endregion OBJECTS

    #region REWARDS

    /// <summary>
    /// context travels as a JSON object.
    /// </summary>
    public static void GetRewards(string game, RewardSituation situation, int userId, ConsecutionMotiveV3 motive, string engine, string community, string rankTo, Dictionary<string, string> context, Action<bool, BackendResponse> callback)
    {
        // Forwards with price 0.
        GetRewards(game, situation, userId, motive, 0, engine, community, rankTo, context, callback);
    }

    /// <summary>
    /// price is what the user paid in credits for what brought the rewards.
    /// </summary>
    public static void GetRewards(string game, RewardSituation situation, int userId, ConsecutionMotiveV3 motive, int price, string engine, string community, string rankTo, Dictionary<string, string> context, Action<bool, BackendResponse> callback)
    {
        // A null context is sent as an empty JSON object, so "context" is in every request.
        BackendMethods.Invoke("GetRewards", new Dictionary<string, string>() {
            {"game", game},
            {"situation", situation.ToString()},
            {"userId", userId.ToString()},
            {"motive", motive.ToString()},
            {"price", price.ToString()},
            {"engine", engine},
            {"community", community},
            {"rankTo", rankTo},
            {"context", MiniJSON.JsonEncode(context != null ? context : new Dictionary<string, string>())}
        }, callback);
    }

    #endregion REWARDS

    #region RANKINGS

    public static void GetRanking(string progId, string community, string rankTo, int entityId, Action<bool, BackendResponse> callback)
    {
        // Sends no range, only the entity whose ranking is asked for.
        BackendMethods.Invoke("GetRanking", new Dictionary<string, string>() {
            {"progId", progId},
            {"community", community},
            {"rankTo", rankTo},
            {"entityId", entityId.ToString()}
        }, callback);
    }

    public static void GetRanking(string progId, string community, string rankTo, int entityId, int from, int to, Action<bool, BackendResponse> callback)
    {
        // Adds the range as from and to, both in decimal text.
        BackendMethods.Invoke("GetRanking", new Dictionary<string, string>() {
            {"progId", progId},
            {"community", community},
            {"rankTo", rankTo},
            {"entityId", entityId.ToString()},
            {"from", from.ToString()},
            {"to", to.ToString()}
        }, callback);
    }

    /// <summary>
    /// periods is a mask of BackendRankingPeriodType values as text; the reply has one list per
    /// period named.
    /// </summary>
    public static void GetRanking(string progId, string community, string rankTo, int to, int from, string periods, Action<bool, BackendResponse> callback)
    {
        // This overload takes to before from, unlike the paged overload above, and it sends no
        // entityId.
        BackendMethods.Invoke("GetRanking", new Dictionary<string, string>() {
            {"progId", progId},
            {"community", community},
            {"rankTo", rankTo},
            {"from", from.ToString()},
            {"to", to.ToString()},
            {"periods", periods}
        }, callback);
    }

    public static void GetRankingPosition(string progId, string community, string rankTo, int entityId, Action<bool, BackendResponse> callback)
    {
        // Uses the global member of BackendRankingPeriodType, cast to its number, as the periods
        // mask.
        GetRankingPosition(progId, community, rankTo, entityId, (int)BackendRankingPeriodType.global, callback);
    }

    public static void GetRankingPosition(string progId, string community, string rankTo, int entityId, int periods, Action<bool, BackendResponse> callback)
    {
        // periods is an int mask here and is sent as decimal text, whereas the third GetRanking
        // overload takes the mask as text already.
        BackendMethods.Invoke("GetRankingPosition", new Dictionary<string, string>() {
            {"progId", progId},
            {"community", community},
            {"rankTo", rankTo},
            {"entityId", entityId.ToString()},
            {"periods", periods.ToString()}
        }, callback);
    }

    #endregion RANKINGS

    #region COMPETITIONS

    public static void EventGetCompetitions(CompetitionSituation situation, string community, int page, int rows, Action<bool, BackendResponse> callback)
    {
        // page and rows go as decimal text, and situation goes by member name.
        BackendMethods.Invoke("EventGetCompetitions", new Dictionary<string, string>() {
            {"situation", situation.ToString()},
            {"community", community},
            {"page", page.ToString()},
            {"rows", rows.ToString()}
        }, callback);
    }

    public static void FindTeams(string name, string community, Action<bool, BackendResponse> callback)
    {
        // name and community are sent as given for the search.
        BackendMethods.Invoke("FindTeams", new Dictionary<string, string>() {
            {"name", name},
            {"community", community}
        }, callback);
    }

    /// <summary>
    /// properties travel as a JSON list (the first one is the flag's url).
    /// </summary>
    public static void TeamCreate(int userId, string name, string description, string community, List<string> properties, Action<bool, BackendResponse> callback)
    {
        // A null property list is sent as an empty JSON array, so "properties" is always present.
        BackendMethods.Invoke("TeamCreate", new Dictionary<string, string>() {
            {"userId", userId.ToString()},
            {"name", name},
            {"description", description},
            {"community", community},
            {"properties", MiniJSON.JsonEncode(properties != null ? properties : new List<string>())}
        }, callback);
    }

    #endregion COMPETITIONS
}
