/// <summary>
/// States an interaction between two users can be in.
/// </summary>
public enum BackendInteractionState
{
    requested,
    accepted,
    rejected,
    removed,
    failed
}
