using System.Collections;

/// <summary>
/// One object of the game catalogue. The indexer reads the object's own keys first and then its
/// "info" dictionary; an absent key gives null.
/// </summary>
public class BackendGameObjectInfo
{
    private const string KEY_ID = "id";
    private const string KEY_PROGID = "progid";
    private const string KEY_TYPE = "type";
    private const string KEY_INFO = "info";

    private IDictionary data;

    public BackendGameObjectInfo(IDictionary data)
    {
        this.data = (data != null) ? data : new Hashtable();
        Id = SecurestringConverter.toInt(System.Convert.ToString(this.data[KEY_ID]), int.MinValue);
        ProgId = this.data.Contains(KEY_PROGID) && this.data[KEY_PROGID] != null ? this.data[KEY_PROGID].ToString() : null;
        Type = this.data.Contains(KEY_TYPE) && this.data[KEY_TYPE] != null ? this.data[KEY_TYPE].ToString() : null;
    }

    public int Id { get; private set; }

    public string ProgId { get; private set; }

    public string Type { get; private set; }

    public object this[string key]
    {
        get
        {
            if (data.Contains(key))
                return data[key];
            IDictionary info = data.Contains(KEY_INFO) ? data[KEY_INFO] as IDictionary : null;
            if (info != null && info.Contains(key))
                return info[key];
            return null;
        }
    }
}
