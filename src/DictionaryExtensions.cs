using System.Collections.Generic;

/// <summary>
/// Reads from dictionaries without throwing: a null dictionary, a null or missing key, or a value
/// of another type give the default value.
/// </summary>
public static class DictionaryExtensions
{
	public static V GetValue<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue)
	{
		V value;
		if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>
	/// The value as a T; a boxed int read as int? gives that int.
	/// </summary>
	public static T GetValue<T>(this Dictionary<string, object> dictionary, string key, T defaultValue = default(T))
	{
		return SecureDictionaryAccesor.GetValue<T>(dictionary, key, defaultValue);
	}

	public static T Get<T>(this Dictionary<string, object> dictionary, string key, T defaultValue)
	{
		return GetValue<T>(dictionary, key, defaultValue);
	}

	public static V Get<K, V>(this IDictionary<K, V> dictionary, K key)
	{
		return GetValue(dictionary, key, default(V));
	}

	public static V GetValueRaw<K, V>(this IDictionary<K, V> dictionary, K key)
	{
		return GetValue(dictionary, key, default(V));
	}

	public static V GetRaw<K, V>(this IDictionary<K, V> dictionary, K key)
	{
		return GetValue(dictionary, key, default(V));
	}
}
