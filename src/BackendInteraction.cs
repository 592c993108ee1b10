using System;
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
        Id = SecurestringConverter.toLong(Convert.ToString(this["id"]), 0);
        User1Id = SecurestringConverter.toInt(Convert.ToString(this["user1Id"]), int.MinValue);
        User1Name = (this["user1Name"] != null) ? this["user1Name"].ToString() : null;
        Type = SecureEnum.Parse<BackendInteractionType>(typeof(BackendInteractionType), Convert.ToString(this["type"]), BackendInteractionType.friendship);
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
