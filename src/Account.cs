/*
 * Holds the signed-in player's state in one surviving instance: a profile dictionary keyed by
 * strings, a map from owned object ids to amounts, and a list of friend ids. Backend callbacks
 * refill these collections, and changes made through SetUserValueObject and SetUserObjectAmount
 * are written back as JSON to PlayerPrefs, so LoadFromLocal2 can rebuild them without a
 * connection. Per-key listener sets hear about amount and profile value changes. Credit changes
 * are applied locally first, then sent to the backend while a "userId_amount" entry sits in an
 * in-progress PlayerPrefs list. Entries for calls that time out or fail, or that are still in
 * progress at startup or on a user change, move to a failed list that RetryCredits replays. Awake
 * creates the collections, so it must run before any other member is used.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using calravan.Localization;
using System.Linq;

/// <summary>
/// Only the first instance is kept: Awake registers it as the shared instance and destroys the
/// GameObject of any later copy.
/// </summary>
public class Account : MonoBehaviour, IRegistar
{
    public static event OnShowWaitingPopup onShowWaitingPopup;
    public static event OnShowProgressHuD onShowProgressHuD;
    public static event OnMenuControllerEvent onMenuControllerEvent;

    /// <summary>
    /// Set while RefreshUserprofile waits for its backend reply and cleared in that reply's
    /// callback; StateAccount and isLoadingUserInfo read it.
    /// </summary>
    public bool userInfoDirty {get; private set; }// Backend
    /// <summary>
    /// Set to true at the start of LoadStatsUserInfo and back to false when that method returns.
    /// </summary>
    public bool userStatsDirty {get; private set; } //Backend

    /// <summary>
    /// Returned by useridInt when PlayerPrefs holds no user id; userid turns it into null.
    /// </summary>
    public const int USERID_NOLOGID = -1;

    #region PROGIDS
    /// <summary>
    /// Prog ids are assigned from outside and read only inside this class; most are turned into
    /// numeric object ids through GameInfo before use.
    /// </summary>
    public string progId_points { private get; set; }
    public string progId_credits { private get; set; }
    public string progId_Special_Skin { private get; set; }
    public string progIdLast_level { private get; set; }
    public string progId_Achievement_Mayor { private get; set; }
    public string progId_VIP { private get; set; }
    public string progId_friends { private get; set; }

    /// <summary>
    /// Key under which level listeners are stored in objectListeners; the Points setter calls them
    /// once for each level gained.
    /// </summary>
    public string key_listener_level { private get; set; }

    public string type_avatar_complement { private get; set; }
    public string community { private get; set; }
    // used for ranking
    public string concrete_game_name { private get; set; }

    #endregion

    /// <summary>
    /// Serialises the read-modify-write of the two PlayerPrefs credit lists, which are decoded,
    /// changed and re-encoded as a whole.
    /// </summary>
    private System.Object lockChangeCreditsRegister = new System.Object();
    private const string PREFSKEY_USERID = "userId";
    private const string PREFSKEY_USERPROFILE = "userInfo";
    private const string PREFSKEY_USEROBJECTS = "userObjects";
    /// <summary>
    /// PlayerPrefs key for a JSON array of "userId_amount" strings whose backend call timed out or
    /// failed; RetryCredits replays them.
    /// </summary>
    private const string PREFSKEY_CREDITSFAILS = "creditsFails";
    /// <summary>
    /// PlayerPrefs key for a JSON array of "userId_amount" strings whose backend call has not
    /// answered yet.
    /// </summary>
    private const string PREFSKEY_CREDITSINPROGRESS = "creditsInProgress";

    /// <summary>
    /// Listeners keyed by profile key, called by SetUserValueObject with the old and new value.
    /// </summary>
    private Dictionary<string, HashSet<OnUserObjectValueChanged>> objectListenersValue;
    /// <summary>
    /// Listeners keyed by prog id; SetUserObjectAmount looks them up with the ProgId carried by the
    /// BackendEntityObject.
    /// </summary>
    private Dictionary<string, HashSet<OnUserObjectAmountChanged>> objectListeners;
    private Session session;
    private List<int> friends;
    private Dictionary<string, object> userProfile;
    /// <summary>
    /// Owned object id to amount; an id is absent when the object was never loaded or the server no
    /// longer lists it.
    /// </summary>
    public Dictionary<int, int> userObjects;
    private InPorgressObjects inProgressObject;
    public event EventHandler onLoggedOut;
    public event EventHandler onCreditsUpdated;
    public event EventHandler onUserProfileUpdated;
    public event EventHandler onXPUpdated;
    public event EventHandler onAvatarURLUpdated;
    public static event EventHandler onLoggedIn;

    private static Account _instance;

    public int ranking_unranked { private get; set; }

    public static Account instance { get { return _instance; } }

    private const string DEFAULT_COUNTRY = "XX";
    private const string DEFAULT_FLAG = "http://www.flags.example/assets/upload/XX_109x77.png";
    private string genderSelected;
    /// <summary>
    /// UserLoadingCompleted writes this field directly, so it can hold -1 even though the property
    /// setter clamps to zero.
    /// </summary>
    private int numberTransactionsPayGatewayTrial;

    public string GenderSelected
    {
        get
        {
            // An unset or empty gender reads as "m".
            return string.IsNullOrEmpty(genderSelected) ? "m" : genderSelected;
        }
        set
        {
            genderSelected = value;
        }
    }

    public int NumberTransactionsPayGatewayTrial {
        get {
            return numberTransactionsPayGatewayTrial;
        }
        set {
            // Negative values are stored as 0.
            numberTransactionsPayGatewayTrial = (value > 0) ? value : 0;
        }
    }

    /// <summary>
    /// VIP status is an owned object whose amount is above zero.
    /// </summary>
    public bool IsVIP { get { return HasObject(progId_VIP); } }

    /// <summary>
    /// The set ignores a second registration of the same delegate.
    /// </summary>
    public void AddObjecValuetListener (string progId, OnUserObjectValueChanged listener) 
    {
        HashSet<OnUserObjectValueChanged> list = GetValueListeners(progId);
        list.Add(listener);
    }

    /// <summary>
    /// Returns false when the listener was not registered; an empty set is created for an unknown
    /// key as a side effect.
    /// </summary>
    public bool RemoveObjectValueListener(string progId, OnUserObjectValueChanged listener) 
    {
        HashSet<OnUserObjectValueChanged> list = GetValueListeners(progId);
        return list.Remove(listener);
    }

    /// <summary>
    /// Creates the set on first use, so add and remove calls never see a null set for a key.
    /// </summary>
    private HashSet<OnUserObjectValueChanged> GetValueListeners(string progId) 
    {
        HashSet<OnUserObjectValueChanged> listeners = objectListenersValue.Get(progId);
        if (listeners == null) 
        {
            listeners = new HashSet<OnUserObjectValueChanged>();
            objectListenersValue [progId] = listeners;
        }
        return listeners;
    }

    /// <summary>
    /// Amount listeners run from SetUserObjectAmount, and the level listeners also run from the
    /// Points setter.
    /// </summary>
    public void AddObjectListener(string progId, OnUserObjectAmountChanged listener) 
    {
        HashSet<OnUserObjectAmountChanged> list = GetListeners(progId);
        list.Add(listener);
    }
    public bool RemoveObjectListener(string progId, OnUserObjectAmountChanged listener) {
        HashSet<OnUserObjectAmountChanged> list = GetListeners(progId);
        return list.Remove(listener);
    }
    private HashSet<OnUserObjectAmountChanged> GetListeners(string progId) {
        HashSet<OnUserObjectAmountChanged> listeners = objectListeners.Get(progId);
        if (listeners == null) {
            listeners = new HashSet<OnUserObjectAmountChanged>();
            objectListeners[progId] = listeners;
        }
        return listeners;
    }

    /// <summary>
    /// The credit recovery runs before any new request can start. An in-progress entry left from an
    /// earlier run never got its reply recorded, so it goes to the failed list for RetryCredits.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            lock (lockChangeCreditsRegister)
            {
                List<int[]> creditsInProgressList = ChangeCreditsRegisterList(PREFSKEY_CREDITSINPROGRESS);
                for (int i = 0, n = creditsInProgressList.Count; i < n; i++)
                {
                    ChangeCreditsRegisterAdd(creditsInProgressList[i][0], creditsInProgressList[i][1], PREFSKEY_CREDITSFAILS);
                }
                PlayerPrefs.DeleteKey(PREFSKEY_CREDITSINPROGRESS);
                PlayerPrefs.Save();
            }
            userProfile = new Dictionary<string, object>();
            userObjects = new Dictionary<int, int>();
            friends = new List<int>();
            inProgressObject = new InPorgressObjects();
            
            session = new Session(PREFSKEY_USERID,
                                  PREFSKEY_USERPROFILE,
                                  PREFSKEY_USEROBJECTS);
            // Every profile update therefore also reapplies the language and culture.
            onUserProfileUpdated += OnUserProfileUpdated;

            objectListenersValue = new Dictionary<string, HashSet<OnUserObjectValueChanged>>();
            objectListeners = new Dictionary<string, HashSet<OnUserObjectAmountChanged>>();
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Filters the catalog ids of the given type down to those the player holds a positive amount
    /// of.
    /// </summary>
    public List<int> GetUserObjectsByType(string type) 
    {
        List<int> result = new List<int>();
        foreach (int id in GameInfo.instance.GameObjects.GetIdsByType(type)) 
        {
            if (HasObject(id)) 
            {
                result.Add(id);
            }
        }

        return result;
    }

    public bool HasObject(string progId) 
    {
        return HasObject(GameInfo.instance.GameObjects.GetId(progId));
    }

    public bool HasObject(int id) {
        // A missing id reads as -1 and a zero amount also counts as not owned.
        return GetUserObjectAmount(id) > 0;
    }

    public int GetUserObjectAmount(string progId, int defaultAmount = -1) {
        return GetUserObjectAmount(GameInfo.instance.GameObjects.GetId(progId), defaultAmount);
    }

    public int GetUserObjectAmount(int id, int defaultAmount = -1) {

        return userObjects.GetValue(id, defaultAmount);
    }

    public void SetUserObjectAmount(string progId, int amount) {
        int id = GameInfo.instance.GameObjects.GetId(progId);
        // A prog id that GetId reports as int.MinValue leaves the map unchanged.
        if (id == int.MinValue) {
            return;
        }
        SetUserObjectAmount(new BackendEntityObject(id, amount, progId));
    }

    public void SetUserObjectAmount(int id, int amount) 
    {
        SetUserObjectAmount(new BackendEntityObject(id, amount));
    }

    public void SetUserObjectAmount(BackendEntityObject entityObject)
    {
        // Entries with id -1 are dropped without touching the map.
        if (entityObject.Id == -1)
        {
            return;
        }
        int before = GetUserObjectAmount(entityObject.Id);
        // When the amount is unchanged there is no write, no listener call and no save; for
        // example, setting 3 when 3 is held does nothing.
        if (entityObject.Amount != before)
        {
            int amount = entityObject.Amount;
            userObjects [entityObject.Id] = amount;

            HashSet<OnUserObjectAmountChanged> userListeners = objectListeners.Get(entityObject.ProgId);
            if (userListeners != null) 
            {
                // Listeners are called over a copy because a HashSet enumerator throws if a
                // callback adds or removes a listener during the loop.
                OnUserObjectAmountChanged[] array = new OnUserObjectAmountChanged[userListeners.Count];
                userListeners.CopyTo(array);
                foreach (OnUserObjectAmountChanged userListener in array) {
                    userListener(entityObject.ProgId, before, amount);
                }
            }
            // Writes the whole object map to PlayerPrefs after each real change.
            OnUserObjectsUpdated();
        }
    }

    public void AddUserObjectAmount(string progId, int amount) {
        AddUserObjectAmount(GameInfo.instance.GameObjects.GetId(progId), amount);
    }
    public void AddUserObjectAmount(int id, int amount) {
        // Reads a missing object as 0, so adding 5 to an object not held stores 5.
        SetUserObjectAmount(id, GetUserObjectAmount(id, 0) + amount);
    }
    public void SubUserObjectAmount(int id, int amount) {
        SetUserObjectAmount(id, GetUserObjectAmount(id) - amount);
    }

    public T GetUserValueObject<T>(string key, T defaultValue = default(T)) {
        return userProfile.GetValue(key, defaultValue);
    }

    /// <summary>
    /// Returns defaultValue when the profile is null, the key is missing or the stored value is
    /// null; any other value is returned through ToString.
    /// </summary>
    public string GetUserValue(string key, string defaultValue = "") {
        string result = defaultValue;
        if (userProfile != null && userProfile.ContainsKey(key)) {
            var value = userProfile[key];
            if (value != null) {
                result = value.ToString();
            }
        }
        return result;
    }

    /// <summary>
    /// Steps run in this order: store the value, raise onUserProfileUpdated (which also runs the
    /// language update), call the key's value listeners with the previous value, then save the
    /// whole profile. Each call saves once, so a bulk load saves once per key. The listener set is
    /// enumerated directly, so a listener must not add or remove listeners for the same key while
    /// it runs.
    /// </summary>
    public void SetUserValueObject(string key, object value) 
    {
        if (userProfile == null)
        {
            return;
        }
        object before = userProfile.GetRaw(key);
        userProfile[key] = value;
        if (onUserProfileUpdated != null) 
        {
            onUserProfileUpdated(this, EventArgs.Empty);
        }

        if (objectListenersValue.ContainsKey (key)) 
        {
            foreach (var item in objectListenersValue[key]) 
            {
                item (key, before, value);
            }
        }
        OnUserprofileUpdated();
    }

    public void SetUserValue(string key, string value) 
    {
        SetUserValueObject(key, value);
    }

    /// <summary>
    /// The id lives in PlayerPrefs rather than in a field, so it survives restarts; the setter
    /// skips the write when the value is unchanged.
    /// </summary>
    public int useridInt
    {
        get
        {
            return PlayerPrefs.GetInt(PREFSKEY_USERID, USERID_NOLOGID);
        }
        private set
        {
            if (value != useridInt)
            {
                PlayerPrefs.SetInt(PREFSKEY_USERID, value);
                PlayerPrefs.Save();
            }
        }
    }

    public string userid
    {
        get
        {
            int userid = useridInt;
            return userid != USERID_NOLOGID ? userid.ToString() : null;
        }
        set
        {
            // A value that does not convert falls back to USERID_NOLOGID through
            // SecurestringConverter.toInt.
            useridInt = SecurestringConverter.toInt(value, USERID_NOLOGID);
        }
    }

    /// <summary>
    /// Empties the cached list before the request, so onDone gets the same list instance, filled
    /// from the response's "friends" array on success and left empty on failure.
    /// </summary>
    public void GetFriends(Action<List<int>, bool> onDone)
    {
        friends.Clear();
        BackendMethods3.GetUserInfo(instance.useridInt, GameInfo.instance.GameObjects.GetId (progId_friends).ToString (), string.Empty,  concrete_game_name,  EldeZo.instance.AppId, (bool result, BackendResponse datos) => 
        { 
            if (result) 
            {
                var response = datos.Response;
                foreach (int friendId in (IList)response["friends"]) 
                {
                    friends.Add(friendId);
                }
            }

            onDone(friends, result);
        });
    }

    public IEnumerable<int> GetFriends() 
    {
        // Returns the live list, which later friend changes or refreshes modify in place.
        return friends;
    }

    public bool IsFriend(int idFriend) {
        return friends.Contains(idFriend);
    }

    public int FriendsCountActually {
        get { return friends.Count; }
    }

    /// <summary>
    /// Changes the local list only and does not notify the backend.
    /// </summary>
    public void AddFriend(int idFriend) {
        if (!IsFriend(idFriend)) 
        {
            friends.Add(idFriend);
        }
    }

    /// <summary>
    /// Adds the friend locally, then reports the new friend count to the backend; onDone is not
    /// called at all when the id is already a friend.
    /// </summary>
    public void AddFriend2(int idFriend, Action <bool, int> onDone)
    {
        if (!IsFriend(idFriend))
        {
            friends.Add(idFriend);
            instance.SendNotifyAddFriend(FriendsCountActually, (bool result, int amountFriendsAfter) =>
            {
                onDone(result, amountFriendsAfter);
            });
        }
    }

    public void RemoveFriend(int idFriend) {
        if (IsFriend(idFriend)) 
        {
            friends.Remove(idFriend);
        }
    }

    public string AvatarURL
    {
        get { return GetUserValue("avatar"); }
        // The new URL is stored first; onAvatarURLUpdated is raised only when the texture download
        // calls back.
        set 
        {
            SetUserValue("avatar", value);

            Texture2DCached.NewInstance(null, true).SetUrl(value, (Texture texture) => 
            {
                if (onAvatarURLUpdated != null) 
                {
                    onAvatarURLUpdated (this, EventArgs.Empty);
                }
            });
        }
    }

    /// <summary>
    /// The country is upper-cased to form a prog id such as "flagES" for "es". An unknown country
    /// falls back to the DEFAULT_COUNTRY flag object, and an empty "url" field falls back to
    /// DEFAULT_FLAG. A null or empty country uses DEFAULT_COUNTRY straight away.
    /// </summary>
    public static string GetFlagUrl (string country) {
        string result = string.Empty;
        string countryAux = !string.IsNullOrEmpty(country) ? country.ToUpper() : DEFAULT_COUNTRY;

        var flagGameObject = GameInfo.instance.GameObjects[GetFlagProgId (countryAux)];
        if (flagGameObject == null) {
            flagGameObject = GameInfo.instance.GameObjects[GetFlagProgId (DEFAULT_COUNTRY)];
        }

        var flagSecureString = flagGameObject["url"] as string;
        result = string.IsNullOrEmpty(flagSecureString) ? DEFAULT_FLAG : flagSecureString;

        return result;
    }

    public static string GetFlagProgId (string country) {
        return string.Format("flag{0}", country.ToUpper());
    }

    public string FlagURL
    {
        get
        {
            // Reads "country" from the profile, or null when there is no profile or no such entry.
            string country= userProfile != null && userProfile.ContainsKey("country")
                ? (string)userProfile["country"]
                : null;

            return GetFlagUrl(country);
        }
    }

    /// <summary>
    /// Writes straight into the profile, so no listeners, events or PlayerPrefs save follow; a null
    /// country is ignored.
    /// </summary>
    public void setFlag(string newCountry)
    {
        if (newCountry != null)
        {
            if (userProfile.ContainsKey("country"))
                userProfile.Remove("country");
            userProfile["country"] = newCountry;
        }
    }
    public string AvatarConfig
    {
        get { return userProfile.GetValue("avatarConfig", string.Empty); }
        set { SetUserValue("avatarConfig", value); }
    }

    public string UserName
    {
        get
        {
            // Prefers "userName" and falls back to "username"; the setter writes "userName"
            // directly, with no event and no save.
            return userProfile != null && userProfile.ContainsKey("userName")
                                                ? (string)userProfile["userName"]
                                                : userProfile != null && userProfile.ContainsKey("username") 
                                                         ? (string)userProfile["username"] 
                                                         : string.Empty;
        }
        set
        {
            if (userProfile == null)
            {
                userProfile = new Dictionary<string, object>();
            }
            userProfile["userName"] = value;
        }
    }
    /// <summary>
    /// Credits are kept in the profile under "credits". The setter saves and notifies through
    /// SetUserValueObject, then raises onCreditsUpdated.
    /// </summary>
    public int Credits {
        get { 
            return userProfile.GetValue<int>("credits"); 
        }
        set {
            SetUserValueObject("credits", value);
            if (onCreditsUpdated != null) { onCreditsUpdated(this, EventArgs.Empty); }
        }
    }

    /// <summary>
    /// The local balance changes before the backend answers and is not rolled back on failure;
    /// whenDone receives the local Credits value.
    /// </summary>
    public void AddCredits(int amount, Action<bool, int> whenDone) {

        Credits += amount;
        ChangeCredits(amount, useridInt, whenDone);
    }
    public void SubCredits(int amount, Action<bool, int> whenDone = null) {
        AddCredits(-amount, whenDone);
    }

    /// <summary>
    /// For a non-zero amount, "userId_amount" is first recorded as in progress. The sign then
    /// selects the backend call: -30 becomes SubCredits(30) and +30 becomes AddCredits(30). On
    /// reply one matching entry is removed. A TransactionTimeout or TransactionFailed error
    /// re-records it in the failed list, while other errors drop it. An amount of 0 sends nothing
    /// and never calls whenDone.
    /// </summary>
    public void ChangeCredits(int amount, int userId, Action<bool, int> whenDone = null)
    {
        if (amount != 0)
        {
            lock (lockChangeCreditsRegister)
            {
                ChangeCreditsRegisterAdd(userId, amount, PREFSKEY_CREDITSINPROGRESS);
            }
            Action<int, Action<bool, BackendResponse>> methodChange = null;
            if (amount < 0)
            {
                methodChange = (amountLambda, whenDoneLambda) =>
                {
                    BackendMethods.SubCredits(-amountLambda, userId.ToString(), whenDoneLambda);
                };
            }
            else
            {
                methodChange = (amountLambda, whenDoneLambda) =>
                {
                    BackendMethods.AddCredits(amountLambda, userId.ToString(), whenDoneLambda);
                };
            }

            methodChange(amount, (bool ok, BackendResponse response) =>
            {
                lock (lockChangeCreditsRegister)
                {
                    ChangeCreditsRegisterRemove(userId, amount, PREFSKEY_CREDITSINPROGRESS);
                    if (!ok)
                    {
                        if (response.Error.code == (int)EErrorAPI.TransactionTimeout || response.Error.code == (int)EErrorAPI.TransactionFailed)
                        {
                            ChangeCreditsRegisterAdd(userId, amount, PREFSKEY_CREDITSFAILS);
                        }
                    }
                }
                if (whenDone != null)
                {
                     whenDone(ok, Credits);
                }
            });
        }
    }

    /// <summary>
    /// Each entry such as "12_-30" becomes {12, -30}. An entry that fails to parse ends the loop
    /// and is logged, and the pairs parsed before it are still returned.
    /// </summary>
    private List<int[]> ChangeCreditsRegisterList(string register)
    {
        var result = new List<int[]>();
        var resulList = MiniJSON.JsonDecode(PlayerPrefs.GetString(register)) as IList;
        if (resulList != null)
        {
            try
            {
                foreach (var resultObjet in resulList)
                {
                    string resultString = resultObjet as string;
                    string[] value = resultString.Split("_".ToCharArray());
                    int userId = int.Parse(value[0]);
                    int amountcredit = int.Parse(value[1]);
                    result.Add(new []{userId, amountcredit});
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.ToString(), ex);
            }
        }

        return result;
    }

    private string UserIdAmount(int userId, int amount)
    {
        // (12, -30) becomes "12_-30"; the minus sign stays with the amount, so splitting on '_'
        // gives back both numbers.
        return string.Join("_", new []{userId.ToString(), amount.ToString()});          
    }

    /// <summary>
    /// Duplicates are kept on purpose as separate entries: two identical requests add two entries,
    /// and each reply removes one.
    /// </summary>
    private void ChangeCreditsRegisterAdd(int userId, int amount, string register)
    {
        var result = MiniJSON.JsonDecode(PlayerPrefs.GetString(register)) as IList;
        if (result == null)
        {
            result = new List<object>();
        }
        result.Add(UserIdAmount(userId, amount));
        PlayerPrefs.SetString(register, MiniJSON.JsonEncode(result));
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Removes only the first entry equal to "userId_amount" and saves only when something was
    /// removed.
    /// </summary>
    private void ChangeCreditsRegisterRemove(int userId, int amount, string register)
    {
        string userIdAmount = UserIdAmount(userId, amount);
        var result = MiniJSON.JsonDecode(PlayerPrefs.GetString(register)) as IList;
        if (result != null)
        {
            try
            {
                bool changed = false;
                for (int i = 0, n = result.Count; i < n; i++)
                {
                    string userInHistory = result[i] as string;
                    if (userIdAmount.Equals(userInHistory))
                    {
                        result.RemoveAt(i);
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    PlayerPrefs.SetString(register, MiniJSON.JsonEncode(result));
                    PlayerPrefs.Save();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.ToString(), ex);
            }

        }
    }

    public void ChangeCredits(int amount, Action<bool, int> whenDone = null)
    {
        // Uses the current user's id.
        ChangeCredits(amount, useridInt, whenDone);
    }

    /// <summary>
    /// Points are the amount of the points object, and 0 when it is not held.
    /// </summary>
    public int Points {
        get { 
            return GetUserObjectAmount(progId_points, 0); 
        }
        private set {
            SetUserObjectAmount(progId_points, value);

            // The level is tracked only while level listeners exist. With the stored level at 2
            // and the new points giving level 5, listeners are called with (2,3), (3,4) and (4,5).
            HashSet<OnUserObjectAmountChanged> levelListeners = objectListeners.Get(key_listener_level);
            if (levelListeners != null) 
            {
                int levelBefore = GetUserObjectAmount(progIdLast_level, 0);
                int levelAfter = GetLevelInt(value);
                SetUserObjectAmount(progIdLast_level, levelAfter);
                if (levelBefore < levelAfter) 
                {
                    for (int b = levelBefore; b < levelAfter; b++) 
                    {
                        foreach (OnUserObjectAmountChanged levelUserListener in levelListeners) 
                        {
                            levelUserListener(key_listener_level, b, b + 1);
                        }
                    }
                }
            }

            if (onXPUpdated != null) 
            {
                onXPUpdated(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Raises onLoggedIn before onUserProfileUpdated, so login handlers run before the language
    /// refresh triggered by the profile event.
    /// </summary>
    public void UserLoadingCompleted() 
    {
		numberTransactionsPayGatewayTrial = GetUserObjectAmount("unfinished_gw_transactions", -1);

        if (onLoggedIn != null) 
        {
            onLoggedIn (this, new EventArgs ());
        }

        if (onUserProfileUpdated != null) 
        {
            onUserProfileUpdated (this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shared by the two callbacks of RefreshUserInfo, so it becomes false when either request
    /// fails.
    /// </summary>
    private bool okLoad;
    /// <summary>
    /// Both requests run at the same time and onLoad is called twice, once as each finishes. The
    /// second call carries the combined result. The objects callback passes the expected avatar ids
    /// and the profile callback passes null, so callers must handle both calls.
    /// </summary>
    public void RefreshUserInfo(Action<bool, List<int>> onLoad)
    {
        okLoad = true;
        inProgressObject.Reset();
        inProgressObject.AddAnonymous(2);

        RefreshUserObjects((bool okUserObjects, List<int> expectedObjects) => 
        {
            inProgressObject.RemoveAnonymous(1);
            okLoad = okLoad && okUserObjects;

            onLoad(okLoad, expectedObjects);
        });

        RefreshUserprofile ((bool okUserProfile) => 
        {
            inProgressObject.RemoveAnonymous(1);
            okLoad = okLoad && okUserProfile;

            onLoad (okLoad, null);
        });
    }

    /// <summary>
    /// Sign-in rewards are requested only when result and firstTimeInGame are both true; those
    /// rewards are applied through DealWithRewards, which may show the special skin popup. Every
    /// branch calls onLoadInfo once, and the first-time branch passes the rewards request result.
    /// </summary>
    public void LoadStatsUserInfo(bool result, bool firstTimeInGame, bool firstTimeAlberix, string backend_engine, Action<bool> onLoadInfo, Action showPopupSpecial_Skin)
    {
        userStatsDirty = true;
        if (result)
        {
            if (firstTimeInGame)
            {
                Dictionary<string, string> extra = new Dictionary<string, string>() { { "gender", this.GetUserValue("gender", "m") }, { "new", firstTimeAlberix.ToString() } };
                BackendMethods3.GetRewards(concrete_game_name, RewardSituation.singedin, instance.useridInt, ConsecutionMotiveV3.gift_receive, backend_engine, community, community, extra, (bool ok, BackendResponse messageRewards) =>
                    {
                        if (ok)
                        {
                            List<object> rewardsObject = (List<object>)messageRewards.Response["rewards"];
                            List<RewardDealed> rewards = instance.DealWithRewards(rewardsObject, () =>
                                {
                                    if (showPopupSpecial_Skin != null)
                                        showPopupSpecial_Skin();
                                });
                        }
                        onLoadInfo(ok);
                    });
            }
            else
            {
                onLoadInfo(result);
            }
        }
        else
        {
            onLoadInfo(result);
        }
        userStatsDirty = false;
    }

    public bool IsLogId
    {
        get { return useridInt != USERID_NOLOGID; }
    }

    public bool isNewLogin {
        get {
            // A profile with at most 3 entries counts as a new login.
            return userProfile.Count <= 3;
        }
    }

    /// <summary>
    /// Does nothing unless Backend reports CONNECTED. Each failed entry is removed and resent
    /// through ChangeCredits, which records it as in progress again and moves it back to failed on
    /// another timeout or failure. The lock is re-entrant on the same thread, so the nested lock
    /// inside ChangeCredits does not block.
    /// </summary>
    public void RetryCredits(bool isBackendConnected) {
        if (Backend.instance.State == Backend.BackendState.CONNECTED) 
        {
            lock (lockChangeCreditsRegister)
            {
                List<int[]> creditsFails = ChangeCreditsRegisterList(PREFSKEY_CREDITSFAILS);
                for (int i = 0, n = creditsFails.Count; i < n; i++)
                {
                    int userId = creditsFails[i][0];
                    int amount = creditsFails[i][1];
                    ChangeCreditsRegisterRemove(userId, amount, PREFSKEY_CREDITSFAILS);
                    ChangeCredits(amount, userId);
                }
            }
        }
    }

    public bool StateAccount()
    {
        return userInfoDirty || userStatsDirty;
    }

    /// <summary>
    /// Moves unanswered credit changes to the failed list as Awake does, then replaces every
    /// collection and the session. Registered listeners and events are kept.
    /// </summary>
    public void ChangeLoggedUser()
    {
        lock (lockChangeCreditsRegister)
        {
            List<int[]> creditsInProgressList = ChangeCreditsRegisterList(PREFSKEY_CREDITSINPROGRESS);
            for (int i = 0, n = creditsInProgressList.Count; i < n; i++)
            {
                ChangeCreditsRegisterAdd(creditsInProgressList[i][0], creditsInProgressList[i][1], PREFSKEY_CREDITSFAILS);
            }
            PlayerPrefs.DeleteKey(PREFSKEY_CREDITSINPROGRESS);
            PlayerPrefs.Save();
        }
        userProfile = new Dictionary<string, object>();
        userObjects = new Dictionary<int, int>();
        friends = new List<int>();
        inProgressObject = new InPorgressObjects();
        
        session = new Session(PREFSKEY_USERID,
                              PREFSKEY_USERPROFILE,
                              PREFSKEY_USEROBJECTS);
    }

    public bool isLoadingUserInfo(bool userObjectsDirty)
    {
        // Reports loading only for a logged-in user while any of the three dirty flags is set.
        if ((userid != null) && (userObjectsDirty || userInfoDirty || userStatsDirty))
            return true;
        
        return false;
    }

    // loads user session from PlayerPrefs    
    public void LoadFromLocal2() {
        lock (userProfile) {
            userProfile.Clear();

            string contents = PlayerPrefs.GetString(PREFSKEY_USERPROFILE,null);
            var userInfoDictionary = MiniJSON.JsonDecode(contents) as Dictionary<string,object>;
            if (userInfoDictionary != null) {
                foreach (var pair in userInfoDictionary) {
					if (pair.Key != "warnings") {
                        SetUserValueObject(pair.Key, pair.Value);
					}
                }
                userProfile["id"] = userid;
                int gameObjectPointsId = GameInfo.instance.GameObjects.GetId(progId_points);
                string progKeyPoints = gameObjectPointsId.ToString();
                if (userProfile.ContainsKey(progKeyPoints))
                {             
                     // The points object id key holds nested data; for example "17" with
                     // {"global":{"amount":250}} becomes "points" = 250, and the "17" key is
                     // removed.
                     var points = (int)(((userProfile[progKeyPoints] as Dictionary<string,object>)["global"]) as Dictionary<string,object>)["amount"];
                    userProfile.Add("points", points);
                    userProfile.Remove(progKeyPoints);
                }    

                if (userProfile.ContainsKey("count"))
                {
                    // The "count" entry is replaced by its "achievements" number.
                    var achieviments = userProfile["count"] as Dictionary<string,object>;
                    var achieviment = (int) achieviments["achievements"];
                    userProfile.Remove("count");
                    userProfile.Add("achievements", achieviment);
                }

				if (userProfile.ContainsKey("warnings")) {
					userProfile.Remove("warnings");
				}

                if (onUserProfileUpdated != null) {
                    onUserProfileUpdated(this, EventArgs.Empty);
                }
            }
        }

        lock (userObjects) {
            userObjects.Clear();

            string contents = PlayerPrefs.GetString(PREFSKEY_USEROBJECTS, null);
            var userObjectsDictionary = MiniJSON.JsonDecode(contents) as Dictionary<string,object>;
            if (userObjectsDictionary != null) {
                foreach (var pair in userObjectsDictionary) {
                    // JSON object keys are strings, so ids are parsed back to int. The map was
                    // just cleared, so each amount differs from the default -1 and triggers
                    // listeners and a save.
                    SetUserObjectAmount(int.Parse(pair.Key), (int)pair.Value);
                }
            }
        }
    }

    /// <summary>
    /// Clears the stored user id, the session, the platform login and in-memory data; unlike
    /// LocalLogoutLogic it does not raise onLoggedOut.
    /// </summary>
    public void WebPlayerLogout() {
        userid = null;
        session.Clear();
        EldeZo.instance.Logout();
        Clear();
    }

    /// <summary>
    /// Keeps the stored user id in PlayerPrefs while clearing the session and in-memory data, then
    /// raises onLoggedOut.
    /// </summary>
    public void LocalLogoutLogic()
    {
        session.Clear();
        Clear();
        if (onLoggedOut != null)
        {
            onLoggedOut(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Makes the local objects match the server list. Each object is applied through
    /// SetUserObjectAmount, and ids of type type_avatar_complement are collected as expected
    /// objects. Catalog data is fetched for "avatarcomplement" objects that GameInfo does not know,
    /// and local ids missing from the server list are removed. expectedObjects stays null when the
    /// request fails.
    /// </summary>
    private void RefreshUserObjects(Action<bool, List<int>> onFinish)
    {
        List<int> expectedObjects = null;

        BackendMethods3.GetEntityObjects(useridInt, (bool ok, BackendResponse response, List<BackendEntityObject> objects) => {
            if (ok) 
            {
                lock (userObjects) 
                {
                    HashSet<int> hashUserObjests = new HashSet<int>(userObjects.Keys);
                    expectedObjects = new List<int>();

                    foreach (var entityObject in objects) 
                    {
                        hashUserObjests.Remove(entityObject.Id);

                        SetUserObjectAmount(entityObject);
                        if (!string.IsNullOrEmpty(entityObject.Type) && type_avatar_complement.Equals(entityObject.Type)) 
                        {
                            expectedObjects.Add(entityObject.Id);					
                        }

                        if (entityObject.Type == "avatarcomplement" && GameInfo.instance.GameObjects[entityObject.Id] == null) 
                        {        
                            BackendMethods.GetObjectDataFromId(entityObject.Id, (bool okConfig, BackendResponse message) => 
                            {
                                System.Collections.IDictionary objectData = message.Response["object"] as IDictionary;
                                BackendGameObjectInfo objectInfo = new BackendGameObjectInfo(objectData);
                                GameInfo.instance.GameObjects.AddGameObject(objectInfo);
                            });
                        }
                    }

                    // These removals bypass SetUserObjectAmount, so no amount listener hears them;
                    // the save after the lock still records them.
                    foreach (var deprecated in hashUserObjests) {
                        userObjects.Remove(deprecated);
                    }
                }
                OnUserObjectsUpdated();
            }
            onFinish(ok, expectedObjects);
        });
    }

    /// <summary>
    /// Replaces the whole profile with the server response, adds the alias keys, then applies the
    /// same points, achievements and warnings normalisation as LoadFromLocal2. userInfoDirty clears
    /// only after onFinish has run.
    /// </summary>
    private void RefreshUserprofile(Action<bool> onFinish) 
    {
        userInfoDirty = true;

        BackendMethods3.GetUserInfo(instance.useridInt, 1, GameInfo.instance.GameObjects.GetId (progId_points).ToString (), "achievements", concrete_game_name, EldeZo.instance.AppId, (bool result, BackendResponse datos) => 
        { 
            if (result) 
            {
                lock (userProfile) 
                {
                    userProfile.Clear();

                    var response = datos.Response;
                    // Setting AvatarURL stores "avatar" and starts the texture download before the
                    // loop below copies the response.
                    AvatarURL = response ["avatar"] as string;
                    if (!response.ContainsKey ("URLavatar")) {
                        response.Add ("URLavatar", AvatarURL);
                    }

                    if (!response.ContainsKey ("userName") && response.ContainsKey ("username")) {
                        response.Add ("userName",  response["username"] as string);
                    }

                    foreach (var valuePair in response)
                    {
                        SetUserValueObject (valuePair.Key, valuePair.Value);
                    }
                    userProfile["id"] = userid;

                    // The friend list arrives later, after this callback has returned, and is
                    // written into the profile without raising an event or saving.
                    GetFriends((List<int> friendsIds, bool resultFriends) => 
                     { 
                         userProfile["friends"] = friendsIds; 
                     });

                    if (userProfile.ContainsKey ("gender")) 
                    {
                        genderSelected = userProfile ["gender"] as string;
                    }

                    int gameObjectPointsId = GameInfo.instance.GameObjects.GetId(progId_points);
                    string progKeyPoints = gameObjectPointsId.ToString ();
                    if(userProfile.ContainsKey(progKeyPoints))
                    {
                        var points2 = (int)(((userProfile[progKeyPoints] as Dictionary<string,object>)["global"]) as Dictionary<string,object>)["amount"];
                        userProfile.Add("points", points2);
                        userProfile.Remove(progKeyPoints);
                    }
                    if (userProfile.ContainsKey("count"))
                    {
                        var achieviments = userProfile["count"] as Dictionary<string,object>;
                        var achieviment = (int) achieviments["achievements"];
                        userProfile.Remove("count");
                        userProfile.Add("achievements", achieviment);
                    }

					if (userProfile.ContainsKey("warnings")) {
						userProfile.Remove("warnings");
					}
                }

                if (onUserProfileUpdated != null) {
                    onUserProfileUpdated(this, EventArgs.Empty);
                }
                OnUserprofileUpdated();
            }
            onFinish(result); 
            userInfoDirty = false;
        });
    }

    /// <summary>
    /// onDone receives the count passed in, not a count from the server.
    /// </summary>
    public void SendNotifyAddFriend(int amountFriends, Action<bool, int> onDone)
    {
        BackendMethods3.NotifyObjectConsecution3(GameInfo.instance.GameObjects.GetId (progId_friends), ConsecutionMotiveV3.got, instance.useridInt, concrete_game_name, concrete_game_name, 1, (bool result, BackendResponse datos) => 
         { 
             onDone (result, amountFriends); 
         });
    }

    /// <summary>
    /// Zero points call whenDone(false) and send nothing. On success the local points grow, the
    /// ranking positions from the response are stored (ranking_unranked when a period is missing),
    /// and ranking rewards are requested using the weekly position. whenDone(true) is reported only
    /// after those rewards succeed; every other path reports false.
    /// </summary>
    public void AddXP(int points, string backend_engine, ConsecutionMotiveV3 motive = ConsecutionMotiveV3.got, Action<bool> whenDone = null)
    {
        if (points == 0)
        {
            if (whenDone != null)
                whenDone(false);
            return;
        }
        BackendRankingDefinition ranking = new BackendRankingDefinition (concrete_game_name, BackendRankingPeriodType.global, BackendRankingPeriodType.monthly, BackendRankingPeriodType.weekly);
        BackendMethods3.NotifyObjectAction(new BackendObjectDefinition(progId_points, community), motive, useridInt, concrete_game_name, concrete_game_name,
                            points, ObjectAction3.add, ranking, (bool ok, BackendResponse response) => {
                                if (ok) {
                                    // Points also feeds the level listeners; the value is then
                                    // mirrored into the profile under "points".
                                    Points += points;
                                    SetUserValueObject("points", Points);

                                    var responseData = response.Response;
                                    var stat = responseData[concrete_game_name] as Dictionary<string, object>;
                                    if (stat != null) {
                                        int rankingPos = stat.Get<int>(BackendRankingPeriodType.global.ToString(), ranking_unranked);
                                        int rankingWeek = stat.Get<int>(BackendRankingPeriodType.weekly.ToString(), ranking_unranked);
                                        int rankingDay = stat.Get<int>(BackendRankingPeriodType.daily.ToString(), ranking_unranked);
                                        userProfile["rankingPos"] = rankingPos;
                                        userProfile["rankingPosWeek"] = rankingWeek;
                                        userProfile["rankingPosDay"] = rankingDay;

                                        Dictionary<string, string> extra = new Dictionary<string, string>() { { "rankingWeek", rankingWeek.ToString() } };

                                        BackendMethods3.GetRewards(concrete_game_name, RewardSituation.ranking, instance.useridInt, ConsecutionMotiveV3.prize, backend_engine, community, concrete_game_name, extra, (bool okRewards, BackendResponse responseRewards) =>
                                            {
                                                if (okRewards)
                                                {
                                                    var rewardsObject = (List<object>)responseRewards.Response["rewards"];
                                                    var rewards = instance.DealWithRewards(rewardsObject);
                                                    foreach (var reward in rewards)
                                                    {
                                                        // Sets the special skin to the NotObtained value
                                                        // only when it is the reward, the mayor achievement
                                                        // and the reward amount both equal NotObtained.
                                                        if (!string.IsNullOrEmpty(reward.ProgId) &&
                                                            progId_Special_Skin.Equals(reward.ProgId) && 
                                                            instance.GetUserObjectAmount(progId_Achievement_Mayor) == (int)BooleanAchievementDefinition.BooleanId.NotObtained && reward.Amount == (int)BooleanAchievementDefinition.BooleanId.NotObtained)
                                                        {
                                                            SetUserObjectAmount(progId_Special_Skin, (int)BooleanAchievementDefinition.BooleanId.NotObtained);
                                                        }
                                                    }
                                                    if (whenDone != null)
                                                        whenDone(true);
                                                }
                                                else
                                                {
                                                    Logging.LogError(responseRewards.Error.ToString(), null);
                                                    if (whenDone != null)
                                                        whenDone(false);
                                                }
                                            });
                                    } 
                                    else {
                                        if (whenDone != null)
                                            whenDone(false);
                                    }						
                                } 
                                else {
                                    Logging.LogError(response.Error.ToString(), null);
                                    if (whenDone != null)
                                        whenDone(false);
                                }
                            });
    }

    public int level {
        get {
            return GetLevelInt (Points); 
        }
    }

    public int GetLevelInt(int points) {
        // Drops the fractional progress, so 2.5 becomes level 2.
        return (int)Math.Floor(GetLevel(points));
    }
    /// <summary>
    /// Walks the "level" objects in the order GetIdsByType gives, treating each "price" as a points
    /// threshold in ascending order. With thresholds 0, 100 and 300, 200 points pass 0 and 100 and
    /// stop at 300. That gives 2 + (200-100)/(300-100) = 2.5. Points at or above the last threshold
    /// return levels.Count, which is 3 here.
    /// </summary>
    public float GetLevel(int points) {
        IList<int> levels = new List<int>(GameInfo.instance.GameObjects.GetIdsByType("level"));
        float previousPointsNeededToNexLevel = 0;
        float pointsNeededToNexLevel = 0;
        int levelPos = 0;
        for (; levelPos < levels.Count; levelPos++) {
            int levelNeededPoints = (int)GameInfo.instance.GameObjects[levels[levelPos]]["price"];
            if (levelNeededPoints > points) {
                pointsNeededToNexLevel = levelNeededPoints;
                break;
            } else {
                previousPointsNeededToNexLevel = levelNeededPoints;
            }
        }
        //Abarcar la posibilidad de no entrar nunca en el for (al estar excedido del último nivel)
        float levelFloat = 0;

        if (levelPos >= levels.Count){
            levelFloat = levels.Count;
        }else{
            levelFloat = levelPos + 
                ((points - previousPointsNeededToNexLevel) / (pointsNeededToNexLevel - previousPointsNeededToNexLevel));
        }
        return levelFloat;
    }	

    /// <summary>
    /// The fraction of the way to the next level, such as 0.5 for level 2.5. It is 1 at or above
    /// the number of level objects.
    /// </summary>
    public float progress {
        get {
            float level = GetLevel(Points);
            float result = 1;
            if (level < GameInfo.instance.GameObjects.GetTypesCount("level")) {
                result = level - Mathf.Floor(level);
            }
            return result;
        }
    }

    /// <summary>
    /// Empties the collections in place, so references given out by GetFriends or GetUserProfile
    /// see the empty state.
    /// </summary>
    private void Clear() {
        lock (userProfile) {
            userProfile.Clear();
            friends.Clear();
        }
        lock (userObjects) {
            userObjects.Clear();
        }
    }

    /// <summary>
    /// Each reward's "total" is written as the new absolute value, while "amount" is only kept in
    /// the returned RewardDealed. Points go through their setter, so level listeners fire. Credits
    /// change locally without a ChangeCredits call. The popup shows only when the special skin was
    /// previously NotObtained.
    /// </summary>
    public List<RewardDealed> DealWithRewards(List<object> rewards, Action showPopup = null) {
        List<RewardDealed> listRewards = new List<RewardDealed>();
        foreach (var rewardObject in rewards) {
            var rewardDictionary = (Dictionary<string, object>)rewardObject;
            int rewardId = (int)rewardDictionary["id"];
            int rewardAmount = (int)rewardDictionary["amount"];
            string progId = (string)rewardDictionary["progId"];
            int total = (int)rewardDictionary["total"];
            RewardDealed.RewardType type = RewardDealed.RewardType.experience;				

            if (progId.Equals(progId_points)) {
                type = RewardDealed.RewardType.experience;
                Points = total;
                SetUserValueObject("points", Points);
            } else if (progId.Equals(progId_credits)) {
                type = RewardDealed.RewardType.credits;
                Credits = total;
            } else if (progId.Equals(progId_Special_Skin)) {
                type = RewardDealed.RewardType.userObject;
                if (GetUserObjectAmount(progId) == (int)AchievementDefinition.AchievementId.NotObtained && showPopup != null)
                {
                    showPopup();
                }
                this.SetUserObjectAmount (progId, total);
            } else {
                type = RewardDealed.RewardType.userObject;
                this.SetUserObjectAmount (progId, total);
            }

            RewardDealed reward = new RewardDealed (type, rewardId, progId,rewardAmount, total);
            listRewards.Add(reward);
        }

        return listRewards;
    }

    /// <summary>
    /// Saves the whole profile as JSON under PREFSKEY_USERPROFILE.
    /// </summary>
    private void OnUserprofileUpdated() {
        lock (userProfile) {
            PlayerPrefs.SetString(PREFSKEY_USERPROFILE, MiniJSON.JsonEncode(userProfile));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Saves the whole object map as JSON under PREFSKEY_USEROBJECTS.
    /// </summary>
    private void OnUserObjectsUpdated() {
        lock (userObjects) {
            PlayerPrefs.SetString(PREFSKEY_USEROBJECTS, MiniJSON.JsonEncode(userObjects));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Runs on every onUserProfileUpdated event; the language falls back to "English" when the
    /// profile has none.
    /// </summary>
    private void OnUserProfileUpdated(object sender, EventArgs e) 
    {
        LanguageManager.instance.SetLanguage(this.GetUserValueObject("language","English"));
        var country = this.GetUserValueObject("country", string.Empty);
        var languageCountry = this.GetUserValueObject("language", string.Empty);
        CyteTec.Localization.Localization.instance.LoadCulture(languageCountry, country);
    }

    public Dictionary<string, object> GetUserProfile()
    {	
        // Returns the live dictionary, not a copy.
        return userProfile;
    }

     
    #region SFS Methods

    /// <summary>
    /// Hands the SFS component the user id and the live profile dictionary, then connects.
    /// </summary>
    public void ConnectToSFS() {
        var sfs = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
        sfs.localUserName = userid;
        sfs.localUserProfile = userProfile;
        sfs.Connect();
    }

    public bool IsSolitary()
    {
        // True when no user id is stored, the opposite of IsLogId.
        return (useridInt==USERID_NOLOGID);
    }

    /// <summary>
    /// "inn" is read from the "isIntern" flag and "fb" from a non-empty "fbAccessToken"; any other
    /// register type gives false.
    /// </summary>
    public bool IsRegisterBy(RegisterType register) 
    {
        bool result = false;
        switch (register) 
        {
            case RegisterType.inn:
                result = SecurestringConverter.toBoolean(this.GetUserValue("isIntern", string.Empty), false);
                break;
            case RegisterType.fb:
                result = !string.IsNullOrEmpty(this.GetUserValue("fbAccessToken", string.Empty));
                break;
        }

        return result;
    }

    public delegate void OnUserObjectAmountChanged(string progId, int amountBefore, int amountAfter);
    public delegate void OnUserObjectValueChanged(string progId, object before, object after);
    public delegate void OnShowWaitingPopup(bool show);
    public delegate void OnShowProgressHuD(bool show, string messagge="");
    public delegate void OnMenuControllerEvent(string menu, string namePopup = "");

    #endregion
}
