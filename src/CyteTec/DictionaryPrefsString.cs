using UnityEngine;

namespace CyteTec {
	/// <summary>
	/// A map of strings kept in PlayerPrefs, one PlayerPrefs key per entry ("prefsKey.key"). A
	/// missing key reads null; setting null removes the key.
	/// </summary>
	public class DictionaryPrefsString {
		private string prefsKey;

		public DictionaryPrefsString(string prefsKey) {
			this.prefsKey = prefsKey;
		}

		public string this[string key] {
			get {
				return PlayerPrefs.GetString(PrefsKeyOf(key), null);
			}
			set {
				if(null == value) {
					PlayerPrefs.DeleteKey(PrefsKeyOf(key));
				} else {
					PlayerPrefs.SetString(PrefsKeyOf(key), value);
				}
				PlayerPrefs.Save();
			}
		}

		public bool ContainsKey(string key) {
			return null != this[key];
		}

		private string PrefsKeyOf(string key) {
			return prefsKey + "." + key;
		}
	}
}
