using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text values kept on a GameObject (a shop pack keeps its pack id, amount and price).
/// </summary>
public class ValuesDictionary : MonoBehaviour
{
	private Dictionary<string, string> values;

	/// <summary>
	/// Empties the values.
	/// </summary>
	public void init()
	{
		values = new Dictionary<string, string>();
	}

	/// <summary>
	/// Sets the value of the key (a later Add replaces it).
	/// </summary>
	public void Add(string key, string value)
	{
		if (values == null)
		{
			init();
		}
		values[key] = value;
	}

	/// <summary>
	/// Null when the key has no value.
	/// </summary>
	public string Get(string key)
	{
		string value;
		if (values != null && key != null && values.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}
}
