/// <summary>
/// Casts without throwing; a value of another type gives the default value.
/// </summary>
public static class SecureCasting
{
	public static T Cast<T>(object value, T defaultValue)
	{
		if (value is T)
		{
			return (T)value;
		}
		return defaultValue;
	}
}
