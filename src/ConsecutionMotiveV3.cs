/// <summary>
/// Six motive values for consecutions, separate from those in ConsecutionMotiveNegativeV3.
/// </summary>
public enum ConsecutionMotiveV3
{
    got,
    gift_receive,
    prize,
    gift,
    buy,
    level
}
