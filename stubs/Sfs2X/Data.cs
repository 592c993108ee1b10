// Stand-in for the SmartFox 2X client library (Sfs2X.Entities.Data): typed key/value objects and arrays, kept in memory, no wire format.
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
	}

	public class SFSObject : ISFSObject
	{
		private Dictionary<string, object> data = new Dictionary<string, object>();

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);
		}

		private object GetValue(string key)
		{
			object value;
			data.TryGetValue(key, out value);
			return value;
		}

		public void PutBool(string key, bool val)
		{
			data[key] = val;
		}

		public void PutInt(string key, int val)
		{
			data[key] = val;
		}

		public void PutFloat(string key, float val)
		{
			data[key] = val;
		}

		public void PutUtfString(string key, string val)
		{
			data[key] = val;
		}

		public void PutIntArray(string key, int[] val)
		{
			data[key] = val;
		}

		public void PutUtfStringArray(string key, string[] val)
		{
			data[key] = val;
		}

		public void PutClass(string key, object val)
		{
			data[key] = val;
		}

		public bool GetBool(string key)
		{
			return (bool)GetValue(key);
		}

		public int GetInt(string key)
		{
			return (int)GetValue(key);
		}

		public long GetLong(string key)
		{
			return (long)GetValue(key);
		}

		public float GetFloat(string key)
		{
			return (float)GetValue(key);
		}

		public string GetUtfString(string key)
		{
			return (string)GetValue(key);
		}

		public int[] GetIntArray(string key)
		{
			return (int[])GetValue(key);
		}

		public string[] GetUtfStringArray(string key)
		{
			return (string[])GetValue(key);
		}

		public SFSArray GetSFSArray(string key)
		{
			return (SFSArray)GetValue(key);
		}

		public object GetClass(string key)
		{
			return GetValue(key);
		}
	}

	/// <summary>
	/// This stub has no Add methods, unlike the library's SFSArray, so its list stays empty and
	/// GetIntArray throws for every index.
	/// </summary>
	public class SFSArray
	{
		private List<object> data = new List<object>();

		public int[] GetIntArray(int index)
		{
			return (int[])data[index];
		}
	}
}
