using System.Collections.Generic;

/// <summary>
/// The rankings an object action counts in: a game and a set of periods.
/// </summary>
public class BackendRankingDefinition
{
    public BackendRankingDefinition(string game, params BackendRankingPeriodType[] periods)
    {
        Game = game;
        Mask = BackendRankingPeriod.BuildMask(periods);
    }

    public string Game { get; private set; }

    public int Mask { get; private set; }
}
