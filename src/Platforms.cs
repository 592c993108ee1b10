/// <summary>
/// Four platform names; each takes its position as value, from 0.
/// </summary>
public enum Platforms
{
    and,
    ios,
    wp8,
    web
}
