/// <summary>
/// Two actions, add or set; the @ only escapes the identifier set.
/// </summary>
public enum ObjectAction3
{
    add,
    @set
}
