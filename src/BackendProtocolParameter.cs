/// <summary>
/// Keys of the dictionary given to IBackendProtocol.Init.
/// </summary>
public enum BackendProtocolParameter
{
    host,
    port,
    domain
}
