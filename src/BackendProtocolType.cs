/// <summary>
/// Protocols that BackendProtocolFactory can build; plain is the only member.
/// </summary>
public enum BackendProtocolType
{
    plain
}
