/// <summary>
/// Eight reward situation names, valued 0 to 7 in declared order.
/// </summary>
public enum RewardSituation
{
    singedin,
    ranking,
    endgame,
    present,
    levelup,
    vip,
    powerupsbought,
    collectionconsecution
}
