using System.Collections;

/// <summary>
/// An interaction between two users (friendship, team request, recommendation...), read from a
/// notification. The indexer gives the raw value of a key, or null.
/// </summary>
public class BackendInteraction
{
    private IDictionary data;

    private BackendInteraction(IDictionary data)
    {
        this.data = data;
        long id = 0;
        if (this["id"] != null)
            long.TryParse(this["id"].ToString(), out id);
        Id = id;
        int user1Id = int.MinValue;
        if (this["user1Id"] != null)
            int.TryParse(this["user1Id"].ToString(), out user1Id);
        User1Id = user1Id;
        User1Name = (this["user1Name"] != null) ? this["user1Name"].ToString() : null;
        string type = (this["type"] != null) ? this["type"].ToString() : string.Empty;
        Type = SecureEnum.Parse<BackendInteractionType>(typeof(BackendInteractionType), type, BackendInteractionType.friendship);
    }

    /// <summary>
    /// null for null data.
    /// </summary>
    public static BackendInteraction NewInstance(IDictionary data)
    {
        return (data != null) ? new BackendInteraction(data) : null;
    }

    public object this[string key]
    {
        get
        {
            return data.Contains(key) ? data[key] : null;
        }
    }

    public long Id { get; private set; }

    public BackendInteractionType Type { get; private set; }

    public int User1Id { get; private set; }

    public string User1Name { get; private set; }
}
