using System.Collections;

/// <summary>
/// How many of a catalogue object an entity (user or team) holds.
/// </summary>
public class BackendEntityObject
{
    public BackendEntityObject(int id, int amount, string progId = null)
    {
        Id = id;
        Amount = amount;
        ProgId = progId;
    }

    /// <summary>
    /// From a reply entry {id, amount, progId, type}.
    /// </summary>
    public static BackendEntityObject NewInstance(IDictionary data)
    {
        BackendEntityObject entityObject = new BackendEntityObject(IntOf(data, "id"), IntOf(data, "amount"), TextOf(data, "progId"));
        entityObject.Type = TextOf(data, "type");
        return entityObject;
    }

    private static int IntOf(IDictionary data, string key)
    {
        return SecurestringConverter.toInt(TextOf(data, key), 0);
    }

    private static string TextOf(IDictionary data, string key)
    {
        return (data.Contains(key) && data[key] != null) ? data[key].ToString() : null;
    }

    public int Id { get; private set; }

    public int Amount { get; private set; }

    public string ProgId { get; private set; }

    public string Type { get; private set; }
}
