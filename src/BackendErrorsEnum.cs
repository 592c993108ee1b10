/// <summary>
/// Maps each BackendErrorsTypes value to a fixed code, type and message, built once by the static
/// constructor and read through GetErrorEnum.
/// </summary>
public class BackendErrorsEnum
{
    private BackendErrorsEnum(int code, string type, string message)
    {
        this.code = code;
        this.type = type;
        this.message = message;
    }
    static BackendErrorsEnum()
    {
        TYPES=new string[]{
            "BackendErrorUnknown",
            "BackendErrorConnectivity",
            "BackendEmptyResponse",
            "BackendUnityError",
            "BackendUnknownElement"
        };
        MESSAGES=new string[]{
            "Unknown errr",
            "No connection",
            "Empty response from backend",
            "Unity programming error",
            "Element not found"
        };
        
        BACKEND_ERRORS = new System.Collections.Generic.Dictionary<BackendErrorsTypes, BackendErrorsEnum>();
        int i = 0;
        // Entries are matched by position: the i-th enum value in declaration order gets TYPES[i]
        // and MESSAGES[i], and its code is the enum's integer value, so both arrays need one entry
        // per enum value in the same order.
        foreach(var type in System.Enum.GetValues(typeof(BackendErrorsTypes)))
        {
            BACKEND_ERRORS.Add((BackendErrorsTypes)type, new BackendErrorsEnum((int)type, TYPES[i], MESSAGES[i]));
            ++i;
        }
    }
    private static string[] TYPES;
    private static string[] MESSAGES;
    private static System.Collections.Generic.Dictionary<BackendErrorsTypes, BackendErrorsEnum> BACKEND_ERRORS;
    
    public int code{ get; private set; }
    public string type{ get; private set; }
    public string message { get; private set; }
    
    public static BackendErrorsEnum GetErrorEnum(BackendErrorsTypes errorType)
    {
        // Every enum value is filled in by the static constructor, so any defined value finds an
        // entry.
        return BACKEND_ERRORS[errorType];
    }
}
