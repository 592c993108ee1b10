/// <summary>
/// Two registration types, inn and fb, valued 0 and 1.
/// </summary>
public enum RegisterType
{
    inn,
    fb
}
