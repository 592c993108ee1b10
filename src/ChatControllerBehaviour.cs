using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handling of Chat
/// </summary>
public class ChatControllerBehaviour : MonoBehaviour {

    // Tabs
    private const string TAB_PUBLIC_CHAT = "TabChat";
    private const string TAB_TEAM_CHAT = "TabTeam";

    // Status
    private enum DeployStatus_t {
        DEPLOYED = 0,
        UNDEPLOYED = 1
    }

    // Background
    public Transform backgroundTransform;

    // Camera
    public Camera camera;

    // Root
    public UIRoot root;

    // Tab switcher
    public UICheckbox publicChatTabCheckbox;
    public UICheckbox teamChatTabCheckbox;

    // Chat UI
    public GameObject publicChatComponent;
    public GameObject teamChatComponent;

    // Chat button
    public GameObject chatButtonDeployed;
    public GameObject chatButtonUndeployed;

    // Attributes
    private static ChatControllerBehaviour mInstance;
	/// <summary>
	/// Starts at the enum default DEPLOYED (0), so the immediate HideChat in Start passes its check
	/// and really moves the panel off screen.
	/// </summary>
	private DeployStatus_t mDeployStatus;
    private bool mIsMandatory = false;
    private Vector3 hidePosition;
    private Vector3 showPosition;
	public float tweenDuration = 1.0f;


    #region MonoBehaviour methods

    /// <summary>
    /// Makes sure this component persists across multiple
    /// levels.
    /// </summary>
    void Awake() {
        // Guarantee that there is only one instance
        // of this object between scene changes
        if (mInstance == null) {
            mInstance = this;
            // Persists across scenes
            DontDestroyOnLoad(gameObject);
            // Only the first instance runs Init; duplicates are destroyed before doing any setup.
            Init();
        }
        else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Subscribes to onStateChanged
    /// </summary>
    void Start() {
        // Hide Position
        var leftBound = CalculateLeftbound();
        // Half the background width. With a left bound of -512 and a background scale of 400, the
        // panel is hidden at x = -712 and shown at x = -312.
        float halfWidth = backgroundTransform.localScale.x * 0.5f;
        this.hidePosition = new Vector3(leftBound - halfWidth, transform.localPosition.y, 0);

        // Show Position
        this.showPosition = new Vector3(leftBound + halfWidth, transform.localPosition.y, 0);

        var hideImmediate = true;
		// Snaps off screen with a zero-length tween, then the whole object stays inactive until
		// loading starts.
		HideChat(hideImmediate);
        SetActive(false);

        StartGameManagerBehaviour.instance.onStateChanged += ActivateChat;
        Account.instance.onLoggedOut += DeactivateChat;
    }

    /// <summary>
    /// On a duplicate destroyed in Awake, these removals target handlers that were never added, so
    /// they leave the singleton's subscriptions untouched.
    /// </summary>
    void OnDestroy() {
        StartGameManagerBehaviour.instance.onStateChanged -= ActivateChat;
        Account.instance.onLoggedOut -= DeactivateChat;
    }

    #endregion


    #region Getters/Setters

    /// <summary>
    /// Singleton instance
    /// </summary>
    public static ChatControllerBehaviour Instance {
        get { return mInstance; }
    }

    #endregion


    #region Private botif methods

    /// <summary>
    /// Init method
    /// </summary>
    private void Init() {
        // Background
        if (backgroundTransform == null) {
            backgroundTransform = this.transform.Find("BackgroundPanel/Background");
            if (backgroundTransform == null) {
                throw new ArgumentNullException("backgroundTransform");
            }
        }

        // Camera
        if (camera == null) {
            camera = NGUITools.FindCameraForLayer (gameObject.layer);
            if (camera == null) {
                throw new ArgumentNullException("camera");
            }
        }

        // Root
        if (root == null) {
            root = NGUITools.FindInParents<UIRoot> (gameObject);
            if (root == null) {
                throw new ArgumentNullException("root");
            }
        }

		// Chat tab
        if (publicChatTabCheckbox == null) {
            publicChatTabCheckbox = transform.Find("BackgroundPanel/Tabs/ChatButton").GetComponent<UICheckbox>();
            if (publicChatTabCheckbox == null) {
                throw new ArgumentNullException("publicChatTabCheckbox");
            }
        }

		// Team tab
        if (teamChatTabCheckbox == null) {
            teamChatTabCheckbox = transform.Find("BackgroundPanel/Tabs/TeamButton").GetComponent<UICheckbox>();
            if (teamChatTabCheckbox == null) {
                throw new ArgumentNullException("teamChatTabCheckbox");
            }
        }

		// Chat UI
        if (publicChatComponent == null) {
            publicChatComponent = this.transform.Find("PublicChatComponent").gameObject;
            if (publicChatComponent == null) {
                throw new ArgumentNullException("publicChatComponent");
            }
        }

		// Team UI
        if (teamChatComponent == null) {
            teamChatComponent = this.transform.Find("TeamChatComponent").gameObject;
            if (teamChatComponent == null) {
                throw new ArgumentNullException("teamChatComponent");
            }
        }

        // Toggle button : Deployed
        if (chatButtonDeployed == null) {
            chatButtonDeployed = transform.Find("BackgroundPanel/HideShowButton/Deployed").gameObject;
            if (chatButtonDeployed == null) {
                throw new ArgumentNullException("chatButtonDeployed");
            }
        }

        // Toggle button : Undeployed
        if (chatButtonUndeployed == null) {
            chatButtonUndeployed = transform.Find("BackgroundPanel/HideShowButton/Undeployed").gameObject;
            if (chatButtonUndeployed == null) {
                throw new ArgumentNullException("chatButtonUndeployed");
            }
        }
    }

    #region Activation/Inactivation

    /// <summary>
    /// Activates the chat depending on the state of the game
    /// </summary>
    /// <param name="before"> state before </param>
    /// <param name="after"> after current state </param>
    private void ActivateChat(StartGameManagerBehaviour.AccountState before, StartGameManagerBehaviour.AccountState after) {
        // Only LOADING_START reacts, and each time it resets to the public tab, whatever tab was
        // open before.
        if (after == StartGameManagerBehaviour.AccountState.LOADING_START) {
            SetActive(true);
            ActiveTab(TAB_PUBLIC_CHAT);
        }
    }

    /// <summary>
    /// Deactivates chat
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void DeactivateChat(object sender, EventArgs args) {
        SetActive(false);
    }
    private void SetActive(bool active) {
        gameObject.SetActive (active);
    }

    #endregion

    /// <summary>
    /// Toggle the show status of the chat
    /// </summary>
    private void ToggleChat() {
        switch (mDeployStatus) {
            case DeployStatus_t.DEPLOYED:
                HideChat();
                break;
            case DeployStatus_t.UNDEPLOYED:
                ShowChat();
                break;
        }
    }

    /// <summary>
    /// Show the chat
    /// </summary>
    private void ShowChat(bool immediate = false) {
        if (mDeployStatus == DeployStatus_t.UNDEPLOYED) {
            SetDeployButton(true);
            // A duration of 0 places the panel at once. The status below changes immediately, not
            // when the tween ends, so a toggle during a tween reverses it.
            var speed = immediate ? 0 : tweenDuration;
            TweenPosition.Begin(gameObject, speed, showPosition);
            mDeployStatus = DeployStatus_t.DEPLOYED;
        }
    }

    /// <summary>
    /// Hide the chat
    /// </summary>
    private void HideChat(bool immediate = false) {
        // While the chat is mandatory, hiding is ignored and the panel stays deployed.
        if (mDeployStatus == DeployStatus_t.DEPLOYED && !mIsMandatory) {
            SetDeployButton(false);
            var speed = immediate ? 0 : tweenDuration;
            TweenPosition.Begin(gameObject, speed, hidePosition);
            mDeployStatus = DeployStatus_t.UNDEPLOYED;
        }
    }

    /// <summary>
    /// Set the deploy button
    /// </summary>
    /// <param name="deploy"></param>
    private void SetDeployButton(bool deploy) {
        // Exactly one of the two toggle visuals is active, matching the deploy state.
        chatButtonUndeployed.SetActive(!deploy);
        chatButtonDeployed.SetActive(deploy);
    }

    /// <summary>
    /// Calculate the outer edge of the screen (-x on Left)
    /// </summary>
    /// <returns>The x position needed to hide the panel 100%</returns>
    private float CalculateLeftbound() {
        var screenLeft = 0f;

        var pixelRect = camera.pixelRect;
        var pixelSizeAdjust = root.pixelSizeAdjustment;
        var screenWidth = pixelRect.width;
        var screenHeight = pixelRect.height;

        // Converts pixels to UIRoot units when NGUI rescales. For example, 1920x1080 pixels with
        // activeHeight 720 gives a scale of 0.667, a width of 1280 and a left bound of -640.
        if(pixelSizeAdjust != 1f && screenHeight > 1f) {
            var scale = root.activeHeight / screenHeight;
            screenWidth *= scale;
        }

        screenLeft = -screenWidth * .5f;
        return screenLeft;
    }

    #endregion


    #region Public methods

    /// <summary>
    /// Handles the event when some tab sends a notification
    /// </summary>
    /// <param name="sender">GameObject sender</param>
    private void SwitchChatTabsSender(object sender) {
        string tab = null;
        var el = sender as GameObject;
        if (el != null) {
            var dict = el.GetComponent<SerializableDictionary>();
            // The "Tab" entry takes priority over the object name. A null or non-GameObject sender
            // gives a null tab, which ActiveTab ignores.
            tab = dict != null && dict.Dictionary.ContainsKey("Tab") ? dict.Dictionary["Tab"] : el.name;
        }
        ActiveTab(tab);
    }

    /// <summary>
    /// Activates one tab and hides others
    /// </summary>
    /// <param name="tab">tab to show, if it's null there is no tab to show</param>
    private void ActiveTab(string tab = null) {
        // Unknown or null tab names fall through, so nothing changes. The other tab is hidden
        // before this one is shown, which leaves exactly one chat component active.
        switch (tab) {
            case TAB_PUBLIC_CHAT:
                HideTabsTo(TAB_PUBLIC_CHAT);
				ShowTab(publicChatComponent);
				publicChatTabCheckbox.isChecked = true;
                break;
            case TAB_TEAM_CHAT:
                HideTabsTo(TAB_TEAM_CHAT);
				ShowTab(teamChatComponent);
				teamChatTabCheckbox.isChecked = true;
                break;
        }
    }

    /// <summary>
    /// Hides the tabs other than the given one
    /// </summary>
    /// <param name="tab">tab to keep</param>
    private void HideTabsTo(string tab) {
        switch (tab) {
            case TAB_PUBLIC_CHAT:
                HideTab(teamChatComponent);
                break;
            case TAB_TEAM_CHAT:
                HideTab(publicChatComponent);
                break;
        }
    }

    /// <summary>
    /// Hides the selected tab
    /// </summary>
    /// <param name="tabHide">tab to hide</param>
    private void HideTab(GameObject tabHide) {
        tabHide.SetActive (false);
    }

    /// <summary>
    /// Shows the selected tab
    /// </summary>
    /// <param name="tabShow">tab to show</param>
    private void ShowTab(GameObject tabShow) {
        tabShow.SetActive (true);
    }

    /// <summary>
    /// Redirects to competitions
    /// </summary>
    public void GoToCompetitions() {
        var lvlName = Application.loadedLevelName;
        // The scene name check ignores case. Inside a gameplay scene, navigation waits for the
        // exit popup's callback; elsewhere it goes straight to the competitions menu.
        if (lvlName.ToLower().Contains("gameplay".ToLower())) {
            SFSController.Instance.ShowExitPopup(() => {
                MenuControllerBehaviour.instance.AvanceToMenuInAnyScene("MenusScene", "CompetitionsMenu");
            });
        }
        else {
            MenuControllerBehaviour.instance.AvanceToMenuInAnyScene("MenusScene", "CompetitionsMenu");
        }
    }

    public bool IsMandatory {
        set {
            mIsMandatory = value;
            // Forcing the chat open shows it instantly. Setting the flag back to false does not
            // hide it; it only allows later hides.
            if (mIsMandatory && mDeployStatus == DeployStatus_t.UNDEPLOYED) {
                ShowChat(true);
            }
        }
    }
    #endregion
}
