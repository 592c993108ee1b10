/*
 * Static shortcuts that show the game's standard message popups through the MessagePopupBehaviour
 * singleton. Each pairs a text key and button labels with an optional reaction to the pressed
 * button. Most show at once through Show, while ShowError and ShowTaskUnlockSkin queue through
 * ShowTask. Fixed configurations are built once as static objects, and the same instance is passed
 * on every call.
 */
using System;
using System.Collections.Generic;
using NvUtil;

public abstract class MessagePopupPredefined
{

    #region MESSAGES
    /// <summary>
    /// Localization keys for popup texts; SetText localizes them before display.
    /// </summary>
    private const string MESSAGE_NO_TOROS = "no_toros";
    private const string LIMITED_FRIENDS = "limited_friends";
    public const string MESSAGE_BAD_WORDS = "bad_words_message";
    public const string MESSAGE_NO_POINTS = "no_points";
    public const string MESSAGE_UNLOCK_SKIN = "unlock_skin_message";
    public const string MESSAGE_NEED_CONNECTION = "message_need_connection";
    public const string MESSAGE_CONNECTION_TRIAL = "reconnection_trial";
    public const string MESSAGE_TECHNICAL_PROBLEMS = "technical_problems";
    public const string MESSAGE_JOIN_REMINDER = "text_join_reminder";
    public const string MESSAGE_JOIN_REQUIRED = "text_join_required";
    public const string MESSAGE_NO_USER_FOUND = "text_no_user_found";
    public const string MESSAGE_USER_ALREADY_LOGGED = "user_already_logged";
    #endregion

    /// <summary>
    /// Buttons missing from these dictionaries stay null and are hidden; e.g. the need-connection
    /// popup shows only a cancel button.
    /// </summary>
    private static MessagePopupConfig MESSAGECONFIG_NOUSER_FOUND = new MessagePopupConfig(new Dictionary<string, object>()
    {
        {   "id",   "crying" },
        {   "text", MESSAGE_NO_USER_FOUND },
        {   "accept", "Cerrar" }
    });
    private readonly static MessagePopupConfig MESSAGECONFIG_NEED_CONNECTION = new MessagePopupConfig(new Dictionary<string, object>()
    {
        {   "id",   "worker" },
        {   "text", MESSAGE_NEED_CONNECTION },
        {   "cancel",   "button_cancel" }
    });

    /// <summary>
    /// Shows a sprite icon with rotation switched on, and only a cancel button.
    /// </summary>
    private readonly static MessagePopupConfig MESSAGECONFIG_CONNECTION_TRIAL = new MessagePopupConfig(new Dictionary<string, object>()
    {
        {   "id",       "crying" },
        {   "text",     MESSAGE_CONNECTION_TRIAL },
        {   "cancel",     "button_cancel" },
        {   "unlokedicon",  "SandClock-04" },
        {   "rotateIcon", true }
    });

    /// <summary>
    /// Join-required popup with the quit button hidden and a cancel label in place of no_thanks.
    /// </summary>
    private static MessagePopupConfig MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT = new MessagePopupConfig(new Dictionary<string, object>
    {
        {   "id",   "crying" },
        {   "enableQuit",   false },
        {   "text", MESSAGE_JOIN_REQUIRED },
        {   "cancel",   "button_cancel" },
        {   "accept",   "accept_join_reminder" }
    });

    private static MessagePopupConfig MESSAGECONFIG_JOIN_REQUIRED = new MessagePopupConfig(new Dictionary<string, object>
    {
        {   "id",   "crying" },
        {   "text", MESSAGE_JOIN_REQUIRED },
        {   "accept",   "accept_join_reminder" },
        {   "cancel",   "no_thanks" }
    });

    private static MessagePopupConfig MESSAGECONFIG_JOIN_REMINDER = new MessagePopupConfig(new Dictionary<string, object>
    {
        {   "id",   "crying" },
        {   "text", MESSAGE_JOIN_REMINDER },
        {   "accept",   "accept_join_reminder" },
        {   "cancel",   "no_thanks" }
    });

    private static MessagePopupConfig MESSAGECONFIG_WARNING_LOGOUT = new MessagePopupConfig(new Dictionary<string, object>
    {
        {   "id",   "crying" },
        {   "text", "warning_logout" },
        {   "cancel",   "Salir" },
        {   "accept",   "warning_logout_accept" }
    });

    private static MessagePopupConfig MESSAGECONFIG_USER_ALREADY_LOGGED = new MessagePopupConfig(new Dictionary<string, object>
    {
        {   "id",   "worker" },
        {   "text", MESSAGE_USER_ALREADY_LOGGED },
        {   "accept",   "button_accept" }
    });

    #region API

    /// <summary>
    /// Only Accept reacts, by opening the VIP popup; there is one accept button labelled "VIP", no
    /// cancel button, and quit stays enabled.
    /// </summary>
    public static void ShowLimitedFriends()
    {
        MessagePopupBehaviour.instance.Show("crying", LIMITED_FRIENDS, (MessagePopupActions action) => {
            if (action == MessagePopupActions.Accept)
            {
                MenuControllerBehaviour.instance.ShowPopupByName("VipPopup");
            }
        }, "VIP", null, null, null, true);
    }

    public static void ShowWhenNoToros()
    {
        MessagePopupBehaviour.instance.Show("crying", MESSAGE_NO_TOROS, (MessagePopupActions action) => {
            if (action == MessagePopupActions.Accept)
            {
                MenuControllerBehaviour.instance.ShowPopupByName("ShopCoinsMenu");
            }
        }, "IR A TIENDA", null, null, null, true);
    }

    /// <summary>
    /// Outside debug builds any message is replaced by the technical-problems key, while the
    /// stacktrace is still passed and is shown when non-null. The popup is queued, not shown at
    /// once.
    /// </summary>
    public static void ShowError(string message = null, string stacktracke = null)
    {
        if (message == null || !UnityEngine.Debug.isDebugBuild)
        {
            message = MESSAGE_TECHNICAL_PROBLEMS;
        }
        MessagePopupBehaviour.instance.ShowTask("worker", message, null, "Cerrar", null, null, stacktracke);
    }

    public static void ShowNoPoints()
    {
        MessagePopupBehaviour.instance.Show("crying", MESSAGE_NO_POINTS, null, "Cerrar");
    }

    public static void ShowNeedConnection(Action<MessagePopupActions> onHide = null)
    {
        MessagePopupBehaviour.instance.Show(MESSAGECONFIG_NEED_CONNECTION, onHide);
    }

    public static void ShowConnectionTrial(Action<MessagePopupActions> onHide = null)
    {
        MessagePopupBehaviour.instance.Show(MESSAGECONFIG_CONNECTION_TRIAL, onHide);
    }

    /// <summary>
    /// When the lookup yields null, only a warning is logged; otherwise the skin's sprite name
    /// becomes the unlocked icon of a queued popup with the default id.
    /// </summary>
    public static void ShowTaskUnlockSkin(string skinProgId)
    {
        BackendGameObjectInfo skin = GameInfo.instance.GameObjects[skinProgId];
        if (skin != null)
        {
            MessagePopupConfig config = new MessagePopupConfig();
            config.Text = MESSAGE_UNLOCK_SKIN;
            config.Accept = "Aceptar";
            config.Unlokedicon = skin["sprite"] as string;
            MessagePopupBehaviour.instance.ShowTask(config);
        }
        else
        {
            Logging.LogWarning(String.Format("Skin unlocked not found: progId={0}", skinProgId));
        }
    }

    /// <summary>
    /// isRequired picks the required text or the reminder text. On Accept, the account menu opens
    /// directly inside MenusScene and through a scene change from any other scene.
    /// </summary>
    public static void ShowJoin(bool isRequired = false)
    {
        MessagePopupConfig config = isRequired ? MESSAGECONFIG_JOIN_REQUIRED : MESSAGECONFIG_JOIN_REMINDER;
        MessagePopupBehaviour.instance.Show(config, (MessagePopupActions action) =>
        {
            if (action == MessagePopupActions.Accept)
            {
                if (UnityEngine.Application.loadedLevelName.Equals("MenusScene"))
                {
                    MenuControllerBehaviour.instance.AvanceToMenuWithDelay("MenuCreateAccount", false);
                }
                else
                {
                    MenuControllerBehaviour.instance.AvanceToMenuInOtherScene("MenusScene", "MenuCreateAccount");
                }
            }
        });
    }

    /// <summary>
    /// isRequired is not read, and the no-quit config is always used. Cancel calls Hide again,
    /// which runs no callback because Hide cleared onHide before running this one.
    /// </summary>
    public static void ShowJoinAtJoinTeam(bool isRequired = false)
    {
        MessagePopupConfig config = MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT;
        MessagePopupBehaviour.instance.Show(config, (MessagePopupActions action) =>
        {
            if (action == MessagePopupActions.Accept)
            {
                MenuControllerBehaviour.instance.AvanceToMenuWithDelay("MenuCreateAccount", false);
            }
            if (action == MessagePopupActions.Cancel)
            {
                MessagePopupBehaviour.instance.Hide();
            }
        });
    }

    /// <summary>
    /// Same as ShowJoinAtJoinTeam, except that Cancel returns to the main menu.
    /// </summary>
    public static void ShowJoinInCreateTeam(bool isRequired = false)
    {
        MessagePopupConfig config = MESSAGECONFIG_JOIN_REQUIRED_NO_EXIT;
        MessagePopupBehaviour.instance.Show(config, (MessagePopupActions action) => {
            if (action == MessagePopupActions.Accept)
            {
                MenuControllerBehaviour.instance.AvanceToMenuWithDelay("MenuCreateAccount", false);
            }
            if (action == MessagePopupActions.Cancel)
            {
                MenuControllerBehaviour.instance.ShowMainMenu();
            }
        });
    }

    public static void ShowWarningLogout(Action<MessagePopupActions> onHide)
    {
        MessagePopupBehaviour.instance.Show(MESSAGECONFIG_WARNING_LOGOUT, onHide);
    }

    public static void ShowNoUserFound(Action<MessagePopupActions> onHide = null)
    {
        MessagePopupBehaviour.instance.Show(MESSAGECONFIG_NOUSER_FOUND, onHide);
    }

    public static void ShowUserAlreadyLogged(Action<MessagePopupActions> onHide = null)
    {
        MessagePopupConfig config = MESSAGECONFIG_USER_ALREADY_LOGGED;
        MessagePopupBehaviour.instance.Show(config, onHide);
    }
    #endregion
}
