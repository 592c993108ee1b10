/*
 * Shows a single modal message popup built from child objects found under this object: a text
 * label, an optional stacktrace, a doll picture, an unlocked icon, a quit button and up to two
 * action buttons. Callers can show it at once through Show, queue it on the shared
 * "NotificationsQueue" through ShowTask, or start it through the ILaunchable interface, where
 * Launch stores arguments and the next Update shows them. Show stores one hide callback in onHide.
 * Hide, Accept, Cancel and Close deactivate the popup, clear that callback before running it with
 * the chosen action, and mark the launch state finished.
 */
using System;
using System.Collections.Generic;
using NvUtil;
using CyteTec.Concurrent;
using CyteTec.Localization;

using Object = UnityEngine.Object;
using String = System.String;
using CyteTec;

/// <summary>
/// Implements the launch interfaces so a launcher can start the popup and poll its state: Launch
/// sets OnGoing, Update moves OnGoing to Show, Hide sets Finished, and Reset sets Reset.
/// </summary>
public class MessagePopupBehaviour : UnityEngine.MonoBehaviour , ILaunchObserver, ILaunchable
{
    /// <summary>
    /// Key that a hide TaskAction may fill in its own parameters during DoWork; ShowTask then calls
    /// that value as a MessagePopupTask or as an Action&lt;MessagePopupActions&gt;, whichever cast
    /// succeeds.
    /// </summary>
    public const string TASK_ON_HIDE_PARAMETER = "popupAction";
    /// <summary>
    /// Left-to-right button order used by RelocateButtons, so cancel sits left of accept when both
    /// are visible.
    /// </summary>
    private static string[] BUTTON_NAMES_ORDER = new string[] {
        "cancel",     "accept"
    };
    /// <summary>
    /// Child path of each button by name; Awake reads .gameObject on the FindChild result, so a
    /// missing path throws there.
    /// </summary>
    private static Dictionary<string, string> ACTION_BUTTON_PATHS = new Dictionary<string, string>()
    {
        {   "accept",   "Popup/FrontPanel/Action Button"    },
        {   "cancel",    "Popup/FrontPanel/Cancel Button"    },
    };

    /// <summary>
    /// Horizontal local scale of the popup background, used by RelocateButtons as the total width
    /// that the buttons are spread across.
    /// </summary>
    private float buttonBoundWidth;

    /// <summary>
    /// Per-id popup settings, such as the doll and the sound; Show falls back to the entry with id
    /// "default" for unlisted ids, so that entry has to exist.
    /// </summary>
    public List<MessagePopup> popups;

    /// <summary>
    /// Built from popups in Awake; if two entries share an id, the later one wins.
    /// </summary>
    private Dictionary<string, MessagePopup> idToMessagePopup;
    private UnityEngine.GameObject popupGameObject;

    private Dictionary<string, UnityEngine.GameObject> actionButtons;
    private List<UnityEngine.GameObject> actionButtonsOrder;

    private UILabel warningLabel;
    private UILabel stacktraceLabel;
    private UnityEngine.GameObject dollGameObject;
    private UnityEngine.GameObject unlockedIcon;
    private UnityEngine.GameObject unlockedIconURL;

    /// <summary>
    /// Callback for the popup now shown; Show replaces it and Hide clears it before running it.
    /// </summary>
    private MessagePopupTask onHide;

    /// <summary>
    /// Shared queue fetched in Start; the hide handler built by ShowTask broadcasts on it after its
    /// callbacks have run.
    /// </summary>
    private TaskQueue taskQueue;

    private UnityEngine.GameObject buttonQuit;
    private UnityEngine.GameObject UnlockedIconBackground;

    private static MessagePopupBehaviour _instance;

    public static MessagePopupBehaviour instance { get { return _instance; } }

    private WaitingPopupPopupBehaviour waitPopupBehaviour;

    /// <summary>
    /// Returns the rotation behaviour on the popup object, adding one the first time if none
    /// exists; Show switches it on or off from config.Rotate.
    /// </summary>
    private WaitingPopupPopupBehaviour waitBehaviour
    {
        get
        {
            if (waitPopupBehaviour == null)
            {
                waitPopupBehaviour = popupGameObject.GetComponent<WaitingPopupPopupBehaviour>();
                if (waitPopupBehaviour == null)
                {
                    popupGameObject.AddComponent<WaitingPopupPopupBehaviour>();
                    waitPopupBehaviour = popupGameObject.GetComponent<WaitingPopupPopupBehaviour>();
                }
            }
            return waitPopupBehaviour;
        }
    }
    private LaunchState state;
    /// <summary>
    /// Launch arguments in the order id, text, accept, cancel, unlocked icon, hide callback; Update
    /// reads them by position.
    /// </summary>
    private List<object> param;

    void ILaunchable.Launch(IEnumerable<object> parameters)
    {
        // Clearing first makes each launch show only its own arguments, with no leftovers from an
        // earlier launch that had more entries.
        param.Clear();
        foreach (var p in parameters) param.Add(p);
        state = LaunchState.OnGoing;
    }

    void ILaunchObserver.Reset()
    {
        state = LaunchState.Reset;
    }

    LaunchState ILaunchObserver.GetState()
    {
        return state;
    }

    /// <summary>
    /// Keeps a single instance: a second copy destroys its own GameObject and skips setup.
    /// Otherwise the children are cached, the singleton is set and the object survives scene loads.
    /// Every setter relies on these cached references, so Awake must have run before any Show.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
			actionButtons = new Dictionary<string, UnityEngine.GameObject>();
			actionButtonsOrder = new List<UnityEngine.GameObject>();
			// Buttons are stored by name for UpdateButton and in BUTTON_NAMES_ORDER order for
			// RelocateButtons.
			foreach (string key in BUTTON_NAMES_ORDER)
			{
				UnityEngine.GameObject buttonGameObject = transform.FindChild(ACTION_BUTTON_PATHS[key]).gameObject;
				actionButtonsOrder.Add(buttonGameObject);
				actionButtons[key] = buttonGameObject;
			}
			param = new List<object>();
			popupGameObject = transform.FindChild("Popup").gameObject;
			warningLabel = transform.FindChild("Popup/FrontPanel/Warning Label").GetComponent<UILabel>();
			stacktraceLabel = transform.FindChild("Popup/FrontPanel/Stacktrace Label").GetComponent<UILabel>();
			dollGameObject = transform.FindChild("Popup/FrontPanel/Icon").gameObject;
			unlockedIcon = transform.FindChild("Popup/FrontPanel/UnlockedIcon").gameObject;
			unlockedIconURL = transform.FindChild("Popup/FrontPanel/UnlockedIcon").gameObject;
			buttonQuit = transform.FindChild("Popup/FrontPanel/Quit Button").gameObject;
			UnlockedIconBackground = transform.FindChild("Popup/FrontPanel/UnlockedIconBackground").gameObject;
			buttonBoundWidth = transform.FindChild("Popup/BackPanel/Popup Background").transform.localScale.x;
			idToMessagePopup = new Dictionary<string, MessagePopup>();
			popups.ForEach((MessagePopup messagePopup) =>
			{
				idToMessagePopup[messagePopup.id] = messagePopup;
			});
			_instance = this;
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }
    }

    private void Start()
    {
        taskQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue;
    }

    private void Update()
    {
        // Acts once per launch: the first frame after Launch shows the popup and sets the state to
        // Show, so later frames do nothing until the next Launch.
        if (state == LaunchState.OnGoing)
        {
            // Pads the arguments to six slots so missing trailing ones read as null; e.g. a launch
            // with only id and text gives no buttons, no icon and no callback. A value of the
            // wrong type also becomes null through the as casts.
            object[] p = new object[6];
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = i < param.Count ? param[i] : null;
            }
            Show(p[0] as string,
                p[1] as string,
                p[5] as Action<MessagePopupActions>,
                p[2] as String,
                p[3] as String,
                p[4] as String);
            state = LaunchState.Show;
        }
    }
    /// <summary>
    /// Enqueues the popup as a Task instead of showing it now; config and onHide travel in the
    /// task's parameter dictionary and are read back when the task runs.
    /// </summary>
    public void ShowTask(MessagePopupConfig config, TaskAction onHide = null)
    {
        TaskQueue tasks = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue;
        Task task = new Task(this, new TaskAction((Dictionary<string, object> parameters) =>
        {
            MessagePopupConfig lconfig = parameters["config"] as MessagePopupConfig;

            // Shows through the singleton, so the queued popup appears on whichever instance
            // survived Awake.
            MessagePopupBehaviour.instance.Show(lconfig, (MessagePopupActions popupAction) =>
            {
                MessagePopupTask onHideTask = null;
                Action<MessagePopupActions> onHideAction = null;

                var lonhide = parameters["onHide"];

                // On hide, the TaskAction's DoWork runs first, and only then are its parameters
                // checked for a follow-up under TASK_ON_HIDE_PARAMETER, so DoWork can place there
                // a handler that receives the pressed action.
                if (lonhide != null)
                {
                    var onHideTaskAction = lonhide as TaskAction;
                    onHideTaskAction.DoWork();
                    if (onHideTaskAction.parameters.ContainsKey(TASK_ON_HIDE_PARAMETER))
                    {
                        onHideTask = onHideTaskAction.parameters[TASK_ON_HIDE_PARAMETER] as MessagePopupTask;
                        onHideAction = onHideTaskAction.parameters[TASK_ON_HIDE_PARAMETER] as Action<MessagePopupActions>;
                    }
                }

                if (onHideTask != null)
                {
                    onHideTask.DoWork(popupAction);
                }
                if (onHideAction != null)
                {
                    onHideAction(popupAction);
                }
                // Signals the queue with an empty event after the callbacks, also when there was
                // no onHide.
                taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
            });
        }, (new Dictionary<string, object> {
            {   "config", config },
            {   "onHide", onHide }
        })), null);
        tasks.EnqueueTask(task);
    }

    /// <summary>
    /// Builds a config from the arguments and queues it; no rotateIcon entry is set, so Rotate
    /// stays false.
    /// </summary>
    public void ShowTask(string id, string text, TaskAction onHide = null, string accept = null, string cancel = null, string unlokedicon = null, String stacktrace = null, bool enableQuit = true)
    {
        MessagePopupConfig config = new MessagePopupConfig(new Dictionary<string, object>
        {
            {   "id",   id },
            {   "text", text },
            {   "accept",   accept },
            {   "cancel",   cancel },
            {   "unlokedicon",  unlokedicon },
            {   "stacktrace",   stacktrace },
            {   "enableQuit",   enableQuit }
        });
        ShowTask(config, onHide);
    }

    /// <summary>
    /// Adapts a plain callback to a MessagePopupTask by storing it under "onHide" in the task's
    /// parameters; a null callback yields a task that does nothing on hide.
    /// </summary>
    public bool Show(MessagePopupConfig config, Action<MessagePopupActions> onHide = null)
    {
        return Show(config, new MessagePopupTask((MessagePopupActions action, Dictionary<string, object> parameters) => 
        {
            Action<MessagePopupActions> onHideAction = parameters["onHide"] as Action<MessagePopupActions>;
            if (onHideAction != null) onHideAction(action);
        }, new Dictionary<string, object>()
        {
            { "onHide", onHide != null ? onHide : null }
        }));
    }

    /// <summary>
    /// Fills every part of the popup from config and stores onHide before handing the popup object
    /// to the menu controller. IsShowing and MessageId, the untranslated text key, stay set until
    /// Hide clears them.
    /// </summary>
    public bool Show(MessagePopupConfig config, MessagePopupTask onHide = null)
    {
        IsShowing = true;
        MessageId = config.Text;
        // Unknown ids fall back to "default"; e.g. id "crying" uses the crying entry if popups
        // lists one, otherwise the default doll and sound.
        string messagePopupKey = idToMessagePopup.ContainsKey(config.Id) ? config.Id : "default";
        MessagePopup messagePopup = idToMessagePopup[messagePopupKey];
        UserListener.LogScreen(config.Text);
        SetText(config.Text);
        SetStacktrace(config.Stacktrace);
		if (messagePopupKey == "achievements")
		{
			UnlockedIconBackground.SetActive(true);
		} 
        else 
        {
			UnlockedIconBackground.SetActive(false);
		}
        // A doll or icon given by URL is fetched and applied in a callback, so it may appear after
        // Show has returned; otherwise the doll comes from the popup entry and the icon is a
        // sprite name from the config.
        if (config.DollIsUrl)
        {
            Texture2DCached dollCache = Texture2DCached.NewInstance(null, true);
            dollCache.CacheUrl(config.DollUrl, (UnityEngine.Texture texture) =>
            {
                SetDoll(texture);
            });
        }
        else
        {
            SetDoll(messagePopup.doll);
        }
        if (config.IconIsUrl)
        {
            Texture2DCached iconCache = Texture2DCached.NewInstance(null, true);
            iconCache.CacheUrl(config.IconUrl, (UnityEngine.Texture texture) =>
            {
                SetUnlockedIconByURL(texture);
            });
        }
        else
        {
            SetUnlockedIcon(config.Unlokedicon);
        }

        buttonQuit.SetActive(config.EnableQuit);

        // Buttons are updated before RelocateButtons because it lays them out by their active
        // state; a null label hides that button.
        UpdateButton("accept", config.Accept);

        UpdateButton("cancel", config.Cancel);

        RelocateButtons();

        // Rotation runs only when the config asks for it, and Hide turns it off again.
        waitBehaviour.enabled = config.Rotate;

        this.onHide = onHide;
        
        MenuControllerBehaviour.instance.ShowPopup(popupGameObject);
        // A sound plays only when the popup entry has a clip.
        if (messagePopup.sound.clip != null)
        {
            AudioManager.instance.PlaySound(messagePopup.sound.clip, messagePopup.sound.volume, messagePopup.sound.pitch, true);
        }

        return IsShowing;
    }

    /// <summary>
    /// Builds a config from loose arguments, including rotateIcon, and shows it at once.
    /// </summary>
    public bool Show(string id, string text, Action<MessagePopupActions> onHide = null, string accept = null, string cancel = null, string unlokedicon = null, String stacktrace = null, bool enableQuit = true, bool rotate = false)
    {
        MessagePopupConfig config = new MessagePopupConfig(new Dictionary<string, object>()
        {
            {   "id",   id },
            {   "text", text },
            {   "accept",   accept },
            {   "cancel",   cancel },
            {   "unlokedicon",  unlokedicon },
            {   "stacktrace",   stacktrace },
            {   "enableQuit",   enableQuit },
            {   "rotateIcon",   rotate }
        });
        return Show(config, onHide);
    }

    /// <summary>
    /// Runs the stored callback only for actions other than None, so Hide(None) closes silently.
    /// The callback is cleared before it runs: a callback that shows a new popup keeps that popup's
    /// onHide, and a callback that calls Hide again does not run a second time.
    /// </summary>
    public void Hide(MessagePopupActions action = MessagePopupActions.Close)
    {
        // Expects the rotation component that waitBehaviour adds on the first Show.
        WaitingPopupPopupBehaviour behaviour = popupGameObject.GetComponent<WaitingPopupPopupBehaviour>();
        if (behaviour.enabled)
        {
            behaviour.enabled = false;
        }
        popupGameObject.SetActive(false);
        if (onHide != null && action != MessagePopupActions.None)
        {
            var lOnHide = onHide;
            onHide = null;
            lOnHide.DoWork(action);
        }
        // Marks the launch finished also for popups shown through Show or ShowTask.
        state = LaunchState.Finished;
        MessageId = String.Empty;
        IsShowing = false;
    }

    public void Accept()
    {
        Hide(MessagePopupActions.Accept);
    }

    public void Cancel()
    {
        Hide(MessagePopupActions.Cancel);
    }

    public void Close()
    {
        Hide(MessagePopupActions.Close);
    }

    private void SetText(String text)
    {
        // Localizes the key and appends a newline; a null text leaves only the newline.
        warningLabel.text = String.Format("{0}\n", text == null ? String.Empty : CyteTec.Localization.Localization.Localize(text));
    }

    private void SetStacktrace(String stacktrace)
    {
        stacktraceLabel.text = stacktrace;
        // The label is hidden when there is no stacktrace.
        stacktraceLabel.gameObject.SetActive(stacktrace != null);
    }
    
    private void SetDoll(UnityEngine.Texture doll)
    {
        // A null texture hides the doll; otherwise the texture is applied and the widget is sized
        // to its pixels.
        dollGameObject.SetActive(doll != null);
        if (dollGameObject.activeSelf)
        {
            dollGameObject.GetComponent<UITexture>().mainTexture = doll;
            dollGameObject.GetComponent<UITexture>().MakePixelPerfect();
        }
    }

    private void SetUnlockedIcon(String unlockedicon)
    {
        unlockedIcon.SetActive(unlockedicon != null);
        if (unlockedIcon.activeSelf)
        {
            UISprite sprite = unlockedIcon.GetComponent<UISprite>();
            sprite.spriteName = unlockedicon;
            sprite.MakePixelPerfect();
        }
    }

    private void SetUnlockedIconByURL(UnityEngine.Texture texture)
    {
        unlockedIconURL.SetActive(texture != null);
        if (unlockedIconURL.activeSelf)
        {
            unlockedIconURL.GetComponent<UITexture>().mainTexture = texture;
            unlockedIconURL.GetComponent<UITexture>().MakePixelPerfect();
            // After pixel sizing, shrinks the icon to fit 100 by 100 while keeping its aspect
            // ratio.
            MessagePopupConfig.scaleTexture(unlockedIconURL.GetComponent<UITexture>().transform, 100, 100);
            
        }
    }

    /// <summary>
    /// Only "accept" and "cancel" are valid names, and any other name throws from the lookup. A
    /// non-null text shows the button and is localized into its child Label if it has one.
    /// </summary>
    private void UpdateButton(string buttonName, String text)
    {
        UnityEngine.GameObject obj = actionButtons[buttonName];
        if (obj != null)
        {
            obj.SetActive(text != null);
            if (obj.activeSelf)
            {
                UnityEngine.Transform textTransform = obj.transform.FindChild("Label");
                UILabel label = textTransform != null ? textTransform.GetComponent<UILabel>() : null;
                if (label != null)
                {
                    label.text = CyteTec.Localization.Localization.Localize(text);
                }
            }
        }
    }

    /// <summary>
    /// Spreads the visible buttons evenly across buttonBoundWidth in BUTTON_NAMES_ORDER. When
    /// exactly one button is visible beside an unlocked icon, that button instead moves in world
    /// space to the icon's x and keeps its own y and z.
    /// </summary>
    private void RelocateButtons()
    {
        List<UnityEngine.GameObject> activeButtons = new List<UnityEngine.GameObject>();
        foreach (UnityEngine.GameObject button in actionButtonsOrder)
        {
            if (button.activeSelf)
            {
                activeButtons.Add(button);
            }
        }

        int numActiveButtons = activeButtons.Count;

        if (numActiveButtons > 0)
        {
            bool replaceButton = false;
            UnityEngine.Vector3 backupPosition = UnityEngine.Vector3.zero;
            if (numActiveButtons == 1 && unlockedIcon.activeSelf)
            {
                replaceButton = true;
                backupPosition = activeButtons[0].transform.position;
                backupPosition.x = unlockedIcon.transform.position.x;
            }
            else
            if (numActiveButtons == 1 && unlockedIconURL.activeSelf)
            {
                replaceButton = true;
                backupPosition = activeButtons[0].transform.position;
                backupPosition.x = unlockedIconURL.transform.position.x;
            }
            else
            {
                // Each button gets the centre of its own 1/n slice: with width 400 and two
                // buttons, spacing is 0.25 and i takes 1 then 3, giving x of -100 and 100; a
                // single button gets spacing 0.5 and x 0.
                float spacing = 1f / (numActiveButtons * 2);
                int i = 1;
                for (int j = 0; j < actionButtonsOrder.Count; j++)
                {
                    if (!actionButtonsOrder[j].activeSelf)
                    {
                        continue;
                    }
                    actionButtonsOrder[j].transform.localPosition = new UnityEngine.Vector3(
                        -buttonBoundWidth / 2 + i * spacing * buttonBoundWidth,
                        actionButtonsOrder[j].transform.localPosition.y,
                        actionButtonsOrder[j].transform.localPosition.z
                    );
                    i += 2;
                }
            }
            if (replaceButton)
            {
                activeButtons[0].transform.position = backupPosition;
            }
        }
    }

    /// <summary>
    /// Reads the popup object's active state, while IsShowing is the flag that Show sets and Hide
    /// clears.
    /// </summary>
    public bool IsShown
    {
        get { return popupGameObject.activeSelf; }
    }



	/// <summary>
	/// Text key of the shown message; empty after Hide.
	/// </summary>
	public string MessageId{ get; private set; }
    public bool IsShowing { get; private set; }
}
