// Stand-in for the AllaTix ad SDK (AllaTixSDK.AllaTix): keeps the values it is given in PlayerPrefs.
using UnityEngine;

namespace AllaTixSDK
{
	public class AllaTix
	{
		private static AllaTix instance;

		public static AllaTix Instance()
		{
			if (instance == null)
			{
				instance = new AllaTix();
			}
			return instance;
		}

		private AllaTix()
		{
		}

		public void SavePlayerPrefs(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}
	}
}
