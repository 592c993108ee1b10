using System.Collections;

/// <summary>
/// Reads values from dictionaries without throwing: a null dictionary, a null or missing key, or a
/// value of another type give the default value.
/// </summary>
public static class SecureDictionaryAccesor
{
	public static T GetValue<T>(object dictionary, object key, T defaultValue)
	{
		object value = GetValueRaw(dictionary, key, null);
		if (value is T)
		{
			return (T)value;
		}
		return defaultValue;
	}

	public static object GetValueRaw(object dictionary, object key, object defaultValue)
	{
		IDictionary map = dictionary as IDictionary;
		if (map == null || key == null || !map.Contains(key))
		{
			return defaultValue;
		}
		return map[key];
	}

	public static T Get<T>(object dictionary, object key, T defaultValue = default(T))
	{
		return GetValue<T>(dictionary, key, defaultValue);
	}
}
