/*
 * Keeps one persistent catalogue of the game's objects and fills it from the backend or from
 * cached bundle text. RefreshGameRemote starts two backend calls, for local info and for game
 * objects, against a counter set to 2. Each callback takes one off the counter. When it reaches
 * zero, OnInprogressChange either reports the game as loaded or, if any call failed, starts the
 * whole refresh again. LoadObjects adds each object to GameObjects and also indexes the
 * avatar-complement objects into a per-gender body map and per-tab shop lists. Ids queued with
 * AddExpectedObjects are fetched in one GetObjectData request once the catalogue has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameInfo : MonoBehaviour
{
    /// <summary>
    /// LoadObjects calls Equals on this value for every object whose Type is set, so it must be
    /// non-null before such objects load.
    /// </summary>
    public string type_object_avatarcomplement;

    /// <summary>
    /// Sent as the game name to GetGameObjects when the catalogue is fetched from the backend.
    /// </summary>
    public string concrete_game_name;

    // Useful to store info that can be sent to the backend
    public Dictionary<string, object> localInfo { get; private set; }

    // Singleton unique instance
    private static GameInfo _instance;
    /// <summary>
    /// Holds the first instance that ran Awake, and stays null until then.
    /// </summary>
    public static GameInfo instance { get { return _instance; } }

    public System.EventHandler onRefreshedUserObjects;
    /// <summary>
    /// Raised at the end of every LoadObjects call, including one given a null or empty list.
    /// </summary>
    public event System.Action OnGameObjectsLoaded;

    // Info of the game: //////////////////
    //unique        
    private System.Collections.Generic.Dictionary<string, object> gameInfo;
    //list
    public List<System.Collections.Generic.Dictionary<string, object>> gameObjectsList { get; private set; }

    //variable of the game corresponding to Body avatar: info based on gender. Example: {masculino, "id img_url"}
    private System.Collections.Generic.Dictionary<string, List<string>> InfoBodyAvatar;       
    //using collections because typevalue can be a list (support for avatar clothes) Example: {"color", <"1">}
    //using collections because typekey is string or dictionary (optional information foreach item)
    private System.Collections.Generic.Dictionary<string, ICollection<int>> idsObjectsForShopAvatarTabs;


    //variable of the game corresponding to Body avatar
    private System.Collections.Generic.List<int> idsObjectsBodyAvatar;

    /// <summary>
    /// LoadObjects locks this while it adds entries.
    /// </summary>
    public BackendGameObjects GameObjects { get; private set; }

    /// <summary>
    /// Starts true and becomes false only after a backend game-objects response succeeds;
    /// AddExpectedObjects holds its ids back while this is true.
    /// </summary>
    public bool gameInfoDirty { get; private set; }

    /// <summary>
    /// Reading this locks expectedObjectIds, so it must not be read before Awake has created that
    /// set. Pending expected ids count as dirty.
    /// </summary>
    public bool userObjectsDirty { get { lock (expectedObjectIds) { return UserObjectsDirty || 0 < expectedObjectIds.Count; } } private set { UserObjectsDirty = value; } }
    bool UserObjectsDirty;

    /// <summary>
    /// RefreshGameRemote resets this to true, and each call ANDs in its own result; it decides at
    /// counter zero whether to finish or retry.
    /// </summary>
    bool okLoad;

    void Awake()
    {
        // A later copy destroys its whole GameObject, so the first instance survives scene loads
        // alone.
        if (_instance != null && _instance != this) GameObject.Destroy(this.gameObject);
        else
        {
            _instance = this;

            GameObjects = new BackendGameObjects();
            localInfo = new Dictionary<string, object>();
            gameInfo = new Dictionary<string, object>();
            idsObjectsForShopAvatarTabs = new Dictionary<string, ICollection<int>>();
            InfoBodyAvatar = new Dictionary<string, List<string>>();
            idsObjectsBodyAvatar = new List<int>();

            inProgressRefresh = new InPorgressObjects();
            // The subscription is what turns the counter reaching zero into completion or a retry.
            inProgressRefresh.onChange += OnInprogressChange;

            gameInfoDirty = true;
            userObjectsDirty = true;
            expectedObjectIds = new HashSet<int>();
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {

    }

    /// <summary>
    /// Add to the game info object the set of expected game objects.
    /// </summary>
    /// <param name="expectedIds">Ids of the objects</param>
    public void AddExpectedObjects(IEnumerable<int> expectedIds)
    {
        lock (expectedObjectIds)
        {
            var it = expectedIds.GetEnumerator();
            while (it.MoveNext()) expectedObjectIds.Add(it.Current);
        }

        // While gameInfoDirty is true the ids wait; the successful backend load in
        // RefreshGameRemote calls GetExpectedGameObjectsInfo and picks them up.
        if (!gameInfoDirty) GetExpectedGameObjectsInfo();
    }

    public void RefreshGameLocal(Action onFinish)
    {
        // Uses only the cached "GameObjects" text and never touches the refresh counter or okLoad.
        RefreshGameObjectsFromAssetBundle((objects) =>
        {
            LoadObjects(objects);
            onFinish();
        }
        );
    }

    public void RefreshGameRemote()
    {

        okLoad = true;
        //{in progress step} // {number of calls}
        //game_objects // 2
        inProgressRefresh.Reset();
        // One slot for local info and one for game objects; each callback removes one, and the
        // second removal brings the count to zero.
        inProgressRefresh.AddAnonymous(2);

        RefreshLocalInfo((bool okLocalInfo) =>
        {
            //Launch a completed operation: local info refreshed
            inProgressRefresh.RemoveAnonymous(1);
        }
        );
        RefreshGameObjectsFromBackend((objectsBackend) =>
        {
            // objectsBackend is null when the response failed. Nothing loads then, but the counter
            // is still decremented so the retry can trigger.
            if (objectsBackend != null)
            {
                LoadObjects(objectsBackend);

                // Runs after the load so that only expected ids still missing from the catalogue
                // are requested.
                GetExpectedGameObjectsInfo();
                StartCoroutine(UpdateTextAssetBundles());
            }

            //Launch a completed operation: game objects refreshed
            inProgressRefresh.RemoveAnonymous(1);
        }
        );
    }

    private System.Collections.IEnumerator UpdateTextAssetBundles()
    {
        // Waits one frame before walking the asset-bundle entries.
        yield return null;

        foreach (int id in GameObjects.GetIdsByType("assetbundle"))
        {
            var o = GameObjects[id];
            
            //Protections
            if (o == null) continue;
            
            string name = (string)o["name"];
            string url = (string)o["url"];
            // The version is stored as a string; a non-numeric one throws here and ends the
            // coroutine, so the later bundles are not processed.
            int version = int.Parse((string)o["version"]);

            // The cache update runs before the type check, so every assetbundle entry is refreshed
            // whatever its type.
            TextAssetBundle.Instance.UpdateCachedText(name, url, version, null);

            TextAssetBundleType assetBundleType;

            // An unparseable type skips only the language registration for this bundle.
            if(!SecureEnum.TryParse(o["type"] as string, out assetBundleType))
                continue;

            if(assetBundleType == TextAssetBundleType.language){
                LanguageManager.instance.AddLanguage(name);
            }
            
        }
    }

    private void RefreshLocalInfo(Action<bool> onFinish)
    {
        lock (localInfo)
        {
            // The map is emptied at once, and the callback fills it from the response whenever the
            // backend answers.
            localInfo.Clear();

            BackendMethods.GetLocalInfo(
                (bool ok, BackendResponse message) =>
                {
                    foreach (var el in message.Response)
                    {
                        localInfo[el.Key] = el.Value;
                    }

                    // A failed local-info call makes the whole refresh count as failed and retry.
                    okLoad = okLoad && ok;
                    onFinish(ok);
                });
        }
    }

    public object GetGameValue(string key, object defaultValue = null)
    {
        // Returns defaultValue only when the key is absent; a stored null comes back as null.
        return (gameInfo != null && gameInfo.ContainsKey(key)) ? gameInfo[key] : defaultValue;
    }

    public T GetGameValueAs<T>(string key, T defaultT = default(T))
    {
        var v = defaultT;

        if (gameInfo != null && gameInfo.ContainsKey(key))
        {
            try
            {
                // This is an unboxing cast, so the stored type must match exactly. For example, a
                // boxed long read as int throws, the warning is logged, and defaultT is returned.
                v = (T)gameInfo[key];
            }
            catch (InvalidCastException e)
            {
                Logging.LogWarning(e.Message, e);
            }

        }
        return v;
    }

    private void LoadObjects(System.Collections.IList objects)
    {
        // A null list is treated as empty, so OnGameObjectsLoaded still fires.
        if (objects == null) objects = new List<object>();

        lock (GameObjects)
        {
            foreach (var item in objects)
            {
                var entry = item as System.Collections.IDictionary;
                var info = new BackendGameObjectInfo(entry);

                GameObjects.AddGameObject(info);

                // Avatar pieces are indexed by "tab", falling back to "slot"; a piece with neither
                // is not indexed.
                if (info.Type!=null && type_object_avatarcomplement.Equals(info.Type))
                {
                    
                    int id = info.Id;
                    string str_tab = info["tab"] as string;
                    // An empty or missing "tab" falls back to "slot"; only a null result skips the
                    // object, so an empty slot string is indexed under "".
                    if (String.IsNullOrEmpty(str_tab))
                    {
                        str_tab = info["slot"] as string;
                    }
                    if (str_tab == null)
                    {
                        continue;
                    }
                    
                    // Body pieces are kept per gender as [id, url], and each one replaces the
                    // previous pair. With two "masculino" pieces, 5 then 9, the map holds ["9",
                    // url of 9], while idsObjectsBodyAvatar holds both 5 and 9.
                    if (str_tab.Equals("cuerpo"))
                    {
                        List<string> listinfo = (InfoBodyAvatar.ContainsKey((string)info["gender"])) ? InfoBodyAvatar[(string)info["gender"]] : null;
                        if (listinfo == null)
                        {
                            listinfo = new List<string>();
                            InfoBodyAvatar[(string)info["gender"]] = listinfo;
                        }
                        listinfo.Clear();
                        listinfo.Add(id.ToString());
                        listinfo.Add((string)info["url"]);
                        // There is no duplicate check here, so reloading the same object appends
                        // its id again; Contains is unaffected.
                        idsObjectsBodyAvatar.Add(id);
                    }
                    else
                    {
                        ICollection<int> idslist = (idsObjectsForShopAvatarTabs.ContainsKey(str_tab)) ? idsObjectsForShopAvatarTabs[str_tab] : null;
                        if (idslist == null)
                        {
                            idslist = new List<int>();
                            idsObjectsForShopAvatarTabs[str_tab] = idslist;
                        }
                        // Keeps each id at most once per tab list across repeated loads.
                        if (!idslist.Contains(id))
                        {
                            idslist.Add(id);
                        }
                    }
                }
            }
        }

        // Subscribers are notified outside the GameObjects lock.
        if (OnGameObjectsLoaded != null)
        {
            OnGameObjectsLoaded();
        }
    }

    private void RefreshGameObjectsFromBackend(Action<System.Collections.IList> onFinish)
    {
        if (onFinish == null) throw new ArgumentNullException("onFinish");
        // The "ForceGameObjects" config value is passed straight through as the force flag.
        bool force = ConfigAsset.Instance.GetValue<bool>("ForceGameObjects");
        BackendMethods3.GetGameObjects(concrete_game_name, force, true, "3.1",
            (bool ok, BackendResponse response, BackendGameObjects gameObjects) =>
            {
                System.Collections.IList objects = null;

                if (response.Result)
                {
                    objects = response.Response["objects"] as System.Collections.IList;

                    //truncate
                    var allIds = new HashSet<int>();
                    // "ids" lists every valid object id. Only boxed ints pass the as int? test, so
                    // an id delivered as a long or a string is left out, and its catalogue entry
                    // is removed below.
                    var ids = response.Response["ids"] as System.Collections.IEnumerable;
                    var idsEnumerator = ids.GetEnumerator();
                    while (idsEnumerator.MoveNext())
                    {
                        int? id = idsEnumerator.Current as int?;
                        if (id.HasValue)
                        {
                            allIds.Add(id.Value);
                        }
                    }
                    // Stale entries are removed before onFinish loads the new objects, so the
                    // catalogue ends up matching the id list.
                    GameObjects.RemoveNotIn(allIds);
                }

                okLoad = okLoad && response.Result;

                // Runs before gameInfoDirty changes, so an AddExpectedObjects call inside this
                // callback still holds its ids back.
                onFinish(objects);

                gameInfoDirty = !response.Result;
            }
        );
    }
    
    private void UpdateGameObject(string gameObjectsText, Action<System.Collections.IList> onFinish)
    {
        // Null text gives a null object list, which LoadObjects treats as empty.
        Dictionary<string, object> gameObjectsJSON = (gameObjectsText != null) ? MiniJSON.JsonDecode(gameObjectsText) as Dictionary<string, object> : null;
        var objects = SecureDictionaryAccesor.GetValue<System.Collections.IList>(gameObjectsJSON, "objects", null);
        onFinish(objects);
    }

    private void RefreshGameObjectsFromAssetBundle(Action<System.Collections.IList> onFinish)
    {
        if (onFinish == null) throw new ArgumentNullException("onFinish");

        string GameObjectsJSON = TextAssetBundle.Instance.GetCachedText("GameObjects");

        Dictionary<string, object> gameObjectsJSON = MiniJSON.JsonDecode(GameObjectsJSON) as Dictionary<string, object>;

        // A missing "objects" key yields null, which LoadObjects treats as an empty list.
        var objects = SecureDictionaryAccesor.GetValue<System.Collections.IList>(gameObjectsJSON, "objects", null);

        onFinish(objects);
    }

    //Called from shopItemsList(ShopAvatar)
    public bool isObjectBodyAvatar(int id)
    {
        return idsObjectsBodyAvatar.Contains(id);
    }

    //Called from by Controller ShowBodyAvatar
    public List<string> GetInfoBodyAvatarGender(string gender)
    {
        // Throws KeyNotFoundException for a gender with no body piece loaded.
        return InfoBodyAvatar[gender];
    }

    //Called from Controller ShopAvatarListItems
    public ICollection<int> GetIdsForShopAvatarTab(string tab)
    {
        // An unknown tab gets a fresh empty set, which is not stored, so adding to it changes
        // nothing here.
        return SecureDictionaryAccesor.Get<ICollection<int>>(idsObjectsForShopAvatarTabs, tab, new HashSet<int>());
    }

    public object GetObjectTypesProgIds(string key)
    {
        return null;
    }

    public object GetElement(string key)
    {
        return null;
    }

    public object GetValue(string progId, string key, object defaultValue = null)
    {
        // The progId is first resolved to a numeric id through GameObjects.GetId.
        return GetValue(GameObjects.GetId(progId), key, defaultValue);
    }

    public object GetValue(int id, string key, object defaultValue = null)
    {
        var bgo = GameObjects[id];

        object value = (bgo != null) ? bgo[key] : null;

        // A missing object, a missing key and a stored null all return defaultValue.
        return value != null ? value : defaultValue;
    }

    private InPorgressObjects inProgressRefresh; // When all operations finished, call it.

    /// <summary>
    /// Only this instance's counter reaching zero matters. After a failure RefreshGameRemote runs
    /// again and resets the counter, and this repeats until both calls succeed.
    /// </summary>
    private void OnInprogressChange(InPorgressObjects inProgress, int count)
    {
        //Detected when refreshGameLocal and refreshGameRemote are finish together
        if (inProgressRefresh == inProgress && count == 0)
        {
            if (okLoad)
            {
                PerpetuousObjectBehaviour.Instance.OnGameLoaded();
            }
            else
            {
                RefreshGameRemote();
            }
        }
    }

    private HashSet<int> expectedObjectIds;

    private void GetExpectedGameObjectsInfo()
    {
        lock (expectedObjectIds)
        {
            // The array is sized for all expected ids, and n counts only those not yet in the
            // catalogue. For example, with {3, 7, 8} and 7 already known, the join gives "3,8".
            int n = 0; string[] asString = new string[expectedObjectIds.Count];
            var it = expectedObjectIds.GetEnumerator();
            while (it.MoveNext())
            {
                if (!GameObjects.ContainsInfo(it.Current))
                {
                    asString[n++] = it.Current.ToString();
                }
            }

            if ( 0 < n )
            {
                string objectKeys = String.Join(",", asString, 0, n);
                Backend.instance.InvokeBackend(
                    new Dictionary<string, string>()
                    {
                {"action","GetObjectData"},
                {"objectKeys", objectKeys},
                {"version", "3.0"}
                    },
                    (BackendResponse response) =>
                    {
                        // On a failed response nothing loads, and the ids are not requeued because
                        // the set is cleared below.
                        if (response.Result)
                        {
                            var objects = response.Response["objects"] as System.Collections.IList;
                            LoadObjects(objects);
                        }
                    });
            }

            // The set is cleared whether or not a request was sent or succeeds.
            expectedObjectIds.Clear();
        }

    }

}
