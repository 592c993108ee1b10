/// <summary>
/// Periods of the player ranking, with the same bits as BackendRankingPeriodType.
/// </summary>
public enum RankingPeriods
{
    global = 1,
    monthly = 2,
    weekly = 4,
    daily = 8
}
