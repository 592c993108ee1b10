// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in PlayerPrefs.json in $UNITY_PREFS_DIR (else the working folder), written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; }
			public Dictionary<string, float> floats { get; set; }
			public Dictionary<string, string> strings { get; set; }
		}

		static readonly object sync = new object();
		static Store store;
		static string loadedPath;

		static string FilePath()
		{
			string dir = Environment.GetEnvironmentVariable("UNITY_PREFS_DIR");
			if (string.IsNullOrEmpty(dir))
				dir = Directory.GetCurrentDirectory();
			return Path.Combine(dir, "PlayerPrefs.json");
		}

		// Loaded on first use, and again if UNITY_PREFS_DIR now names another folder.
		static Store Current()
		{
			string path = FilePath();
			if (store == null || path != loadedPath)
			{
				store = null;
				if (File.Exists(path))
				{
					try
					{
						store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
					}
					catch (Exception e)
					{
						Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
					}
				}
				if (store == null)
					store = new Store();
				if (store.ints == null)
					store.ints = new Dictionary<string, int>();
				if (store.floats == null)
					store.floats = new Dictionary<string, float>();
				if (store.strings == null)
					store.strings = new Dictionary<string, string>();
				loadedPath = path;
			}
			return store;
		}

		static void Write()
		{
			string dir = Path.GetDirectoryName(loadedPath);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(loadedPath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
		}

		static void Remove(Store s, string key)
		{
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}

		/// <summary>
		/// Every change writes the file at once here; Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			lock (sync)
			{
				Store s = Current();
				Remove(s, key);
				s.ints[key] = value;
				Write();
			}
		}

		public static void SetFloat(string key, float value)
		{
			lock (sync)
			{
				Store s = Current();
				Remove(s, key);
				s.floats[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			lock (sync)
			{
				Store s = Current();
				Remove(s, key);
				s.strings[key] = value;
				Write();
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (sync)
			{
				int value;
				return Current().ints.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (sync)
			{
				float value;
				return Current().floats.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (sync)
			{
				string value;
				return Current().strings.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void DeleteKey(string key)
		{
			lock (sync)
			{
				Remove(Current(), key);
				Write();
			}
		}

		public static void DeleteAll()
		{
			lock (sync)
			{
				Store s = Current();
				s.ints.Clear();
				s.floats.Clear();
				s.strings.Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (sync)
			{
				Current();
				Write();
			}
		}
	}
}
