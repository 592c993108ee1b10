using System;
using UnityEngine;
using CyteTec;

/// <summary>
/// Singletone usage:
/// In Awake(): DontDestroyOnLoad((new GameObject()).AddComponent<TextAssetBundle>().gameObject);
/// In other classes: TextAssetBundle.Instance.
/// Only if called TextAssetBundle.Instance or added from the editor it will execute Awake().
/// </summary>
[ExecuteInEditMode]
public class TextAssetBundle : MonoBehaviour {
	
	public const int VERSION_DEFAULT = 0;
	
	public const string PREFS_KEY_VERSIONS = "TextAssetBundleVersions";
	public const string PREFS_KEY_TEXTS = "TextAssetBundleTexts";
	public const string GAMEOBJECT_CONTAINER = "_TextAssetBundle_";
	
	private static TextAssetBundle INSTANCE;
	public static TextAssetBundle Instance {
		get {
			INSTANCE = SingletoneUnity.Instantiate(INSTANCE, GAMEOBJECT_CONTAINER);
			return INSTANCE;
		}
	}
	
	private DictionaryPrefsString resourceToData;
	private DictionaryPrefsInt resourceToVersion;
	private bool awaken {
		get {
			return null != resourceToData;
		}
	}
	
	static System.Object lockAwake = new System.Object();
	void Awake() {
		lock(lockAwake) {
			TextAssetBundle existingInstance = SingletoneUnity.Instantiate(this);
			
			if(null == INSTANCE) {
				if(existingInstance == null || this == existingInstance) {
					INSTANCE = this;
					DontDestroyOnLoad (this.gameObject);
					
					resourceToVersion = new DictionaryPrefsInt(PREFS_KEY_VERSIONS);
					resourceToData = new DictionaryPrefsString(PREFS_KEY_TEXTS);
				} else {
					DestroyImmediate (this.gameObject);
				}
			} else {
				DestroyImmediate (this.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Texts are cached and recovered from it.
	/// </summary>
	public string GetCachedText(string resource) {
		string data = null;

		if(awaken) {
			data = resourceToData[resource];
			if(null == data) {
				int? version = resourceToVersion[resource];
				// Falls back to Resources when no version is recorded, the version is the default,
				// or no cached text exists for the resource.
				bool useResources =  null == version || TextAssetBundle.VERSION_DEFAULT == version || ! resourceToData.ContainsKey(resource);
				if(useResources) {
					TextAsset textAsset = Resources.Load(resource) as TextAsset;
					if(null != textAsset) {
						data = textAsset.text;
					}
				} else {
					data = resourceToData[resource];
				}
			}
		}
		
		return data;
	}
	
	/// <summary>
	/// If version is different from the cached, it downloads the resource and caches it. 
	/// If the resource is not cached, onDone is executed immediately.
	/// </summary>
	/// <param name="resource">Resource.</param>
	/// <param name="url">URL. Needed if version is not TextAssetBundle.VERSION_DEFAULT</param>
	/// <param name="version">Relevant version. 
	/// TextAssetBundle.VERSION_DEFAULT does not download any resource, it does not caches any resource, 
	/// and gets the texts directly from Assets/Resources or Imports directory.</param>
	/// <param name="onDone">On done.</param>
	public void UpdateCachedText(string resource, string url, int version, Action<bool,string> onDone = null) {
		if(VERSION_DEFAULT != version && string.IsNullOrEmpty(url)) {
			throw new ArgumentException(string.Format("version={0}, but url null or empty (url needed if version > 0)", version));
		}

		bool updatingNeeded = false;
		if(awaken) {
			int? cachedVersion = resourceToVersion[resource];
			bool versionChanged = null == cachedVersion || version != cachedVersion.Value;
			if(versionChanged) {
				// Recording the new version and clearing the text before the download makes
				// GetCachedText read from Resources until the download succeeds.
				resourceToVersion[resource] = version;
				resourceToData[resource] = null;
			}
			// Only positive versions download; a negative version is recorded but never fetched.
			updatingNeeded = 0 < version && versionChanged;
		}

		if(updatingNeeded) {
			// Caches the resource.
			StartCoroutine(new Web().YieldWWW(new WWW(url), (ok, www) => {
				// On a failed download nothing is cached and onDone gets (false, null), so later
				// calls do not retry the same version.
				string data = ok ? www.text : null;
				if(null != data) {
					resourceToData[resource] = data;
					resourceToVersion[resource] = version;
				}
				if(null != onDone) {
					onDone(ok, data);
				}
			}));
		} else if(null != onDone) {
			// No download is needed, so onDone runs at once with whatever GetCachedText yields; ok
			// is false when nothing is found.
			string data = this.GetCachedText(resource);
			onDone(null != data, data);
		}
	}
}
