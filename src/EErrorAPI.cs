/// <summary>
/// Error codes of the backend that the client acts on.
/// </summary>
public enum EErrorAPI
{
    TransactionTimeout = 100,
    TransactionFailed = 101
}
