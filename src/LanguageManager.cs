using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;

/// <summary>
/// The languages the game knows, the one in use, and the choice kept for the next start. The
/// languages shipped with the game are listed in the "Languages" text asset, one a line, the first
/// being the default; GameInfo adds those that its language bundles bring. A language's texts are
/// the text asset named after it.
/// </summary>
public class LanguageManager : MonoBehaviour {

	public const string RESOURCE_LANGUAGES = "Languages";
	public const string PREFS_KEY_LANGUAGE = "language";
	public const string GAMEOBJECT_CONTAINER = "LanguageManager";

	private static LanguageManager INSTANCE;
	public static LanguageManager instance {
		get {
			INSTANCE = SingletoneUnity.Instantiate(INSTANCE, GAMEOBJECT_CONTAINER);
			return INSTANCE;
		}
	}

	private List<string> languages;
	private string currentLanguage;

	public List<string> Languages {
		get {
			return languages;
		}
	}

	public string CurrentLanguage {
		get {
			return currentLanguage;
		}
	}

	void Awake() {
		if(null != INSTANCE && this != INSTANCE) {
			Destroy(this);
			return;
		}
		INSTANCE = this;
		if(null == transform.parent) {
			DontDestroyOnLoad(gameObject);
		}

		languages = new List<string>();
		TextAsset shipped = Resources.Load(RESOURCE_LANGUAGES) as TextAsset;
		if(null != shipped) {
			foreach(string line in shipped.text.Split('\n')) {
				if(0 < line.Trim().Length) {
					AddLanguage(line.Trim());
				}
			}
		}

		// The language saved by the last choice, else the default one.
		if(!Apply(PlayerPrefs.GetString(PREFS_KEY_LANGUAGE, string.Empty)) && 0 < languages.Count) {
			Apply(languages[0]);
		}
	}

	public void AddLanguage(string language) {
		if(!string.IsNullOrEmpty(language) && !languages.Contains(language)) {
			languages.Add(language);
		}
	}

	/// <summary>
	/// Loads the texts of language and saves the choice. A name with no texts is ignored.
	/// </summary>
	public void SetLanguage(string language) {
		if(language == currentLanguage) {
			return;
		}
		if(Apply(language)) {
			PlayerPrefs.SetString(PREFS_KEY_LANGUAGE, language);
			PlayerPrefs.Save();
		} else {
			Debug.LogWarning(string.Format("LanguageManager: no texts for language \"{0}\"", language));
		}
	}

	private bool Apply(string language) {
		if(string.IsNullOrEmpty(language)) {
			return false;
		}
		string texts = TextAssetBundle.Instance.GetCachedText(language);
		if(null == texts) {
			return false;
		}
		currentLanguage = language;
		Localization.instance.Load(language, texts);
		return true;
	}
}
