using System.Collections.Generic;

/// <summary>
/// A backend reply: Result is true when there was no error, Response is the "response" payload
/// (empty when the reply has none) and Error the error, or null.
/// </summary>
public class BackendResponse
{
    private const string KEY_RESPONSE = "response";

    public BackendResponse(Dictionary<string, object> raw, BackendError error)
    {
        Error = error;
        Dictionary<string, object> payload = null;
        if (raw != null && raw.ContainsKey(KEY_RESPONSE))
            payload = raw[KEY_RESPONSE] as Dictionary<string, object>;
        Response = (payload != null) ? payload : new Dictionary<string, object>();
    }

    public bool Result
    {
        get { return Error == null; }
    }

    public Dictionary<string, object> Response { get; private set; }

    public BackendError Error { get; private set; }
}
