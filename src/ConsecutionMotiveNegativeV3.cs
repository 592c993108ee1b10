/// <summary>
/// Motive values for negative consecutions; use is the single member.
/// </summary>
public enum ConsecutionMotiveNegativeV3
{
    use
}
