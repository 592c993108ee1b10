/// <summary>
/// Builds the protocol for a BackendProtocolType: plain gives a BackendProtocolPlain, and any other
/// value gives null.
/// </summary>
public static class BackendProtocolFactory
{
    public static IBackendProtocol NewInstance(BackendProtocolType type)
    {
        IBackendProtocol protocol = null;
        switch (type)
        {
        case BackendProtocolType.plain:
            protocol = new BackendProtocolPlain();
            break;
        }
        return protocol;
    }
}
