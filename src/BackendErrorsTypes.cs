/// <summary>
/// Local error kinds; the order matches the tables of BackendErrorsEnum.
/// </summary>
public enum BackendErrorsTypes
{
    UNKNOWN = 0,
    NO_CONNECTION = 1,
    EMPTY_RESPONSE = 2,
    UNITY = 3,
    UNKNOWN_ELEMENT = 4
}
