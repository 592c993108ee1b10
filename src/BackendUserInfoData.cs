using System.Collections.Generic;

/// <summary>
/// One column of the user's data to set: its name, its value and the value's type.
/// </summary>
public class BackendUserInfoData
{
    public enum UserInfoType
    {
        STRING
    }

    public BackendUserInfoData(string column, string value, UserInfoType type)
    {
        Column = column;
        Value = value;
        Type = type;
    }

    public string Column { get; private set; }

    public string Value { get; private set; }

    public UserInfoType Type { get; private set; }

    public Dictionary<string, string> ToDictionary()
    {
        return new Dictionary<string, string>() {
            {"column", Column},
            {"value", Value},
            {"type", Type.ToString()}
        };
    }
}
