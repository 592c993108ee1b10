using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CyteTec.Localization {
	/// <summary>
	/// Texts of the current language, read from the language's text asset: one "key=value" per line,
	/// "#" starts a comment line and "\n" in a value is a line break. A key with no text is shown as
	/// it is, so keys written as plain phrases still read well.
	/// </summary>
	public class Localization {
		public const string KEY_LANGUAGE_CODE = "language_code";

		/// <summary>
		/// Raised after the texts of a new language are loaded.
		/// </summary>
		public static event Action onLanguagesChanged;

		private static Localization INSTANCE;
		public static Localization instance {
			get {
				if(null == INSTANCE) {
					INSTANCE = new Localization();
				}
				return INSTANCE;
			}
		}

		private Dictionary<string, string> texts = new Dictionary<string, string>();
		private string country = string.Empty;

		public string currentLanguage { get; private set; }

		public CultureInfo CurrentCultureInfo { get; private set; }

		private Localization() {
			CurrentCultureInfo = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// Replaces the texts with those of language, parsed from text, and tells the listeners.
		/// </summary>
		public void Load(string language, string text) {
			texts = Parse(text);
			currentLanguage = language;
			CurrentCultureInfo = MakeCulture(GetLanguageCode(), country);

			if(null != onLanguagesChanged) {
				onLanguagesChanged();
			}
		}

		/// <summary>
		/// Sets the culture used for numbers and currency from a language and a country code (for
		/// example "Spanish" and "ES"). A null or empty language keeps the current one; the country is
		/// kept for later language changes.
		/// </summary>
		public void LoadCulture(string language, string country) {
			this.country = country ?? string.Empty;

			string code = GetLanguageCode();
			if(!string.IsNullOrEmpty(language) && language != currentLanguage) {
				string otherText = TextAssetBundle.Instance.GetCachedText(language);
				code = null != otherText ? SecureDictionaryAccesor.Get<string>(Parse(otherText), KEY_LANGUAGE_CODE, language) : language;
			}
			CurrentCultureInfo = MakeCulture(code, this.country);
		}

		public static string Localize(string key, params object[] parameters) {
			if(null == key) {
				return null;
			}

			string text = instance.GetText(key);
			if(null != parameters && 0 < parameters.Length) {
				try {
					text = string.Format(instance.CurrentCultureInfo, text, parameters);
				} catch(FormatException e) {
					Debug.LogWarning(string.Format("Localization: {0} ({1})", e.Message, key));
				}
			}
			return text;
		}

		/// <summary>
		/// As Localize, then mod 1 puts the text in capitals; mod 0 leaves it as it is.
		/// </summary>
		public static string LocalizeMod(string key, int mod, params string[] parameters) {
			string text = Localize(key, parameters);
			if(1 == mod && null != text) {
				text = text.ToUpper(instance.CurrentCultureInfo);
			}
			return text;
		}

		private string GetText(string key) {
			if(null == currentLanguage) {
				// Nothing loaded yet: the language manager loads the saved or default language when it
				// starts.
				string language = LanguageManager.instance.CurrentLanguage;
			}
			string text;
			if(!texts.TryGetValue(key, out text)) {
				text = key;
			}
			return text;
		}

		private string GetLanguageCode() {
			string code;
			if(!texts.TryGetValue(KEY_LANGUAGE_CODE, out code)) {
				code = null;
			}
			return code;
		}

		private static CultureInfo MakeCulture(string language, string country) {
			if(string.IsNullOrEmpty(language)) {
				return CultureInfo.InvariantCulture;
			}
			string[] names = string.IsNullOrEmpty(country) ?
				new string[] { language } :
				new string[] { language + "-" + country.ToUpper(), language };
			foreach(string name in names) {
				try {
					return CultureInfo.GetCultureInfo(name);
				} catch(CultureNotFoundException) {
				}
			}
			return CultureInfo.InvariantCulture;
		}

		private static Dictionary<string, string> Parse(string text) {
			Dictionary<string, string> result = new Dictionary<string, string>();
			if(null == text) {
				return result;
			}
			foreach(string rawLine in text.Split('\n')) {
				string line = rawLine.TrimEnd('\r');
				if(0 == line.Trim().Length || line.TrimStart().StartsWith("#")) {
					continue;
				}
				int assign = line.IndexOf('=');
				if(assign <= 0) {
					continue;
				}
				string key = line.Substring(0, assign).Trim();
				string value = line.Substring(assign + 1).Trim().Replace("\\n", "\n");
				result[key] = value;
			}
			return result;
		}
	}
}
