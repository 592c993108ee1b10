/// <summary>
/// Team request update outcome: accepted is 0, rejected is 1.
/// </summary>
public enum TeamRequestUpdateState
{
    accepted,
    rejected
}
