/*
 * Implements IBackendProtocol with no signing. Init builds the URL prefix that Sign returns for
 * every request. The hello and ping requests send only an action parameter. HelloResponded records
 * the server clock offset, which GetTimestampDiff gives back.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Requests go unsigned to http://host:port/domain. The hello reply may carry the server time
/// ("timestamp", seconds since 1970), kept as the difference with the local clock.
/// </summary>
public class BackendProtocolPlain : IBackendProtocol
{
    private const string ACTION_HELLO = "hello";
    private const string ACTION_PING = "ping";
    private const string KEY_TIMESTAMP = "timestamp";

    private string prefix = string.Empty;
    private long timestampDiff = 0;

    public void Init(IDictionary<string, object> parameters)
    {
        string host = ValueOf(parameters, BackendProtocolParameter.host);
        string port = ValueOf(parameters, BackendProtocolParameter.port);
        string domain = ValueOf(parameters, BackendProtocolParameter.domain);

        prefix = "http://" + host;
        if (!string.IsNullOrEmpty(port) && port != "0")
            prefix += ":" + port;
        // TrimStart keeps a single slash between host or port and the domain.
        prefix += "/" + domain.TrimStart('/');
        // Init resets the offset, which stays 0 until a hello reply carries a timestamp that
        // parses.
        timestampDiff = 0;
    }

    private static string ValueOf(IDictionary<string, object> parameters, BackendProtocolParameter key)
    {
        object value = null;
        if (parameters != null)
            parameters.TryGetValue(key.ToString(), out value);
        // A null dictionary, a missing key and a null value all read as empty text.
        return (value == null) ? string.Empty : value.ToString();
    }

    public Dictionary<string, string> GetParametersHello()
    {
        return new Dictionary<string, string>() {
            {"action", ACTION_HELLO}
        };
    }

    public Dictionary<string, string> GetParametersPing()
    {
        return new Dictionary<string, string>() {
            {"action", ACTION_PING}
        };
    }

    public bool HelloResponded(BackendResponse response)
    {
        if (response.Result && response.Response.ContainsKey(KEY_TIMESTAMP))
        {
            long serverTime;
            // A timestamp that does not parse keeps the previous offset. For example, a server
            // time of 1000 and a local time of 990 give +10 seconds.
            if (long.TryParse(response.Response[KEY_TIMESTAMP].ToString(), out serverTime))
                timestampDiff = serverTime - Now();
        }
        return response.Result;
    }

    public bool PingResponded(BackendResponse response)
    {
        return response.Result;
    }

    public string Sign(Dictionary<string, string> parameters)
    {
        // The parameters are not used, so every request goes to the same prefix.
        return prefix;
    }

    public long GetTimestampDiff()
    {
        return timestampDiff;
    }

    private static long Now()
    {
        // Gives whole seconds since 1970 UTC, truncated, which is the unit the hello timestamp is
        // compared in.
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }
}
