using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one AssetBundleRef per prog id and loads bundles on demand; bundles are unloaded right
/// after each GetAsset.
/// </summary>
public class AssetBundleManager : MonoBehaviour {

	// Class to hold instance variables.
	private static AssetBundleManager instance;

	// Class to hold AssetBundleRef instances.
	private Dictionary<string, AssetBundleRef> dictAssetBundleRefs;

	public static AssetBundleManager Instance
	{
		get
		{
			if (instance == null)
			{
				// Reuses a scene instance first; otherwise creates a persistent holder whose Awake
				// builds the dictionary.
				instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager;
				if (instance == null)
				{
					GameObject container = new GameObject("AssetBundleManager");
					DontDestroyOnLoad(container);
					instance = container.AddComponent<AssetBundleManager>();
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
		}
		else
		{
			// A second manager destroys itself so only the first one's dictionary is used.
			Destroy(gameObject);
		}
	}
	
	// AddAssetBundle
	public void AddAssetBundle(string progId, string url, int version)
	{
		// Re-adding an id replaces its entry and drops the old state and bundle reference without
		// unloading it.
		AssetBundleRef assetBundleRef = new AssetBundleRef(progId, url, version);
		if (dictAssetBundleRefs.ContainsKey(progId))
		{
			dictAssetBundleRefs[progId] = assetBundleRef;
		}
		else
		{
			dictAssetBundleRefs.Add(progId, assetBundleRef);
		}
	}

    /// <summary>
    /// Gets an asset from an assetbundle.
    /// </summary>
    /// <returns>The asset.</returns>
    /// <param name="assetName">Name of asset to get from thr assetbundle - e.g Assets/MyPath/MyAsset.prefab.</param>
    /// <param name="bundleProgId">Prog identifier for asset bundle as specified when you added this with AddAssetBundle.</param>
    /// <param name="onFinish">Callback for asset retrieval - e.g: <example> GetAsset("res/char/health", "char-health", OnAsset); ... void OnAsset(Object obj) </example></param>
	public IEnumerator GetAsset(string assetName, string bundleProgId, System.Action<Object> onFinish) 
	{
		Object result = null;
		
		if (dictAssetBundleRefs.ContainsKey(bundleProgId))
		{
			AssetBundleRef abRef = dictAssetBundleRefs[bundleProgId];

			int version = abRef.Version;
			// Version 0 means the asset ships in Resources and no bundle is fetched.
			if (version == 0)
			{
				result = GetAssetFromResources(assetName);
			}else{

				AssetBundle bundleRef = GetAssetBundle(bundleProgId);
				if (bundleRef == null)
				{
					// After this, the bundle may still be null if the download failed; result
					// stays null then.
					yield return StartCoroutine(LoadFromCacheOrDownload(bundleProgId));
					bundleRef = GetAssetBundle (bundleProgId);
				}
				
				if (bundleRef != null)
				{
					result = bundleRef.Load(assetName);
				}
				
				// Unload asset bundle en memoria, para liberar los recursos del device
				Unload (bundleProgId);

			}

		}else{
			result = GetAssetFromResources(assetName);

		}
		
		// onFinish always runs, with null when nothing loaded.
		onFinish(result);
	}
	
    /// <summary>
    /// Gets an asset from Resources/
    /// </summary>
    /// <returns>The asset from resources.</returns>
    /// <param name="assetName">Asset name.</param>
	public Object GetAssetFromResources(string assetName)
	{
		Object result = null;
		
		result = Resources.Load(assetName);
		
		return result;
	}

    /// <summary>
    /// Gets the asset bundle, if its available (if its downloaded.)
    /// </summary>
    /// <returns>The asset bundle.</returns>
    /// <param name="bundleProgId">Bundle prog id.</param>
	public AssetBundle GetAssetBundle(string bundleProgId)
	{
		AssetBundle bundleRef = null;
        Debug.Log("GetAssetBundle");
		if (dictAssetBundleRefs.ContainsKey(bundleProgId) == true && dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADED)
		{
			bundleRef = dictAssetBundleRefs[bundleProgId].BundleRef;
		}
		
		return bundleRef;
	}

	// LoadFromCacheOrDownload
	private IEnumerator LoadFromCacheOrDownload(string bundleProgId) 
	{

        Debug.Log("LoadFromCacheOrDownload");

		if (dictAssetBundleRefs.ContainsKey(bundleProgId))
		{
			// A concurrent request waits for the first download instead of starting a second one;
			// if the first caller has unloaded the bundle meanwhile, it is loaded again.
			if (dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADING)
			{
				while (dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADING) 
				{
					yield return null;
				}
				if (dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.UNLOADED)
				{
					yield return StartCoroutine(LoadFromCacheOrDownload(bundleProgId));
				}
			}
			else
			{
				dictAssetBundleRefs[bundleProgId].State = 	AssetBundleRef.assetBundleState_t.LOADING;

                while(!Caching.ready)
                {
                    yield return null;
                }
                

				string strUrl = dictAssetBundleRefs[bundleProgId].Url;
				int version = dictAssetBundleRefs[bundleProgId].Version;
				// The version number is the cache key, so raising it forces a fresh download.
				using (WWW www = WWW.LoadFromCacheOrDownload(strUrl, version)) 
				{
					// Wait for download to complete
					yield return www;
					if (www.error == null) 
					{
						dictAssetBundleRefs[bundleProgId].BundleRef = www.assetBundle;
						dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.LOADED;
					}
					else
					{
						Logging.LogError("WWW download:" + www.error);
						dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.ERROR;
					}
				}
			}
		}
		else
		{
			yield return null;
		}
	}

	/// <summary>
	/// Unloads the asset bundle - removes it from memory with all its views.
	/// </summary>
	/// <param name="bundleProgId">Bundle prog id.</param>
    /// <param name="allObjects">If set to <c>true</c> unload all objects.</param>
	public void Unload(string bundleProgId, bool allObjects = false)
	{
		if (dictAssetBundleRefs.ContainsKey(bundleProgId))
		{
			// Unload the asset bundle from memory
			if (dictAssetBundleRefs[bundleProgId].BundleRef != null)
				dictAssetBundleRefs[bundleProgId].BundleRef.Unload(allObjects);

			// Release ownership and set the state
			dictAssetBundleRefs[bundleProgId].BundleRef = null;
			dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.UNLOADED;
		}
	}
}
