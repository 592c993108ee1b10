/*
 * Drives the quick-round lobby popup: it watches the SFS client's connection state, and lets the
 * player join or create an online quick-round room at the difficulty ticked in the popup. OnEnable
 * subscribes to the client's state and error events and checks the state at once. Each change runs
 * through ConnectionUpdated, which either hides the waiting overlays or picks a waiting or retry
 * popup from the try count. CreateOrJoin fetches the room list, and ConnectRoom joins a matching
 * room or falls back to Create. Create picks a free room name, and CreateGame builds the room and
 * moves to the gameplay scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;
using Sfs2X.Entities;

public class QuickRoundPopup : MonoBehaviour
{
    /// <summary>
    /// Difficulty last chosen by Create; only Create writes it, and it becomes the room's "level"
    /// variable.
    /// </summary>
    private string level = string.Empty;
    private SFS sfsClient;
    /// <summary>
    /// Looks up the SFS component on the persistent object on first use and caches it; stays null
    /// while that object is missing.
    /// </summary>
    private SFS SfsClient
    {
        get
        {
            if (sfsClient == null && PerpetuousObjectBehaviour.Instance != null)
            {
                sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
            }

            return sfsClient;
        }
    }

    private bool ConnectedSFS
    {
        get { return SfsClient.State == SFS.SFSState.JOINED; }
    }

    /// <summary>
    /// Number of client tries allowed before the first successful join stops showing the waiting
    /// overlay and starts showing the retry message.
    /// </summary>
    private const int MAX_CONNECTION_TRIES = 4;
    private int connectedTimes;
    private int connectionTrialLeft;
    
    private void Awake()
    {
        connectedTimes = 0;
        connectionTrialLeft = MAX_CONNECTION_TRIES;
    }

    private void OnEnable()
    {
        PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue.On = true;
        // Handlers are removed in OnDisable, so a hidden popup does not react to connection
        // events.
        SfsClient.onSFSStateChanged += OnSFSStateChanged;
        SfsClient.onConnectionError += SFS_ConnectionError;
        // Evaluates the current state right away, because no event may fire if the client is
        // already joined.
        ConnectionUpdated();
    }

    private void OnDisable()
    {
        SfsClient.onSFSStateChanged -= OnSFSStateChanged;
        SfsClient.onConnectionError -= SFS_ConnectionError;
    }

    private void Quit()
    {
        this.gameObject.SetActive(false);
    }

    private void OnSFSStateChanged(SFS sfs, SFS.SFSState previousState)
    {
        // Compares states by enum order, so any state below JOINED counts as not joined. Example:
        // JOINED dropping to a lower state re-evaluates. So does reaching the fourth try before
        // any join (4 - 4 <= 0).
        if (sfs.State == SFS.SFSState.JOINED || 
            (previousState >= SFS.SFSState.JOINED && 
            sfs.State < SFS.SFSState.JOINED) ||
            (connectedTimes == 0 && connectionTrialLeft - sfs.TryCount <= 0))
        {
            ConnectionUpdated();
        }
    }

    private void ConnectionUpdated()
    {
        if (ConnectedSFS)
        {
            connectedTimes++;
            WaitingPopUpBehaviour.instance.Hide();
            MessagePopupBehaviour.instance.Hide();
        }
        else
        {
            // A state that is not joined is handled like a connection error with no arguments.
            SFS_ConnectionError(this, null);
        }
    }
    
    private void SFS_ConnectionError(object sender, SFSArgs a)
    {
        // Example: no join yet and TryCount 2 gives 4 - 2 = 2 > 0, so the waiting overlay shows.
        // At TryCount 4, or after any join, a nonzero try count shows the retry message instead.
        // At TryCount 0 outside the first case, nothing is shown.
        if (connectedTimes == 0 && connectionTrialLeft - sfsClient.TryCount > 0)
        {
            ShowFirstConnectionPopup();
        }
        else if (sfsClient.TryCount > 0)
        {
            ShowConnectionTrialPopup();
        }
    }

    private void ShowFirstConnectionPopup()
    {
        MessagePopupBehaviour.instance.Hide();
        WaitingPopUpBehaviour.instance.Show(() => CancelConnectAndGoBack());
    }

    private void ShowConnectionTrialPopup()
    {
        WaitingPopUpBehaviour.instance.Hide();
        // Skips re-showing when the retry message is already on screen, so repeated errors do not
        // stack popups.
        if (!MessagePopupBehaviour.instance.IsShowing ||
            MessagePopupBehaviour.instance.MessageId != "reconnection_trial")
        {
            MessagePopupPredefined.ShowConnectionTrial(action => CancelConnectAndGoBack());
        }
    }
    
    public void CreateOrJoin()
    {
        if (!sfsClient.IsConnected)
        {
            MessagePopupPredefined.ShowConnectionTrial(action => CancelConnectAndGoBack());
        }
        else
        {
            MenuControllerBehaviour.instance.ShowProgressHud("Cargando");
            // Room matching happens in ConnectRoom once the server's room list arrives.
            sfsClient.GetAvailableRooms(ConnectRoom);
        }
    }

    void ConnectRoom(List<Room> list)
    {
        var connect = false;

        int quantity = 0;

        string difficuly = string.Empty;

        // If several boxes are ticked, the last one in child order wins.
        foreach (UICheckbox cb in this.transform.FindChild ("DifficultGridPanel/DifficultGrid").GetComponentsInChildren <UICheckbox> ())
        {
            if (cb.isChecked)
            {
                difficuly = cb.gameObject.name;
            }
        }

        foreach (SFSRoom room in list)
        {
            // Joins only a quick-round room at the same level that is under half full. Example:
            // MaxUsers 16 needs UserCount below 8. With MaxUsers 5, integer division allows below
            // 2.
            if (room.GetVariable("tipo_trivial") != null && room.GetVariable("tipo_trivial").GetStringValue() == "TrivialQuickRoundOnline" &&
                room.GetVariable("level").GetStringValue() == difficuly &&
                room.UserCount < room.MaxUsers / 2)
            {
                MenuControllerBehaviour.instance.ShowProgressHud("entrando_en_sala");
                connect = true;

                sfsClient.JoinGame(room.Name, success =>
               {
                   if (success)
                   {
                       ProgressHUD.instance.Hide();
						MenuControllerBehaviour.instance.AvanceToMenuInOtherScene("TrivialGamePlay", "MenuBuyBoletos");
                   }
                   else
                   {
                       ProgressHUD.instance.Hide();
                       MessagePopupBehaviour.instance.Show(
                           "worker",
                           "Error uniendose a la sala, intentalo mas tarde.",
                           action => { if (action == MessagePopupActions.Accept) ConnectRoom(list); },
                           "Reintentar",
                           enableQuit: false);
                   }
               });

                // Stops after the first match, so at most one join is sent.
                break;
            }
        }

        if (!connect)
            Create();
    }

    public void Create()
    {
        sfsClient.maxPlayers = 16;
        string roomName = NGUITools.StripSymbols("Mesa rapida de " + Account.instance.UserName);

        Dictionary<string, object> roomSettings = new Dictionary<string, object>();

        List<int> levelIds = GameInfo.instance.GameObjects.GetIdsByType("questionlevel") as List<int>;

        foreach (UICheckbox cb in this.transform.FindChild("DifficultGridPanel/DifficultGrid").GetComponentsInChildren<UICheckbox>())
        {
            if (cb.isChecked)
            {
                level = cb.gameObject.name;
            }
        }

        // "level" and "tipo_trivial" are the variables ConnectRoom matches rooms on.
        roomSettings.Add("level", level);
        roomSettings.Add("tipo_trivial", "TrivialQuickRoundOnline");
        roomSettings.Add("owner", Account.instance.userid);
        roomSettings.Add("isActive", true);
        roomSettings.Add("guid", (String.Empty));
        roomSettings.Add("disconnectedPlayers", (String.Empty));

        Logging.Log("Unity: Trying to create: " + roomName, Logging.Level.Log, Logging.Severity.Info, null);

        sfsClient.CheckGameExists(roomName, exists =>
        {
            if (exists)
            {
                sfsClient.GetAvailableRooms(roomsList =>
                {
                    // Counts rooms whose names begin with the base name. Example: with "N" and "N
                    // (1)" open, k is 2 and the new room becomes "N (2)".
                    int k = 0;
                    foreach (SFSRoom room in roomsList)
                    {
                        if (room.Name.StartsWith(roomName))
                        {
                            k++;
                        }
                    }

                    // A count that names a room still open (a lower suffix was closed) moves on
                    // to the next free suffix.
                    while (roomsList.Exists(room => room.Name == String.Format("{0} ({1})", roomName, k)))
                    {
                        k++;
                    }

                    roomName = String.Format("{0} ({1})", roomName, k);

                    CreateGame(roomName, roomSettings);
                });
            }
            else
            {
                CreateGame(roomName, roomSettings);
            }
        });
    }

    private void CreateGame(string gameName, Dictionary<string, object> gameSettings)
    {
        MenuControllerBehaviour.instance.ShowProgressHud("Creating room");

        sfsClient.CreateGame(gameName, gameSettings, success =>
        {
            Logging.Log("finalizo create game, success " + success, Logging.Level.Log, Logging.Severity.Info, null);
            if (success)
            {
				MenuControllerBehaviour.instance.AvanceToMenuInOtherScene("TrivialGamePlay", "MenuBuyBoletos");
                // The extension request carries the new room's name.
                sfsClient.CallRoomExtension("setVaraiblesToGlobalRequest", gameName);
            }
            else
            {
                ProgressHUD.instance.Hide();
            }
        });
    }

    /// <summary>
    /// Cancel action for both connection popups: it clears every overlay before going back one
    /// menu.
    /// </summary>
    private void CancelConnectAndGoBack()
    {
        WaitingPopUpBehaviour.instance.Hide(true);
        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
        ProgressHUD.instance.Hide();
        MenuControllerBehaviour.instance.GoBack();
    }
}
