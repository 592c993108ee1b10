/// <summary>
/// The three states a competition can be in: inprogress, expired, future.
/// </summary>
public enum CompetitionSituation
{
    inprogress,
    expired,
    future
}
