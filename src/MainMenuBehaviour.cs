/*
 * Main menu screen. On enable it sets up the HUD for this menu, switches the notifications task
 * queue on and raises its ready event when account user info is not loading; otherwise no event is
 * raised from here. It implements the menu interface's ready handshake through RegisterOnReady,
 * UnregisterOnReady and OnMenuReady.
 */
using System;
using CyteTec;
using UnityEngine;

public class MainMenuBehaviour : MonoBehaviour,IMenu {
    private event EventHandler onReady;

    void OnEnable()
    {
        SetHudConfig();
        PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue.On = true;
        if (!Account.instance.isLoadingUserInfo(GameInfo.instance.userObjectsDirty)) {
            if (onReady != null)
                onReady(this, EventArgs.Empty);
        }
        // Called with false here and with true in OnDisable for btn_goback, so leaving the menu
        // reverses this call.
        ToroBarBehaviour.Instance.UpdateJust(
            false,
            ToroBarBehaviour.ToroBarChild.btn_goback);
        ToroBarBehaviour.Instance.SetEnable(true);
    }

    void OnDisable() {
        ToroBarBehaviour.Instance.UpdateJust(
            true,
            ToroBarBehaviour.ToroBarChild.btn_goback);
    }

    void QuickRound() {
        MenuControllerBehaviour.instance.ShowPopup(transform.parent.FindChild("QuickRoundPopup").gameObject);
    }


    public static void SetHudConfig()
    {
        // Static, so it runs without a menu instance; it shows settings and hides the back button.
        HUDBehaviour.instance.SetMiniprofileActive(true);
        HUDBehaviour.instance.SetSettingsActive(true);
        HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back,false);
    }
    public void RegisterOnReady(EventHandler onReadyHandler) {
        onReady += onReadyHandler;
    }

    public void UnregisterOnReady(EventHandler onReadyHandler) {
        onReady -= onReadyHandler;
    }

    public string GetLoadingMessage() {
        return "Cargando";
    }

    public void OnMenuReady() {
        ProgressHUD.instance.Hide();
    }
}
