/// <summary>
/// Ranking periods; each value is a bit, so a set of periods travels as one mask.
/// </summary>
public enum BackendRankingPeriodType
{
    global = 1,
    monthly = 2,
    weekly = 4,
    daily = 8
}
