/*
 * Shows a popup listing the rewards the backend grants on a level-up or on VIP activation.
 * RewardBehaviour is one row of that list, built from a prefab with its icon scaled to fit.
 * RewardsBehaviour is a singleton: account listeners for level and VIP changes queue tasks on a
 * notifications task queue, and ILaunchable.Launch starts the same flow directly. Each path asks
 * the backend for rewards, applies them to the account, rebuilds the grid of rows and shows the
 * popup. Hide, or a failed request, broadcasts on the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using CyteTec.Localization;
using CyteTec.Concurrent;
using UnityEngine;


/// <summary>
/// One reward row: NewInstance stores the values, and Start copies them into the child label and
/// sprite widgets that Awake looks up.
/// </summary>
public class RewardBehaviour : MonoBehaviour
{
    private UILabel labelAmount;
    private UILabel labelText;
    private UISprite spriteIcon;

    public int amount { get; private set; }
    public string text { get; private set; }
    public string sprite { get; private set; }

    /// <summary>
    /// Creates the row from the Reward prefab in Resources, passing the text through
    /// Localization.Localize before storing it. The caller must parent and place the row.
    /// </summary>
    public static RewardBehaviour NewInstance(int amount, string text = null, string sprite = null)
    {
        GameObject instance = Instantiate(Resources.Load("Reward")) as GameObject;
        RewardBehaviour rewardBehaviour = instance.GetComponent<RewardBehaviour>();
        
        rewardBehaviour.amount = amount;
        rewardBehaviour.text = Localization.Localize(text);
        rewardBehaviour.sprite = sprite;

        return rewardBehaviour;
    }

    public void Awake()
    {
        labelAmount = transform.Find("Amount").GetComponent<UILabel>();
        labelText = transform.Find("Text").GetComponent<UILabel>();
        spriteIcon = transform.Find("Icon").GetComponent<UISprite>();
    }

    /// <summary>
    /// Runs after NewInstance has set the properties, because Unity calls Start later than the
    /// Instantiate that triggers Awake.
    /// </summary>
    public void Start()
    {
        SetAmount(amount);
        SetText(text);
        SetSprite(sprite);
    }

    private void SetAmount(int amount)
    {
        // An amount of zero or less leaves the label empty. Other amounts get a plus sign and the
        // current culture's group separators, so 1500 becomes +1,500 in an English culture.
        labelAmount.text = amount <= 0 ? string.Empty : "+" + amount.ToString("N0", Localization.instance.CurrentCultureInfo);
    }

    private void SetText(string text)
    {
        labelText.text = text == null ? string.Empty : text;
    }

    private void SetSprite(string sprite)
    {
        // The icon's authored scale acts as the largest box the sprite may fill.
        float maxScaleX = spriteIcon.transform.localScale.x;
        float maxScaleY = spriteIcon.transform.localScale.y;
        spriteIcon.transform.localScale = Vector3.one;
        spriteIcon.spriteName = sprite == null ? string.Empty : sprite;
        // MakePixelPerfect sets the scale to the sprite's native size, and the next step shrinks
        // it uniformly to fit the box without ever enlarging it.
        spriteIcon.MakePixelPerfect();
        // For a 100x50 box and a native size of 200x40, the ratios are 0.5 and 1. The smaller one
        // wins, so the icon ends at 100x20 and keeps its aspect.
        float actualScale = Mathf.Min(spriteIcon.transform.localScale.x > maxScaleX ? (maxScaleX / spriteIcon.transform.localScale.x) : 1f, 
            spriteIcon.transform.localScale.y > maxScaleY ? (maxScaleY / spriteIcon.transform.localScale.y) : 1f);
        spriteIcon.transform.localScale *= actualScale;
    }
}

/// <summary>
/// Popup singleton that turns backend reward responses into rows and reports its progress to a
/// launch observer and a task queue.
/// </summary>
[Serializable]
public class RewardsBehaviour : MonoBehaviour, ILaunchObserver, ILaunchable
{
    private GameObject popup;

    private Transform grid;

    private GameObject levelUp;
    private GameObject vip;

    /// <summary>
    /// Needs at least two parameters, each a boxed number or numeric string for Convert.ToInt32.
    /// The first is passed to getAwards, where zero asks for VIP rewards, and the second is kept in
    /// level.
    /// </summary>
    void ILaunchable.Launch(System.Collections.Generic.IEnumerable<object> parameters)
    {
        var list = new List<object>();
        foreach (object o in parameters)
        {
            list.Add(o);
        }
        oldLevel = Convert.ToInt32(list[0]);
        level = Convert.ToInt32(list[1]);
        getAwards(oldLevel);
    }

    void ILaunchObserver.Reset()
    {
        LaunchState = LaunchState.Reset;
    }

    LaunchState ILaunchObserver.GetState()
    {
        return LaunchState;
    }

    /// <summary>
    /// Reported to the launch observer: OnGoing while a launched request runs, Show once the popup
    /// is up, Finished after Hide, and Reset when the observer resets it.
    /// </summary>
    private LaunchState LaunchState;

    private int oldLevel;
    private int level;

    /// <summary>
    /// Notification queue taken from a persistent object in Start. Level and VIP handling is
    /// enqueued on it, and this popup broadcasts on it when closed or when a request fails.
    /// </summary>
    private TaskQueue taskQueue;

    private static RewardsBehaviour _instance;
    public static RewardsBehaviour instance { get { return _instance; } }

    /// <summary>
    /// The first instance caches its popup parts and becomes the singleton. Any later copy removes
    /// its account listeners and destroys its own game object.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            popup = transform.FindChild("Popup").gameObject;
            grid = transform.FindChild("Popup/Rewards/Grid");
            levelUp = transform.FindChild("Popup/LevelUp").gameObject;
            vip = transform.FindChild("Popup/Vip").gameObject;

            _instance = this;
        }
        else if (_instance != this)
        {
            Account.instance.RemoveObjectListener("key_listener_level", OnLevelUp);
            Account.instance.RemoveObjectListener("vip_user", OnVIPChanged);
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        Account.instance.AddObjectListener("key_listener_level", OnLevelUp);
        Account.instance.AddObjectListener("vip_user", OnVIPChanged);

        taskQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue;

        // Rows left in the grid from the scene are destroyed, so the first popup starts empty.
        foreach (UnityEngine.Transform child in RewardsBehaviour.instance.grid.GetComponent<UITablePositioned>().children)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Listeners are removed so the account stops holding handlers of a destroyed popup.
    /// </summary>
    private void OnDestroy()
    {
        Account.instance.RemoveObjectListener("key_listener_level", OnLevelUp);
        Account.instance.RemoveObjectListener("vip_user", OnVIPChanged);
    }

    /// <summary>
    /// Closing the popup finishes the launch and broadcasts on the queue with this popup as sender,
    /// the same signal a failed request sends.
    /// </summary>
    public void Hide()
    {
        instance.popup.SetActive(false);

        LaunchState = LaunchState.Finished;
        taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
    }

    /// <summary>
    /// A level change is not handled at once; it is queued as a task that requests rewards for the
    /// new level when the queue runs it.
    /// </summary>
    private void OnLevelUp(string progId, int before, int after)
    {
        taskQueue.EnqueueTask(new Task(this, new TaskAction(parameters =>
            {
                GetAwardsByLevel(before, after);
            }, null), null));
    }

    /// <summary>
    /// Only a VIP value above zero queues a reward request; a change to zero or below queues
    /// nothing.
    /// </summary>
    private void OnVIPChanged(string progId, int before, int after)
    {
        if (after > 0)
        {
            taskQueue.EnqueueTask(new Task(this, new TaskAction(parameters => 
            {
                GetAwardsByVIP();
            }, null), null));
        }
    }

    private void GetAwardsByVIP()
    {
        getAwards(RewardSituation.vip, null, (ok) =>
            {
                if (ok)
                {
                    // If the settings panel is open, it is switched off and on again so that it is
                    // re-enabled after the VIP change.
                    if (HUDBehaviour.instance.GetSettingsActive())
                    {
                        HUDBehaviour.instance.SetSettingsActive(false);
                        HUDBehaviour.instance.SetSettingsActive(true);
                    }

                    // The header switches to the VIP part and hides the level-up part; getAwards
                    // has already filled the rows and shown the popup.
                    instance.levelUp.SetActive(false);
                    instance.vip.SetActive(true);

                    StartCoroutine(WaitForReposition());
                }
            });
    }

    /// <summary>
    /// Waits for the end of the frame, so rows destroyed this frame are gone and the new rows are
    /// in place before the table lays them out.
    /// </summary>
    private IEnumerator WaitForReposition()
    {
        yield return new WaitForEndOfFrame();

        grid.GetComponent<UITablePositioned>().Reposition();
    }

    private void GetAwardsByLevel(int oldLevel, int level)
    {
        Dictionary<string, string> context;
        context = new Dictionary<string, string>() 
        { 
            { "level", level.ToString() } 
        };

        getAwards(RewardSituation.levelup, context, ok =>
            {
                if (ok)
                {
                    {
                        // On success the backend's last-level object is set to the new level. A
                        // failed notify is only logged and does not stop the popup.
                        int lastLevelId = GameInfo.instance.GameObjects.GetId("lastlevel_TriviaFun");
                        BackendMethods3.NotifyObjectAction(new BackendObjectDefinition(lastLevelId), ConsecutionMotiveV3.level, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, level, ObjectAction3.@set, (notifyOk, notifyMessage) =>
                            {
                                if (!notifyOk)
                                {
                                    Logging.LogWarning(notifyMessage.Error.ToString());
                                }
                            });
                    }

                    // The level label and, for anonymous players, the join prompt are set before
                    // the level-up header replaces the VIP one.
                    instance.levelUp.transform.FindChild("Level/LevelLabel").GetComponent<MultiLabel>().text = level.ToString();
                    if (Backend.instance.IsAnonymous())
                        MessagePopupPredefined.ShowJoin(false);

                    instance.levelUp.SetActive(true);
                    instance.vip.SetActive(false);

                    StartCoroutine(WaitForReposition());
                }
            });
    }

    /// <summary>
    /// Shared path for queued level and VIP requests. onDone always receives the request's result:
    /// on success after the popup is shown, and on failure after the queue broadcast.
    /// </summary>
    private void getAwards(RewardSituation rewardSituation, Dictionary<string, string> context, Action<bool> onDone)
    {
        BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME, rewardSituation, Account.instance.useridInt, ConsecutionMotiveV3.got, Config.instance.BACKEND_ENGINE, Config.instance.COMMUNITY, Config.instance.COMMUNITY, context, (ok, message) =>
            {
                if (ok)
                {
                    System.Collections.Generic.List<object> rewards = (System.Collections.Generic.List<object>)message.Response["rewards"];
                    // DealWithRewards applies the rewards to the account and returns what was
                    // dealt; the callback given to it shows the skin unlock message.
                    System.Collections.Generic.List<RewardDealed> dealed = Account.instance.DealWithRewards(rewards, () =>
                    {
                        MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
                    });

                    // Each child is detached before Destroy because Destroy is deferred to the end
                    // of the frame. Without detaching, childCount would not drop and the loop
                    // would not end.
                    while (instance.grid.childCount > 0)
                    {
                        var child = instance.grid.GetChild(0);
                        child.parent = null;
                        Destroy(child.gameObject);
                    }

                    int count = 0;
                    foreach (RewardDealed reward in dealed)
                    {
                        // Each dealt reward is matched to its game object definition by prog id. A
                        // definition that cannot be found is logged and skipped, so it gets no
                        // row.
                        int objectId = GameInfo.instance.GameObjects.GetId(reward.ProgId);
                        int objectTotal = reward.Total;
                        BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[objectId];

                        if (objectInfo == null)
                        {
                            Logging.LogWarning("Reward not found: {0}", MiniJSON.JsonEncode(new Dictionary<object, object>() { { "objectId", objectId }, { "progId", reward.ProgId } }));
                            continue;
                        }

                        string showamount_in_reward_value = objectInfo["showamount_in_reward"] as string;
                        // showamount_in_reward must hold a bool string such as true or false.
                        // False gives amount 0, which leaves the row's amount label empty.
                        int amount = bool.Parse(showamount_in_reward_value) ? reward.Amount : 0;
                        string text_in_reward_value = objectInfo["text_in_reward"] as string;
                        string sprite = objectInfo["sprite"] as string;
                        string objectName = objectInfo["name"] as string;
                        string objectProgId = reward.ProgId;
                        string objectType = objectInfo["type"] as string;

                        // A sticker records itself as the last one gotten, adds to the stats and
                        // may complete its collection, whose id is parsed from the info
                        // dictionary. A skin counts as an unlocked room.
                        if (objectType.Equals("sticker"))
                        {
                            CollectionsBehaviour.LastGotSticker = objectId;
                            GameStats.Instance.Add("stickers", 1f);
                            Dictionary<string, object> info = objectInfo["info"] as Dictionary<string, object>;
                            string idColl_value = info["idCollection"] as string;
                            int idCollection = int.Parse(idColl_value);
                            CheckCollectionStickers(idCollection);
                        }
                        else if (objectType.Equals("skin"))
                        {
                            GameStats.Instance.Add("roomsUnlocked", 1f);
                        }


                        // Rows are parented to the grid with unit scale at the local origin, and
                        // WaitForReposition lays them out afterwards.
                        var reward_instance = RewardBehaviour.NewInstance(amount, text_in_reward_value, sprite);
                        reward_instance.transform.parent = instance.grid.transform;
                        reward_instance.transform.localScale = Vector3.one;
                        reward_instance.transform.localPosition = Vector3.zero;
                        // Names start with a two-digit running number, so the fourth row for an
                        // object named Coins is 03_Coins.
                        reward_instance.name = string.Format("{0:00}_{1}", count++, objectName);
                    }

                    MenuControllerBehaviour.instance.ShowPopup(instance.popup);

                    StartCoroutine(WaitForReposition());

                    // Set after the popup is shown, so the launch observer sees Show only once the
                    // popup is up.
                    LaunchState = LaunchState.Show;
                }
                else
                {
                    // A failed request shows nothing and broadcasts on the queue at once, the same
                    // signal that Hide sends.
                    taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
                }
                if (onDone != null)
                {
                    onDone(ok);
                }
            });
    }

    /// <summary>
    /// Launch path: zero requests VIP rewards with no context, and any other value requests
    /// level-up rewards for that level. It repeats the shared reward handling inline, sets the
    /// level label only for non-zero values, and leaves the level-up and VIP headers as they were.
    /// </summary>
    public void getAwards(int value)
    {
        // Marked OnGoing before the request, so the observer knows the launch has started even
        // while the response is pending.
        LaunchState = LaunchState.OnGoing;

        Dictionary<string, string> context;
        int lastLevelId = GameInfo.instance.GameObjects.GetId("lastlevel_TriviaFun");

        context = value == 0 ? null : new Dictionary<string, string>() { { "level", value.ToString() } };
        RewardSituation rewardSituation = (value == 0) ? RewardSituation.vip : RewardSituation.levelup;

        BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME, rewardSituation, Account.instance.useridInt, ConsecutionMotiveV3.got, Config.instance.BACKEND_ENGINE, Config.instance.COMMUNITY, Config.instance.COMMUNITY, context, (ok, message) =>
        {
            if (ok)
            {
                System.Collections.Generic.List<object> rewards = (System.Collections.Generic.List<object>)message.Response["rewards"];
                System.Collections.Generic.List<RewardDealed> dealed = Account.instance.DealWithRewards(rewards, () =>
                {
                    MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
                });

                while (instance.grid.childCount > 0)
                {
                    var child = instance.grid.GetChild(0);
                    child.parent = null;
                    Destroy(child.gameObject);
                }
                int count = 0;
                foreach (var reward in dealed)
                {
                    int objectId = GameInfo.instance.GameObjects.GetId(reward.ProgId);
                    int objectTotal = reward.Total;
                    BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[objectId];

                    if (objectInfo == null)
                    {
                        Logging.LogWarning("Reward not found: {0}", MiniJSON.JsonEncode(new Dictionary<object, object>() { { "objectId", objectId }, { "progId", reward.ProgId } }));
                        continue;
                    }

                    string showamount_in_reward_value = objectInfo["showamount_in_reward"] as string;
                    int amount = bool.Parse(showamount_in_reward_value) ? reward.Amount : 0;
                    string text_in_reward_value = objectInfo["text_in_reward"] as string;
                    string sprite = objectInfo["sprite"] as string;
                    string objectName = objectInfo["name"] as string;
                    string objectProgId = reward.ProgId;
                    string objectType = objectInfo["type"] as string;

                    if (objectType.Equals("sticker"))
                    {
                        CollectionsBehaviour.LastGotSticker = objectId;
                        GameStats.Instance.Add("stickers", 1f);
                        Dictionary<string, object> info = objectInfo["info"] as Dictionary<string, object>;
                        string idColl_value = info["idCollection"] as string;
                        int idCollection = int.Parse(idColl_value);
                        CheckCollectionStickers(idCollection);
                    }
                    else if (objectType.Equals("skin"))
                    {
                        GameStats.Instance.Add("roomsUnlocked", 1f);
                    }

                    var reward_instance = RewardBehaviour.NewInstance(amount, text_in_reward_value, sprite);
                    reward_instance.transform.parent = instance.grid.transform;
                    reward_instance.transform.localScale = Vector3.one;
                    reward_instance.transform.localPosition = Vector3.zero;
                    reward_instance.name = string.Format("{0:00}_{1}", count++, objectName);
                }

                if (value != 0)
                    instance.levelUp.transform.FindChild("Level/LevelLabel").GetComponent<MultiLabel>().text = value.ToString();

                // Here anonymous players get the join prompt in both the VIP and the level-up
                // case.
                if (Backend.instance.IsAnonymous())
                    MessagePopupPredefined.ShowJoin(false);

                MenuControllerBehaviour.instance.ShowPopup(instance.popup);

                StartCoroutine(WaitForReposition());

                LaunchState = LaunchState.Show;

            }
            else
            {
                taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// Marks a collection as completed when the player owns every sticker in it. It first gathers
    /// the sticker ids whose idCollection matches, then acts only if the player does not yet own
    /// the collection object itself.
    /// </summary>
    public void CheckCollectionStickers(int collectionId)
    {
        List<int> stickersSameCollection = new List<int>();
        foreach (int stickerObjectId in GameInfo.instance.GameObjects.GetIdsByType("sticker"))
        {
            BackendGameObjectInfo objectInfo = GameInfo.instance.GameObjects[stickerObjectId];
            if (objectInfo == null) continue;

            // idCollection is parsed from its string form, so each sticker definition needs a
            // numeric one.
            int objectId_idCollection = int.Parse(objectInfo["idCollection"].ToString());
            if (objectId_idCollection == collectionId)
            {
                stickersSameCollection.Add(stickerObjectId);
            }
        }

        if (Account.instance.GetUserObjectAmount(collectionId) <= 0)
        {
            // Starts true, so a collection with no matching stickers counts as complete; the loop
            // stops at the first sticker the player lacks.
            bool collectionCompleted = true;
            foreach (int currentStiker in stickersSameCollection)
            {
                collectionCompleted = Account.instance.GetUserObjectAmount(currentStiker) > 0;
                if (!collectionCompleted)
                {
                    break;
                }
            }
            if (collectionCompleted)
            {
                BackendMethods3.NotifyObjectConsecution3(collectionId, ConsecutionMotiveV3.got, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, 1, (ok, result) =>
                    {
                        if (ok)
                        {
                            // On success the local amount is set to 1, so later checks skip this
                            // collection, and a task message is shown. On failure the backend's
                            // last error is shown instead.
                            Account.instance.SetUserObjectAmount(collectionId, 1);
                            MessagePopupBehaviour.instance.ShowTask("achievements", "¡Enhorabuena! Has completado una colección. No dejes de visitarla y presume ante tus amigos", null, "Aceptar");
                        }
                        else
                        {
                            MessagePopupPredefined.ShowError(Backend.instance.lastError, null);
                        }
                    });
            }
        }
    }

    /// <summary>
    /// True while the popup object itself is active.
    /// </summary>
    public bool IsShown
    {
        get { return popup.activeSelf; }
    }
}
