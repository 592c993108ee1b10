using System.Collections.Generic;

/// <summary>
/// What the backend transport needs from a protocol: the URL prefix, the hello and ping calls and
/// how their replies are judged.
/// </summary>
public interface IBackendProtocol
{
    void Init(IDictionary<string, object> parameters);
    Dictionary<string, string> GetParametersHello();
    Dictionary<string, string> GetParametersPing();
    bool HelloResponded(BackendResponse response);
    bool PingResponded(BackendResponse response);
    string Sign(Dictionary<string, string> parameters);
    long GetTimestampDiff();
}
