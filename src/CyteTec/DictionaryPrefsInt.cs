using System.Globalization;

namespace CyteTec {
	/// <summary>
	/// A map of ints kept in PlayerPrefs (as text, through DictionaryPrefsString). A missing key
	/// reads null; setting null removes the key.
	/// </summary>
	public class DictionaryPrefsInt {
		private DictionaryPrefsString values;

		public DictionaryPrefsInt(string prefsKey) {
			this.values = new DictionaryPrefsString(prefsKey);
		}

		public int? this[string key] {
			get {
				string text = values[key];
				int value;
				if(null != text && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
					return value;
				}
				return null;
			}
			set {
				values[key] = value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null;
			}
		}
	}
}
