/*
 * Keeps the game catalogue as a list in insertion order, plus two indexes: one by numeric id and
 * one by progId. Every change updates the list and both indexes together. AddGameObject replaces
 * an entry in place when its id is already known, and RemoveNotIn drops every entry whose id is
 * outside a given set. The type queries filter the list and return levels ordered by price. An
 * object with a null progId is held only in the list and the id index.
 */
using System.Collections.Generic;

/// <summary>
/// The game catalogue by id and by progId. Lookups of absent objects give null, and GetId of an
/// unknown progId gives int.MinValue.
/// </summary>
public class BackendGameObjects
{
    private const string TYPE_LEVEL = "level";
    private const string KEY_PRICE = "price";

    /// <summary>
    /// The order of this list is the order the type queries return, except for levels.
    /// </summary>
    private List<BackendGameObjectInfo> objects = new List<BackendGameObjectInfo>();
    private Dictionary<int, BackendGameObjectInfo> byId = new Dictionary<int, BackendGameObjectInfo>();
    /// <summary>
    /// A null progId is never used as a key. When two objects share a progId, this index points at
    /// the one added last.
    /// </summary>
    private Dictionary<string, BackendGameObjectInfo> byProgId = new Dictionary<string, BackendGameObjectInfo>();

    /// <summary>
    /// An object with an id already present replaces it.
    /// </summary>
    public void AddGameObject(BackendGameObjectInfo info)
    {
        BackendGameObjectInfo old;
        if (byId.TryGetValue(info.Id, out old))
        {
            // The replacement takes the old object's position in the list. The old progId key is
            // removed first, because the new object may carry a different progId.
            objects[objects.IndexOf(old)] = info;
            if (old.ProgId != null)
                byProgId.Remove(old.ProgId);
        }
        else
        {
            objects.Add(info);
        }
        byId[info.Id] = info;
        if (info.ProgId != null)
            byProgId[info.ProgId] = info;
    }

    public bool ContainsInfo(int id)
    {
        return byId.ContainsKey(id);
    }

    public void RemoveNotIn(HashSet<int> ids)
    {
        // Kept entries go into a new list, because the foreach cannot remove items from the list
        // it is walking.
        List<BackendGameObjectInfo> kept = new List<BackendGameObjectInfo>();
        foreach (BackendGameObjectInfo info in objects)
        {
            if (ids.Contains(info.Id))
            {
                kept.Add(info);
            }
            else
            {
                byId.Remove(info.Id);
                if (info.ProgId != null)
                    byProgId.Remove(info.ProgId);
            }
        }
        objects = kept;
    }

    public int GetId(string progId)
    {
        BackendGameObjectInfo info = this[progId];
        // int.MinValue is also the Id that BackendGameObjectInfo sets when its id cannot be read,
        // so callers cannot tell an unknown progId from an unreadable id.
        return (info != null) ? info.Id : int.MinValue;
    }

    public string GetProgId(int id)
    {
        BackendGameObjectInfo info = this[id];
        return (info != null) ? info.ProgId : null;
    }

    /// <summary>
    /// In catalogue order, except levels, which come in ascending price.
    /// </summary>
    public IEnumerable<int> GetIdsByType(string type)
    {
        List<BackendGameObjectInfo> ofType = GetByType(type);
        List<int> ids = new List<int>();
        foreach (BackendGameObjectInfo info in ofType)
            ids.Add(info.Id);
        return ids;
    }

    public IEnumerable<string> GetProgIdsByType(string type)
    {
        List<BackendGameObjectInfo> ofType = GetByType(type);
        List<string> progIds = new List<string>();
        foreach (BackendGameObjectInfo info in ofType)
            progIds.Add(info.ProgId);
        return progIds;
    }

    public int GetTypesCount(string type)
    {
        return GetByType(type).Count;
    }

    private List<BackendGameObjectInfo> GetByType(string type)
    {
        // The comparison is exact and case sensitive. A null type matches every object whose Type
        // is null.
        List<BackendGameObjectInfo> ofType = objects.FindAll(delegate(BackendGameObjectInfo info) {
            return type == info.Type;
        });
        if (TYPE_LEVEL == type)
        {
            // A stable sort, so levels of equal price keep the catalogue order.
            List<BackendGameObjectInfo> sorted = new List<BackendGameObjectInfo>();
            foreach (BackendGameObjectInfo info in ofType)
            {
                int at = sorted.Count;
                // Each object moves back only past strictly higher prices. For example, prices 5,
                // 3, 3 end up as 3, 3, 5.
                while (at > 0 && PriceOf(sorted[at - 1]) > PriceOf(info))
                    --at;
                sorted.Insert(at, info);
            }
            ofType = sorted;
        }
        return ofType;
    }

    private static int PriceOf(BackendGameObjectInfo info)
    {
        // The price is read through the info indexer, so it can come from the object's own keys or
        // from its "info" dictionary. 0 is the fallback handed to the converter.
        return SecurestringConverter.toInt(System.Convert.ToString(info[KEY_PRICE]), 0);
    }

    public BackendGameObjectInfo this[int id]
    {
        get
        {
            BackendGameObjectInfo info;
            return byId.TryGetValue(id, out info) ? info : null;
        }
    }

    public BackendGameObjectInfo this[string progId]
    {
        get
        {
            BackendGameObjectInfo info = null;
            // A null progId returns null without reaching the dictionary, which would throw on a
            // null key.
            if (progId != null)
                byProgId.TryGetValue(progId, out info);
            return info;
        }
    }
}
