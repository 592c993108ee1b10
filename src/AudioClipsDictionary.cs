using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Audio clips by key, set in the inspector.
/// </summary>
[Serializable]
public class AudioClipsDictionary
{
	[Serializable]
	public class Entry
	{
		public string key;
		public AudioClip clip;
	}

	public List<Entry> entries = new List<Entry>();

	/// <summary>
	/// The clip of the key, or null.
	/// </summary>
	public AudioClip get(string key)
	{
		foreach (Entry entry in entries)
		{
			if (entry != null && entry.key == key)
			{
				return entry.clip;
			}
		}
		return null;
	}
}
