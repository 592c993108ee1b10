/*
 * Keeps one HUD that persists across scenes, with settings, back and home buttons laid out on a
 * grid under a chain graphic. Each visibility change re-lays the grid and resizes the chain to the
 * number of active buttons. The home button's visibility and sprite follow the current menu, the
 * anonymous state and the VIP flag. They are refreshed whenever the vip_user object changes.
 */
using FacebookClient;
using DallaBexRest;
using CyteTec;
using UnityEngine;

public class HUDBehaviour : MonoBehaviour {

    public float leftPadding = 10f;
    public float rightPadding = 10f;

    private GameObject chainGameObject;
    private GameObject settingsGameObject;
    private GameObject backGameObject;
    private GameObject homeGameObject;
    private GameObject buttonsGameObject;
    private GameObject leftChain;
    private GameObject rightChain;

    private static HUDBehaviour _instance;
    public static HUDBehaviour instance {
        get {
            return _instance;
        }
    }

    void Awake() {
        // Any later copy destroys itself, so the first instance remains the singleton and keeps
        // its cached children.
        if (_instance != null && _instance != this) {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        settingsGameObject = transform.FindChild("Options/Buttons/0_Settings").gameObject;
        backGameObject = transform.FindChild("Options/Buttons/1_Back").gameObject;
        homeGameObject = transform.FindChild("Options/Buttons/2_Home").gameObject;
        chainGameObject = transform.FindChild("Options/MainChain").gameObject;
        buttonsGameObject = transform.FindChild("Options/Buttons").gameObject;
        leftChain = transform.FindChild("Options/CadenaL").gameObject;
        rightChain = transform.FindChild("Options/CadenaR").gameObject;
        DontDestroyOnLoad(gameObject);
    }

    void Start() {
        Account.instance.AddObjectListener("vip_user", OnVIPChanged);
    }

    void OnDestroy() {
        Account.instance.RemoveObjectListener("vip_user", OnVIPChanged);
    }

    public void OnVIPChanged(string progId, int befor, int after) {
        // Passes the back button's current state, so only the home button is refreshed for the new
        // VIP status.
        SetBackButtonActive(BackButtonType.Back, backGameObject.activeSelf);
    }

    public void SetMiniprofileActive(bool active) {
        Logging.LogWarning("Deprecated");
    }

    public void SetSettingsActive(bool active) {
        // The layout is redone only when the state actually changes.
        if (settingsGameObject.activeSelf != active) {
            settingsGameObject.SetActive(active);
            UpdateOptionsPositions();
        }
    }

    public bool GetSettingsActive() {
        return settingsGameObject.activeSelf;
    }

    public void SetBackButtonActive(BackButtonType buttonType,bool active=false) {
        if (buttonType == BackButtonType.Back) {
            backGameObject.SetActive(active);
        }
        string invitationSpriteName = null;
        bool isAnonymous = Backend.instance.IsAnonymous();
        // The home button appears only on the main menu for non-VIP users; its sprite is the
        // registration button for anonymous users and the VIP button otherwise.
        bool isDisplayedMainMenu = MenuControllerBehaviour.instance.IsThisMenuActual("MainMenu") && !Account.instance.IsVIP;
        
        if (isAnonymous) {
            invitationSpriteName = "Commun_HUD_Registration_Button";
        }
        if (!isAnonymous) {
            invitationSpriteName = "boton_vip";
        }
        if (homeGameObject != null) {
            homeGameObject.SetActive(isDisplayedMainMenu);
        }
        if (isDisplayedMainMenu && homeGameObject != null) {
            homeGameObject.transform.FindChild("Background").GetComponent<UISprite>().spriteName = invitationSpriteName;
        }
        UpdateOptionsPositions();
    }

    private void UpdateOptionsPositions() {
        buttonsGameObject.GetComponent<UIGrid>().repositionNow = true;
        AdjustChain();
    }

    private void AdjustChain() {
        Vector3 scale = chainGameObject.transform.localScale;
        float x = leftPadding + rightPadding;

        int count = 0;
        // activeSelf reflects buttons that were just toggled, so the count is right even before
        // the grid repositions.
        for (int i = 0; i < buttonsGameObject.transform.childCount; i++) {
            Transform child = buttonsGameObject.transform.GetChild(i);
            if (child.gameObject.activeSelf) {
                count++;
            }
        }

        // With no active buttons every chain piece hides, though the width is still reset to the
        // two paddings.
        bool enable = count > 0;
        chainGameObject.SetActive(enable);
        // The chain width is both paddings plus one cell per active button: paddings of 10 and 10,
        // a cell width of 80 and two active buttons give 180; coming from a previous 100, the left
        // chain moves 80 further left.
        x += buttonsGameObject.GetComponent<UIGrid>().cellWidth * count;
        float difference = x - scale.x;
        scale.x = x;
        chainGameObject.transform.localScale = scale;
        leftChain.SetActive(enable);
        Vector3 leftPosition = leftChain.transform.localPosition;
        leftPosition.x -= difference;
        leftChain.transform.localPosition = leftPosition;
        rightChain.SetActive(enable);
    }

}
