/*
 * Holds one user's backend data: an info map and the amounts of the user's achievement objects.
 * LoadInfoAndObjects runs LoadInfo3, then LoadObjects, and clears both maps if either fails. Both
 * loaders read GameInfo.instance, so that catalogue must already hold the points object.
 */
using System;
using System.Collections.Generic;

public class UserInfo
{

    /// <summary>
    /// userId is set only by a successful LoadInfo3, and Clear does not reset it.
    /// </summary>
    public const int NO_USERID = -1;
    public int userId { get; private set; }	
    /// <summary>
    /// User game info
    /// </summary>
    private Dictionary<string, object> info;

    /// <summary>
    /// User objects indexed by PID
    /// </summary>
    private Dictionary<int, int> idToAmount;

    public UserInfo()
    {
        userId = NO_USERID;
        info = new Dictionary<string, object>();
        idToAmount = new Dictionary<int, int>();
    }

    public object GetValue(string key)
    {
        return info.ContainsKey(key) ? info[key] : null;
    }

    public int GetObjectAmount(int id)
    {
        int amount = 0;
        // An id the user does not own gives 0.
        if (idToAmount.ContainsKey(id)) amount = idToAmount[id];
        return amount;
    }

    public void LoadInfo3(int userId, int objectId, string concreteGameName, string progId_points, string type_object_achievement, int ranking, Action<bool> onDone)
    {
        // Emptied before the request; on success the response dictionary replaces it outright.
        info.Clear();

        BackendMethods3.GetUserInfo(userId, ranking, objectId.ToString(), type_object_achievement, concreteGameName, EldeZo.instance.AppId,
            (b_ok, result) =>
            {
                // Success needs ok plus the points object's id as a string key. For example, if
                // progId_points maps to 42, the key is "42". Otherwise info is emptied, but onDone
                // still gets b_ok.
                if (b_ok && result.Response.ContainsKey(GameInfo.instance.GameObjects.GetId(progId_points).ToString()))
                {
                    info = result.Response;
                    this.userId = userId;
                }
                else info.Clear();

                onDone(b_ok);
            });
    }

    public void LoadObjects(int userId, string concreteGameName, Action<bool> onDone)
    {
        idToAmount.Clear();

        BackendMethods3.GetEntityObjects(userId, (ok, response, objects) =>
        {
            if (ok)
            {
                for (int i = 0; i < objects.Count; ++i)
                {
                    var o = objects[i];

                    // Only objects of type "achievement" are counted; all other types are ignored.
                    if (o != null && o.Type == "achievement")
                    {
                        int id = o.Id;
                        int amount = o.Amount;
                        // Add throws if the same id appears twice in one response.
                        idToAmount.Add(id, amount);
                    }
                }
            }
            else idToAmount.Clear();

            onDone(ok);
        });
    }

    public void LoadInfoAndObjects(int userId, string concreteGameName, string progId_points, string fbAppId, string type_object_achievement, int rankingPeriodGlobal,  Action<bool> onDone, bool detailed = false)
    {
        // The points object's id is resolved from the GameInfo catalogue before the request.
        LoadInfo3(userId, GameInfo.instance.GameObjects.GetId(progId_points), concreteGameName, progId_points, type_object_achievement, rankingPeriodGlobal, 
            (bool infoOk) =>
            {
                // info is empty when the response lacked the points object, which LoadInfo3 still
                // reports as done.
                if (infoOk && info.Count > 0)
                {
                    LoadObjects(userId, concreteGameName, (bool objectsOk) =>
                    {
                        if (!objectsOk) Clear();
                        onDone(objectsOk);
                    });
                }
                else
                {
                    Clear();
                    onDone(false);
                }
            });
    }

    private void Clear()
    {
        info.Clear();
        idToAmount.Clear();
    }
}
