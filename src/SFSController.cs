/*
 * Runs one online trivia match for this client on top of the Sfs2X connection held by the SFS
 * wrapper. Awake reads the room variables, picks the gameplay controller from the "tipo_trivial"
 * mode, clears the end screens and subscribes to client events; Start then keeps only the first
 * instance as the singleton. From then on, server replies are dispatched by command name in
 * SFS_onExtensionResponse and peer messages by key in SFS_onObjectReceived, and both feed shared
 * state: the participant arrays, the colour list, the bot list and the disconnected-player list.
 * Every client elects the same host from the room's user list and pings it each frame through
 * PingHost; the host replaces players who leave with bots. ExitGamePlay deletes the bots, returns
 * to the lobby and unsubscribes, and OnDestroy unsubscribes again.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using UnityEngine;
using System.Diagnostics;
using Sfs2X.Entities.Data;
using CyteTec.Localization;
using System.Linq;

public class SFSController : MonoBehaviour
{
    List<SFSUser> lineUsersList;
    /// <summary>
    /// Half of the room's MaxUsers, so a room with MaxUsers 8 gives 4. It sizes flags and levels in
    /// Awake, and a later "init" message can overwrite it without resizing those arrays.
    /// </summary>
    private int maxPlayers = 0;
    private int finishResponseRecieved = 0;
    /// <summary>
    /// Counts foreign spy answers since the last spy request; the count picks the row label
    /// ("statusPlayerN") that each answer is written into.
    /// </summary>
    private int spyReponseRecieved = 0;
    private SFS sfsClient;
    public GameObject endGameClassic;
    public GameObject endGameQuick;
    /// <summary>
    /// Its activeSelf tells several handlers whether the player is still on the waiting screen
    /// rather than in play.
    /// </summary>
    private GameObject gMenuWaiting;
    private GameObject scorePanel;
    private GameObject nPos;
    public GameObject responseManager;
    private GameObject gMenuPlaying;
    private GameObject gLabelsFail;
    private GameObject gLabelsName;
    private GameObject gLabelsSuceed;
    private Color colorTextSpy;
    private IGameplayController gameplayLogic;
    /// <summary>
    /// Names of players whose seats are being played by bots; every change is republished as a room
    /// variable.
    /// </summary>
    private List<string> disconnectedUsers;
    /// <summary>
    /// Filled by SaveResults on "endRound": parallel arrays indexed by rank, read by ShowResults
    /// and GetMyPosition.
    /// </summary>
    private string[] resultsNicks;
    private int[] resultRight;
    private int[] resultFail;
    private int[] resultStatues; 
    /// <summary>
    /// Default share of humans until the server sends "ratioHuman".
    /// </summary>
    private float humanRatio = 0.25f;
    /// <summary>
    /// Colour, avatar, turn and panel position per player; UpdateListColorUserInfo keeps one entry
    /// per nick by replacing on update.
    /// </summary>
    private List<ColorUserInfo> listColorUserInfo = new List<ColorUserInfo>();
    /// <summary>
    /// Bots spawned by this client; ExitGamePlay deletes them, and rejoining owners can have theirs
    /// removed.
    /// </summary>
    private List<GameObject> botList = new List<GameObject>();
    /// <summary>
    /// Iterated by SendTurnAction, where enumeration order gives the 1-based position used to
    /// resolve a spy target.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> playersData = new Dictionary<string, Dictionary<string, object>>();
    /// <summary>
    /// Captured once in Awake; every CallExtension is scoped to it, and ExitGamePlay compares
    /// against it before leaving.
    /// </summary>
    private string roomName = string.Empty;
    /// <summary>
    /// Set by the first Start; later instances destroy themselves.
    /// </summary>
    public static SFSController Instance;
    /// <summary>
    /// Currently elected host; null when no user qualifies, which makes AmIHost return false.
    /// </summary>
    private SFSUser host = null;
    /// <summary>
    /// Added to every bot's data as "_myTurn" by CreateBot.
    /// </summary>
    private int turnUser = 1;
    private int recoveryTurn = -1;
    /// <summary>
    /// Counts down to the next ping to the host, in seconds, while this client is not the host.
    /// </summary>
    private float pingCountDown;
    /// <summary>
    /// Counts down only while a ping is outstanding; reaching zero declares the host gone.
    /// </summary>
    private float pingTimeOutTimer;
    /// <summary>
    /// Keeps at most one ping outstanding; cleared by a "pingResponse" or by the timeout.
    /// </summary>
    private bool pingSent = false;
    /// <summary>
    /// Set when the connection is lost or rejoining fails, cleared by a successful rejoin; while
    /// set, CreateBot spawns nothing.
    /// </summary>
    private bool unableReconnect = false;
    /// <summary>
    /// A negative value means this client's turn is not known yet; it is set by "init", or by its
    /// own "addPlayer" entry while still negative.
    /// </summary>
    int myTurn = -99;
    private string winner = null;
    /// <summary>
    /// Started after a successful rejoin; if no recovery data stops it within 5 seconds, Update
    /// gives up on reconnecting.
    /// </summary>
    private Stopwatch reconnectionTime = new Stopwatch();
    /// <summary>
    /// Value of the room variable "tipo_trivial"; only "TrivialClassicOnline" and
    /// "TrivialQuickRoundOnline" change behaviour.
    /// </summary>
    public string gameplayMode = string.Empty;
    public string playerColor = string.Empty;

    /// <summary>
    /// turnos, sentNames and avatars are parallel arrays from the "participants" message, indexed
    /// by participant.
    /// </summary>
    private int[] turnos;
    private string[] sentNames;
    private string[] avatars;
    /// <summary>
    /// flags and levels are indexed by turn number and filled only by classic-mode "addPlayer"
    /// messages.
    /// </summary>
    string[] flags;
    string[] levels;
    /// <summary>
    /// Seconds between pings to the host, and seconds to wait for its answer before electing
    /// another.
    /// </summary>
    private float pingHostTime = 2.0f;
    private float pingTimeOut = 5.0f;
    /// <summary>
    /// Users treated as departed hosts; FindNewHost skips them, and newcomers receive this list so
    /// their election matches everyone else's.
    /// </summary>
    private List<SFSUser> hostsGone = new List<SFSUser>();
    /// <summary>
    /// Updated by "startgame", "newGUID" and recovery data.
    /// </summary>
    string gameGuid = string.Empty;
    string guid = string.Empty;

    // Use this for initialization
    void Start()
    {

        // Awake has already subscribed to the client's events by the time this runs; a duplicate
        // that is destroyed here drops those subscriptions in OnDestroy.
        if (SFSController.Instance == null)
        {
            SFSController.Instance = this;
            // The escape key opens the exit popup for as long as this instance stays registered.
            MenuControllerBehaviour.instance.RegisterEscapeAction(() =>
                {
                    this.ShowExitPopup();
                });
        }
        else if (SFSController.Instance != null)
        {
            Destroy(this.gameObject);
        }

    }

    void Awake()
    {
        // The wrapper is taken from the object held by PerpetuousObjectBehaviour.Instance, and
        // sfsClient.room must already be the match room, because everything below reads from it.
        ProgressHUD.instance.Hide();
        sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();

        // Both ping timers start full, and the host is elected from the users present at scene
        // load.
        pingTimeOutTimer = pingTimeOut;
        pingCountDown = pingHostTime;
        host = FindNewHost();

        gameplayMode = sfsClient.room.GetVariable("tipo_trivial").GetStringValue();
        string level = sfsClient.room.GetVariable("level").GetStringValue();
        gMenuPlaying = GameObject.Find("MenuPlayingScreen");
        gMenuPlaying.GetComponent<RandomQuestion>().SetLevel(level);

        // These checks throw before any event subscription, so a misconfigured scene leaves no
        // handlers attached.
        if (endGameClassic == null)
        {
            throw new System.ArgumentNullException("endGameClassic", "Configure the scene, please");
        }
        if (endGameQuick == null)
        {
            throw new System.ArgumentNullException("endGameQuick", "Configure the scene, please");
        }

        // Example: MaxUsers 8 gives maxPlayers 4, and flags and levels get 4 slots, one per turn 0
        // to 3.
        maxPlayers = sfsClient.room.MaxUsers / 2;
        flags = new string[maxPlayers];
        levels = new string[maxPlayers];
        roomName = sfsClient.room.Name;

        // These six handlers are removed both in ReleaseEventListeners and in OnDestroy; removing
        // a handler that is not attached is a no-op for C# events.
        sfsClient.onObjectReceived += SFS_onObjectReceived;
        sfsClient.onConnectionLost += SFS_onConnectionLost;
        sfsClient.onLogin += SFS_onLogin;
        sfsClient.onUserExitsRoom += SFS_onUserExitsRoom;
        sfsClient.onUserEntersRoom += SFS_onUserEntersRoom;
        sfsClient.onExtensionResponse += SFS_onExtensionResponse;

        // Any other mode string leaves gameplayLogic null, so the SetMaxPlayers call below throws
        // a NullReferenceException.
        if (gameplayMode == "TrivialQuickRoundOnline")
        {
            gameplayLogic = gMenuPlaying.GetComponent<TrivialQuickRoundController>();
            // nPos exists only in quick mode; UpdateScores writes the player's rank into it.
            nPos = GameObject.Find("nPosLabel");
        }
        else if (gameplayMode == "TrivialClassicOnline")
        {
            gameplayLogic = gMenuPlaying.GetComponent<ClassicTrivial>();
        }

        gameplayLogic.SetMaxPlayers(maxPlayers);
        lineUsersList = new List<SFSUser>();

        gMenuWaiting = GameObject.Find("MenuWaitingScreen");
        scorePanel = gMenuPlaying.transform.FindChild("score").gameObject;
        gLabelsFail = GameObject.Find("labelsFail");
        gLabelsName = GameObject.Find("labelsNames");
        gLabelsSuceed = GameObject.Find("labelsSuceed");
        // The spy text colour is read from ClassicTrivial in both modes.
        colorTextSpy = GameObject.Find("MenuPlayingScreen").GetComponent<ClassicTrivial>().colorTextSpy;

        disconnectedUsers = new List<string>();

        if (gameplayMode == "TrivialClassicOnline")
        {
            // The classic end screen has four result rows and the quick one has eight (see the
            // loop further down); clearing them keeps stale text from an earlier match off the new
            // results.
            for (int i = 1; i <= 4; i++)
            {
                endGameClassic.transform.Find("labelsFail/labelFail" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
                endGameClassic.transform.Find("labelsNames/labelPlayer" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
                endGameClassic.transform.Find("labelsSuceed/labelSuceed" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
                endGameClassic.transform.Find("labelsFigures/labelFigure" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
            }

            GameObject.Find("SkinLoader").GetComponent<SkinLoader>().LoadSkin(sfsClient.room.GetVariable("skin").GetStringValue());

            List<string> colorList = new List<string>();

            // Only the first client in the room seeds the "colors" extension, sending the colour
            // of every question category that defines one.
            if (sfsClient.room.UserCount == 1)
            {
                List<string> cateIDs = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;
                for (int i = 0; i < cateIDs.Count; i++)
                {
                    BackendGameObjectInfo obj = GameInfo.instance.GameObjects[cateIDs[i]];
                    string cateColor = obj["colour"] as string;
                    if (cateColor != null)
                    {
                        colorList.Add(cateColor);
                    }
                }

                SFSObject objTurn = new SFSObject();
                objTurn.PutUtfStringArray("array", colorList.ToArray());
                sfsClient.CallExtension("colors", objTurn, roomName);
            }

            // The player then either claims the colour stored under "color" in the game
            // configuration ("removeColor") or asks for any free colour ("newColor" with an empty
            // value).
            object color = null;
            Config.instance.configureGamePlay.TryGetValue("color", out color);
            if (color != null)
            {
                playerColor = (string)color;

                SFSObject objTurn = new SFSObject();
                objTurn.PutUtfString("removeColor", playerColor);
                sfsClient.CallExtension("colors", objTurn, roomName);
            }
            else
            {
                SFSObject objTurn = new SFSObject();
                objTurn.PutUtfString("newColor", string.Empty);
                sfsClient.CallExtension("colors", objTurn, roomName);
            }
        }
        else
        {
            GameObject.Find("SkinLoader").GetComponent<SkinLoader>().MusicQuickMode();

            for (int i = 1; i <= 8; i++)
            {
                endGameQuick.transform.Find("labelsFail/labelFail" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
                endGameQuick.transform.Find("labelsNames/labelPlayer" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
                endGameQuick.transform.Find("labelsSuceed/labelSuceed" + i).gameObject.GetComponent<UILabel>().text = string.Empty;
            }
        }
    }

    void Update()
    {

        // The stopwatch runs only between a successful rejoin and the arrival of recovery data;
        // Stop and Reset make the give-up path fire once.
        if (reconnectionTime.Elapsed.Seconds >= 5)
        {
            gameplayLogic.Reconnecting();
            reconnectionTime.Stop();
            reconnectionTime.Reset();
            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
            ShowUnableReconnect();
        }

        PingHost();
    }

    /// <summary>
    /// Pings travel directly between peers, so a host whose process dies is detected even though
    /// the server sends no event for it.
    /// </summary>
    void PingHost()
    {
        if (sfsClient.IsConnected)
        {
            //Comprobamos que nosotros no seamos el host
            if (!host.IsItMe)
            {
                //Enviamos ping al host si llevamos este tiempo con la cuenta parada de ping
                if (pingCountDown <= 0 && !pingSent)
                {
                    SFSObject message = new SFSObject();
                    message.PutUtfString("ping", string.Empty);
                    sfsClient.Send(message, host);
                    pingSent = true;
                    pingCountDown = pingHostTime;
                }
                else
                {
                    pingCountDown -= Time.deltaTime;
                }
            }

            //Con esto controlamos si el host se ha ido sin responder al ping
            if (pingSent)
            {
                // After pingTimeOut (5 s) with no answer, the host is added to hostsGone and a new
                // one is elected; if this client wins, the IsItMe check above stops its pinging.
                if (pingTimeOutTimer <= 0)
                {
                    pingSent = false;
                    host = FindNewHost(host);
                    pingTimeOutTimer = pingTimeOut;
                }
                else
                {
                    pingTimeOutTimer -= Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// Elects the host as the lowest-id user still in the room, skipping names that contain "_BOT"
    /// and every user in hostsGone. Every client runs the same rule on the same user list, so they
    /// all agree without exchanging votes. Returns null when no user qualifies. Passing oldHost
    /// records it as gone first, so it cannot be picked again until it re-enters the room.
    /// </summary>
    SFSUser FindNewHost(SFSUser oldHost = null)
    {
        SFSUser result = null;

        //Hacemos copia de la lista de usuarios de la sala
        List<User> clientUserList = new List<User>(sfsClient.room.UserList);

        //Añadimos el host a la lista de hosts idos del servidor
        if (oldHost != null)
        {
            hostsGone.Add(oldHost);
        }

        //Eliminamos los hosts idos de la lista de usuarios del cliente, para que no eliga a este como host cuando se ha ido
        for (int i = 0; i < hostsGone.Count; i++)
        {
            clientUserList.Remove(hostsGone[i]);
        }

        //Recorremos cada usuario de la lista de la sala y nos quedamos con el de menor id
        if (clientUserList.Count > 0)
        {
            // Starting at int.MaxValue means any qualifying user replaces it on the first
            // comparison.
            int smallest = int.MaxValue;

            foreach (SFSUser user in clientUserList)
            {
                if (user.Id < smallest && !user.Name.Contains("_BOT"))
                {
                    smallest = user.Id;
                    result = user;
                }
            }
        }

        return result;
    }

    public bool AmIHost()
    {
        // False when no host could be elected, for example when only bots remain.
        return host != null ? host.IsItMe : false;
    }

    /// <summary>
    /// Fires after the client logs in again. It rejoins the room captured in Awake; on success the
    /// 5-second stopwatch waits for "recoveryData", and on failure the player is told that
    /// reconnection is impossible.
    /// </summary>
    void SFS_onLogin(object sender, SFSArgs a)
    {
        sfsClient.JoinGame(roomName, (success) =>
        {
            if (success)
            {
                reconnectionTime.Start();
                unableReconnect = false;
                UnityEngine.Debug.Log("Reconectado");
            }
            else
            {
                MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                gameplayLogic.Reconnecting();
                UnityEngine.Debug.Log("No se ha podido reconectar");
                ShowUnableReconnect();
            }
        });
    }

    /// <summary>
    /// The gameplay controller is frozen through Reconnecting before the popup is shown.
    /// </summary>
    void SFS_onConnectionLost(object sender, SFSArgs a)
    {
        gameplayLogic.Reconnecting();
        ShowConnectionLost();
    }

    void ShowConnectionLost()
    {

        // The popup offers only Cancel, which goes back to the menu; setting unableReconnect keeps
        // CreateBot from spawning bots meanwhile.
        unableReconnect = true;

        //Mostramos mensaje de conexión perdida
        MessagePopupBehaviour.instance.Show("crying", Localization.Localize("ConnectionLost"), action =>
            {
                switch (action)
                {
                    case MessagePopupActions.Cancel:
                        //Destruye los popups que haya abiertos y vuelve al menú
                        MenuControllerBehaviour.instance.GoBack();
                        ProgressHUD.instance.Hide();
                        break;
                }

            }, null, "button_cancel", "SandClock-04", null, false, true);

    }

    /// <summary>
    /// Reached from the Update timeout, a failed rejoin and "noRecoveryData"; Accept leaves the
    /// room, deletes the bots, unsubscribes and goes back.
    /// </summary>
    void ShowUnableReconnect()
    {

        unableReconnect = true;

        gameplayLogic.Reconnecting();
        MessagePopupBehaviour.instance.Show("crying", Localization.Localize("ReconexionImposible"), action =>
            {
                switch (action)
                {
                    case MessagePopupActions.Accept:
                        ExitGamePlay();
                        MenuControllerBehaviour.instance.GoBack();
                        break;
                }

            }, "button_accept", null, null, null, false, false);
    }

    /// <summary>
    /// Lowest-id user other than the requester. Unlike FindNewHost it neither skips bots nor
    /// departed hosts, and it returns null when the requester is alone.
    /// </summary>
    User getStatusSender(User requester)
    {
        int smallest = int.MaxValue;
        User result = null;

        foreach (User user in sfsClient.room.UserList)
        {
            if (user.Id != requester.Id)
            {
                if (user.Id < smallest)
                {
                    smallest = user.Id;
                    result = user;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Linear search; i stops advancing once a match is stored, and the loop ends because result is
    /// no longer null. Returns null when no user has that id.
    /// </summary>
    User getUserById(int id)
    {
        User result = null;
        int i = 0;
        List<User> userList = sfsClient.room.UserList;

        while (result == null && i < userList.Count)
        {
            if (userList[i].Id == id)
            {
                result = userList[i];
            }
            else
            {
                i++;
            }
        }

        return result;
    }

    /// <summary>
    /// Mirrors the subscriptions made in Awake, so after ExitGamePlay this controller no longer
    /// reacts to the client.
    /// </summary>
    void ReleaseEventListeners()
    {
        sfsClient.onObjectReceived -= SFS_onObjectReceived;
        sfsClient.onExtensionResponse -= SFS_onExtensionResponse;
        sfsClient.onConnectionLost -= SFS_onConnectionLost;
        sfsClient.onLogin -= SFS_onLogin;
        sfsClient.onUserExitsRoom -= SFS_onUserExitsRoom;
        sfsClient.onUserEntersRoom -= SFS_onUserEntersRoom;
    }

    void SFS_onUserExitsRoom(object sender, SFSArgs a)
    {
        //Reordenamos los VLUA para dar el nuevo host
        host = FindNewHost();

        SFSUser user = (SFSUser)a.args["user"];
        SFSRoom room = (SFSRoom)a.args["room"];

        //Comprobamos que no sea un espectador (tiene un * en el VLUA)
        if (AmIHost() && !user.Name.Contains('*') && room.Name == sfsClient.room.Name && gameplayLogic.GameHasStarted() && !gMenuWaiting.activeSelf)
        {
            //Creamos la instancia para el bot
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The bot takes over the leaver's user variables so that it plays under the same
            // identity; the fifth Initialize argument is true here and false in CreateBot.
            data.Add("id", user.GetVariable("id").GetStringValue());
            data.Add("URLavatar", user.GetVariable("URLavatar").GetStringValue());
            data.Add("userName", user.GetVariable("userName").GetStringValue());
            data.Add("points", user.GetVariable("points").GetIntValue());
            data.Add("country", user.GetVariable("country").GetStringValue());

            //Creamos el bot a partir del servicio que se ha desconectado

            GameObject result = Instantiate(Resources.Load("GamePlay/TrivialBot")) as GameObject;
            if (gameplayMode == "TrivialQuickRoundOnline")
            {
                result.GetComponent<IABot>().Initialize(sfsClient, user.Name, data, false, true);
                result.GetComponent<IABot>().ToRobot();
            }
            else if (gameplayMode == "TrivialClassicOnline")
            {
                result.GetComponent<IABot>().Initialize(sfsClient, user.Name, data, true, true);
                result.GetComponent<IABot>().ToRobot();
            }

            // Recording the name publishes it through the room variable, and keeping the bot in
            // botList lets it be deleted when the player returns or this client exits.
            AddDisconnectedUser(user.Name);
            botList.Add(result);

        }
        else if (AmIHost())
        {
            Logging.Log("Soy host y no se que hacer al irse este usuario....", Logging.Level.Log, Logging.Severity.Info, null);
        }

    }

    /// <summary>
    /// Returns Initialize's result, or false when reconnection has failed or the mode is unknown.
    /// Dictionary.Add throws if dataBot already holds "_myTurn", and the caller's dictionary is
    /// modified.
    /// </summary>
    public bool CreateBot(string userID, Dictionary<string, object> dataBot)
    {
        bool result = false;

        if (!unableReconnect)
        {
            dataBot.Add("_myTurn", turnUser);

            GameObject bot = Instantiate(Resources.Load("GamePlay/TrivialBot")) as GameObject;

            if (gameplayMode == "TrivialQuickRoundOnline")
            {
                result = bot.GetComponent<IABot>().Initialize(sfsClient, userID, dataBot, false, false);
            }
            else if (gameplayMode == "TrivialClassicOnline")
            {
                result = bot.GetComponent<IABot>().Initialize(sfsClient, userID, dataBot, true, false);
            }

            // The bot is tracked whatever Initialize returned, so ExitGamePlay deletes it too.
            botList.Add(bot);
        }

        return result;
    }

    void SFS_onUserEntersRoom(object sender, SFSArgs a)
    {
        User user = (User)a.args["user"];

        //Si el host volvió
        if (hostsGone.Contains((SFSUser)a.args["user"]))
        {
            hostsGone.Remove((SFSUser)a.args["user"]);
        }
        RemoveDisconnectedUser(user.Name);

        // The newcomer gets this client's hostsGone list, which replaces its own in
        // SFS_onObjectReceived, so its election agrees with the clients already present.
        SFSObject data = new SFSObject();
        data.PutClass("hostsGone", hostsGone);
        sfsClient.Send(data, (SFSUser)a.args["user"]);
        // Re-elected after the list changes, since a returning user with a lower id may take the
        // host role back.
        host = FindNewHost();

        //Comprobamos si es un usuario que antes estubo en la partida
        int i = 0;
        bool wasInGame = false;

        while (!wasInGame & i < disconnectedUsers.Count())
        {
            if (disconnectedUsers[i] == user.Name)
            {
                wasInGame = true;
            }
            i++;
        }

        //Si era un usuario que estuvo en la partida y el host sabe que un bot a estado usurpando sus turnos, que lo elimine
        if (wasInGame && AmIHost())
        {
            i = 0;
            while (i < botList.Count())
            {
                if (botList[i].GetComponent<IABot>().GetUserId() == user.Name)
                {
                    botList[i].GetComponent<IABot>().DeleteBot();
                    botList.Remove(botList[i]);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Scans the participant arrays for the turn; the last match wins, and the localized waiting
    /// text is returned before "participants" arrives or when no participant has that turn.
    /// </summary>
    public string GetNickForTurn(int turn)
    {
        string result = Localization.Localize("TriviaWaiting");
        if (turnos != null)
        {
            for (int i = 0; i < turnos.Count(); i++)
            {
                if (turn == turnos[i])
                {
                    result = sentNames[i];
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the turn as text, or "0" when the nick is absent or no participant list exists yet.
    /// </summary>
    public string GetTurnForNick(string nickSearch)
    {
        string result = string.Empty;
        if (sentNames != null)
        {
            for (int i = 0; i < sentNames.Count(); i++)
            {
                if (nickSearch == sentNames[i])
                {
                    result = turnos[i].ToString();
                }
            }
        }
        if (result == string.Empty)
        {
            result = "0";
        }
        return result;
    }

    /// <summary>
    /// Falls back to the local account's UserName when no participant has the turn.
    /// </summary>
    public string GetUrlAvatarForTurn(int turn)
    {
        string result = Account.instance.UserName;
        if (turnos != null)
        {
            for (int i = 0; i < turnos.Count(); i++)
            {
                if (turn == turnos[i])
                {
                    result = avatars[i];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Falls back to the local account's flag URL when no participant has the turn.
    /// </summary>
    public string GetUrlFlagForTurn(int turn)
    {
        string result = Account.instance.FlagURL;
        if (turnos != null)
        {
            for (int i = 0; i < turnos.Count(); i++)
            {
                if (turn == turnos[i])
                {
                    result = flags[i];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Only the Cancel button (the localized "Salir" key) leaves the match; the other button just
    /// closes the popup.
    /// </summary>
    public void ShowExitPopup()
    {
        MessagePopupBehaviour.instance.Show("crying", Localization.Localize("quit_game"), action =>
            {
                switch (action)
                {
                    case MessagePopupActions.Cancel:
                        ExitGamePlay();
                        MenuControllerBehaviour.instance.UnregisterEscapeAction();
                        MenuControllerBehaviour.instance.HideAllPopups();
                        MenuControllerBehaviour.instance.GoBack();
                        break;
                }

            }, Localization.Localize("Jugar"), Localization.Localize("Salir"), null, null, true, false);
    }

    /// <summary>
    /// Same popup, but after leaving it calls onDone, which may be null, instead of hiding popups
    /// and going back.
    /// </summary>
    public void ShowExitPopup(Action onDone)
    {
        MessagePopupBehaviour.instance.Show("crying", Localization.Localize("quit_game"), action =>
            {

                switch (action)
                {
                    case MessagePopupActions.Cancel:
                        ExitGamePlay();
                        MenuControllerBehaviour.instance.UnregisterEscapeAction();
                        if (onDone != null)
                        {
                            onDone();
                        }
                        break;
                }

            }, Localization.Localize("Jugar"), Localization.Localize("Salir"), null, null, true, false);
    }

    public void ExitGamePlay()
    {
        // Drops the "competition" flag from the game configuration, so it does not carry over to
        // the next match.
        if (Config.instance.configureGamePlay.ContainsKey("competition"))
        {
            Config.instance.configureGamePlay.Remove("competition");
        }

        // Iterates backwards so that removing an entry does not shift the ones not yet visited.
        for (int i = botList.Count() - 1; i >= 0; i--)
        {
            botList[i].GetComponent<IABot>().DeleteBot();
            botList.Remove(botList[i]);
        }

        UnityEngine.Debug.Log("Desconectando...");

        //Cojo un lazy de que no esté a medias de una partida (no puedo saber si está o no por algún fallo de servidor grave)
        if (sfsClient != null && sfsClient.room != null && sfsClient.room.Name == roomName)
        {
            sfsClient.JoinLobby(null);
        }

        // After this, server events no longer reach this controller; calling ExitGamePlay again
        // only repeats the harmless unsubscription.
        ReleaseEventListeners();
    }

    /// <summary>
    /// Asks the "removeData" extension to drop this player's data for the room, and makes each bot
    /// do the same.
    /// </summary>
    void RemoveData()
    {
        SFSObject data = new SFSObject();
        sfsClient.CallExtension("removeData", data, roomName);

        for (int i = 0; i < botList.Count; i++)
        {
            botList[i].GetComponent<IABot>().ExitWaitingAndRemoveData();
        }
    }

    /// <summary>
    /// The answer arrives as "recoverTime" and is applied by UpdateTurnTime.
    /// </summary>
    void GetTurnTime()
    {
        SFSObject turn = new SFSObject();
        turn.PutUtfString("requestTimeAndTurn", string.Empty);
        sfsClient.CallExtension("turn", turn, roomName);
    }

    void OnApplicationPause(bool pause)
    {

        // Pausing the app while still waiting for a game that has not started withdraws the player
        // completely and goes back.
        if (gMenuWaiting.activeSelf && !gameplayLogic.GameHasStarted() && pause)
        {
            ExitWaiting();
            RemoveData();
            ExitGamePlay();
            MenuControllerBehaviour.instance.GoBack();
        }

        // On resume in a running classic game, the turn and its timer are fetched again, since
        // they kept running on the server during the pause.
        if (gameplayLogic.GameHasStarted() && !pause && gameplayMode == "TrivialClassicOnline")
        {
            GetTurnTime();
        }

    }

    void OnApplicationQuit()
    {
        // Unlike the pause handler, either condition is enough here to withdraw from the waiting
        // list before leaving.
        if (gMenuWaiting.activeSelf || !gameplayLogic.GameHasStarted())
        {
            ExitWaiting();
            RemoveData();
        }
        ExitGamePlay();
        MenuControllerBehaviour.instance.GoBack();

    }

    /// <summary>
    /// Marks this player ready ("wait" true) and sends a countdown from every bot this client runs;
    /// ExitWaiting sends "wait" false.
    /// </summary>
    public void RequestActivateCountDown()
    {
        SFSObject helper = new SFSObject();
        helper = new SFSObject();
        helper.PutBool("wait", true);
        sfsClient.CallExtension("readyRequest", helper, roomName);
        for (int i = 0; i < botList.Count(); i++)
        {
            botList[i].GetComponent<IABot>().SendCountDown();
        }
    }

    public void ExitWaiting()
    {
        SFSObject helper = new SFSObject();
        helper = new SFSObject();
        helper.PutBool("wait", false);
        sfsClient.CallExtension("readyRequest", helper, roomName);
    }

    /// <summary>
    /// The UTF-32 round trip leaves well-formed text unchanged and turns unpaired surrogates into
    /// replacement characters. The object is sent without a target user, and receivers handle the
    /// "question" key through SetQuestion.
    /// </summary>
    public void SendQuestion(Question a)
    {
        SFSObject data = new SFSObject();
        string question = a.Encode();
        byte[] aux = System.Text.Encoding.UTF32.GetBytes(question);
        question = System.Text.Encoding.UTF32.GetString(aux);

        data.PutUtfString("question", question);
        sfsClient.Send(data);
    }

    /// <summary>
    /// Answers the server's "getQuestion" by drawing a question from RandomQuestion and handing it
    /// to the "questionHandler" extension; "questionSet" replies are displayed through SetQuestion.
    /// </summary>
    void SendQuestionToServer()
    {
        Question actQuestion = new Question();
        actQuestion.SetQuestion(gMenuPlaying.GetComponent<RandomQuestion>().NewQuestionBot());

        string question = actQuestion.Encode();
        byte[] aux = System.Text.Encoding.UTF32.GetBytes(question);
        question = System.Text.Encoding.UTF32.GetString(aux);
        SFSObject data = new SFSObject();
        data.PutUtfString("question", question);
        sfsClient.CallExtension("questionHandler", data, roomName);
    }

    /// <summary>
    /// The decoded question is removed from the local pool by name before it is shown, so this
    /// client will not draw it again.
    /// </summary>
    void SetQuestion(string questionString)
    {
        Question questionAux = gMenuPlaying.GetComponent<RandomQuestion>().Decode(questionString);
        gMenuPlaying.GetComponent<RandomQuestion>().DeleteQuestion(questionAux.GetName());
        gameplayLogic.UpdateQuestion(questionAux);
    }

    /// <summary>
    /// Sends the same empty "finishround" call as FinishClassicRound.
    /// </summary>
    public void FinishQuickRound()
    {
        SFSObject helper = new SFSObject();
        helper = new SFSObject();
        sfsClient.CallExtension("finishround", helper, roomName);
    }

    /// <summary>
    /// Sent after "init". In classic mode both times come from ClassicTrivial's stopwatches; in
    /// quick mode the statue time stays 0 and the response time is the controller's time used for
    /// correct answers.
    /// </summary>
    public void SendGameStatus()
    {
        UnityEngine.Debug.Log("Send GameStatus");
        SFSObject msg = new SFSObject();
        msg.PutUtfString("game_status", string.Empty);
        msg.PutIntArray("_suceed", responseManager.GetComponent<ResponsesManager>().consecutiveSuceed);
        msg.PutIntArray("_failed", responseManager.GetComponent<ResponsesManager>().counterFailed);
        float time_statue = 0f;
        float time_resp = 0f;
        if (gameplayMode == "TrivialClassicOnline")
        {
            time_statue = gMenuPlaying.GetComponent<ClassicTrivial>().watchStatues.Elapsed.Seconds;
            time_resp = gMenuPlaying.GetComponent<ClassicTrivial>().watchReponses.Elapsed.Seconds;
        }

        else
        {
            time_resp = gMenuPlaying.GetComponent<TrivialQuickRoundController>().timeUsedForSuceeds;
        }
        msg.PutFloat("time_response", time_resp);
        msg.PutFloat("time_response_statue", time_statue);
        msg.PutIntArray("categoriesAchieved", responseManager.GetComponent<ResponsesManager>().figuresAchieved);
        msg.PutInt("_myTurn", gameplayLogic.GetMyTurn());
        msg.PutInt("_maxPlayers", maxPlayers);

        msg.PutUtfString("_nickName", Account.instance.UserName);
        msg.PutUtfString("URLavatar", Account.instance.AvatarURL);
        msg.PutInt("points", Account.instance.Points);
        sfsClient.CallExtension("game_status", msg, roomName);
    }

    public void FinishClassicRound()
    {
        SFSObject helper = new SFSObject();
        sfsClient.CallExtension("finishround", helper, roomName);
    }

    /// <summary>
    /// Turn changes go through the "turn" extension, with "turnpass", "finishturn" or
    /// "requestTimeAndTurn" selecting the action.
    /// </summary>
    public void TurnPass()
    {

        SFSObject helper = new SFSObject();
        helper.PutUtfString("turnpass", string.Empty);
        sfsClient.CallExtension("turn", helper, roomName);
    }

    public void FinishTurn(int selected)
    {
        SFSObject helper = new SFSObject();
        helper.PutInt("finishturn", selected);
        sfsClient.CallExtension("turn", helper, roomName);
    }

    public void SendTurnAction(string type, string text)
    {
        SFSObject helper = new SFSObject();
        helper.PutUtfString("turnaction", string.Empty);
        helper.PutUtfString("type", type);

        // Ordinary actions carry the caller's text unchanged.
        if (type != "spy")
        {
            helper.PutUtfString("text", text);
        }
        else
        {
            // For "spy", text is a 1-based position into playersData's enumeration order; for
            // example "2" picks the second entry's "_nickName". int.Parse throws on non-numeric
            // text, and "NotAvaliable" remains when no entry matches or the nick is missing.
            string textAndName = string.Empty;
            string spyName = "NotAvaliable";
            int positionPlayer = 1;

            foreach (KeyValuePair<string, Dictionary<string, object>> userInfo in playersData)
            {
                if (positionPlayer == int.Parse(text))
                {
                    Dictionary<string, object> auxData = userInfo.Value;
                    object auxUserName = null;

                    auxData.TryGetValue("_nickName", out auxUserName);

                    if (auxUserName != null)
                    {
                        spyName = (string)auxUserName;
                    }
                }
                positionPlayer += 1;
            }

            textAndName = "Uso Espia con " + spyName;
            helper.PutUtfString("text", textAndName);
            // Resets the answer counter, so the spy answers that follow fill rows from 1 upwards.
            spyReponseRecieved = 0;
        }
        sfsClient.Send(helper);
    }

    public void ProcessDataUserClassic()
    {
        ShowResults();
    }

    public void ProcessDataUserQuick()
    {
        ShowResults();
    }

    /// <summary>
    /// "statues" is optional; without it resultStatues keeps whatever it held before, and classic
    /// ShowResults reads it.
    /// </summary>
    void SaveResults(SFSObject data)
    {
        //Guardamos los resultados en en variables para luego mostrarlos
        resultsNicks = data.GetUtfStringArray("nicks");
        resultRight = data.GetIntArray("rights");
        resultFail = data.GetIntArray("fails");

        if (data.ContainsKey("statues"))
        {
            resultStatues = data.GetIntArray("statues");
        }


    }

    /// <summary>
    /// Rows are found by name with GameObject.Find, which sees only active objects, so the results
    /// screen must be shown first. Example: nicks ["nickA", "nickB"] write "1 - nickA" into
    /// labelPlayer1 and "2 - nickB" into labelPlayer2.
    /// </summary>
    void ShowResults()
    {
        //Mostramos jugaodres
        Logging.Log("Va a mostrar resultados", Logging.Level.Log, Logging.Severity.Info, null);
        for (int i = 0; i < resultsNicks.Length; i++)
        {
            int finalI = i + 1;

            GameObject.Find("labelPlayer" + finalI).GetComponent<UILabel>().text = finalI + " - " + resultsNicks[i];
            GameObject.Find("labelSuceed" + finalI).GetComponent<UILabel>().text = resultRight[i].ToString();
            GameObject.Find("labelFail" + finalI).GetComponent<UILabel>().text = resultFail[i].ToString();

            if (gameplayMode == "TrivialClassicOnline")
            {
                GameObject.Find("labelFigure" + finalI).GetComponent<UILabel>().text = resultStatues[i].ToString();
            }


        }
    }

    public void ResetPlayers()
    {
        gMenuWaiting.GetComponent<WaitingScreenController>().DesactivateCount();
    }

    /// <summary>
    /// The statue is announced to peers first and the turn is passed afterwards.
    /// </summary>
    public void SendWinStatue(int fig)
    {
        SFSObject helper = new SFSObject();
        helper.PutInt("achievedStatue", fig);
        sfsClient.Send(helper);
        TurnPass();
    }

    /*Devuelve un countUser por si no me ha dado tiempo a cargar el sfsClient de ninguna manera.*/
    public int GetPlayersInRoom()
    {
        int countUser = sfsClient.room == null ? 0 : sfsClient.room.UserCount;

        return countUser;
    }

    public int GetMaxPlayersInRoom()
    {
        return maxPlayers;
    }

    /// <summary>
    /// Returns the 1-based rank of the local account in the last results, or -1 when it is absent.
    /// </summary>
    public int GetMyPosition()
    {

        int result = -1;

        for (int i = 0; i < resultsNicks.Length; i++)
        {
            if (resultsNicks[i] == Account.instance.UserName)
            {
                result = i + 1;
            }

        }

        return result;
    }

    /// <summary>
    /// Publishes two room variables literally named "Name" and "Value" holding the arguments, so
    /// each call replaces the pair written by the previous one.
    /// </summary>
    void AddRoomVariable(string name, string value)
    {

        List<Sfs2X.Entities.Variables.SFSRoomVariable> vars = new List<Sfs2X.Entities.Variables.SFSRoomVariable>();

        vars.Add(new Sfs2X.Entities.Variables.SFSRoomVariable("Name", name));
        vars.Add(new Sfs2X.Entities.Variables.SFSRoomVariable("Value", value));

        sfsClient.SetRoomVariables(vars);

    }

    /// <summary>
    /// The name is appended even if already present. The joined form ends with a separator: ["p1",
    /// "p2"] becomes "p1;p2;".
    /// </summary>
    public void AddDisconnectedUser(string user)
    {
        //Primero lo guardamos
        disconnectedUsers.Add(user);

        //Después lo montamos en la variable del SFS y se la mandamos
        string nicks = string.Empty;
        foreach (string u in disconnectedUsers)
        {
            nicks += u + ";"; //Añadimos ; para separar
        }
        AddRoomVariable("disconnectedPlayers", nicks);
    }

    /// <summary>
    /// List.Remove drops only the first occurrence and does nothing when the name is absent; the
    /// variable is republished either way.
    /// </summary>
    public void RemoveDisconnectedUser(string user)
    {
        //Primero lo quitamos
        disconnectedUsers.Remove(user);

        //Después lo montamos en la variable del SFS y se la mandamos
        string nicks = string.Empty;
        foreach (string u in disconnectedUsers)
        {
            nicks += u + ";";
        }
        AddRoomVariable("disconnectedPlayers", nicks);
    }

    /// <summary>
    /// Handles "init": stores the assigned turn in both the controller and myTurn, updates
    /// maxPlayers, then reports this client's status back to the server.
    /// </summary>
    void InitRecieved(SFSObject obj)
    {

        if (obj.ContainsKey("user_turn"))
        {
            gameplayLogic.SetTurn(obj.GetInt("user_turn"));
            myTurn = obj.GetInt("user_turn");
        }

        if (obj.ContainsKey("maxPlayers"))
        {
            maxPlayers = obj.GetInt("maxPlayers");
        }

        SendGameStatus();
    }

    /// <summary>
    /// Returns default(ColorUserInfo) when absent, whose turn and position are 0, not the -1 set by
    /// the three-argument constructor.
    /// </summary>
    ColorUserInfo GetMyColorInfo()
    {
        for (int i = 0; i < listColorUserInfo.Count; i++)
        {
            if (listColorUserInfo[i].infoNick == Account.instance.UserName)
            {
                return listColorUserInfo[i];
            }
        }
        return new ColorUserInfo();
    }

    public void NotifyGameStart()
    {
        SFSObject helper = new SFSObject();
        sfsClient.CallExtension("notifyGameStart", helper, roomName);
    }

    /// <summary>
    /// Acts once: the first time the backend reports CONNECTED, it unsubscribes itself, clears guid
    /// and notifies the game start. It reads backend.State rather than the state argument.
    /// </summary>
    void OnBackendStateChange(Backend backend, Backend.BackendState state)
    {
        if (backend.State == Backend.BackendState.CONNECTED)
        {
            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
            Backend.onBackendStateChange -= OnBackendStateChange;
            guid = string.Empty;
            NotifyGameStart();
        }
    }

    /// <summary>
    /// The client outlives this scene, so without these removals its events would keep calling into
    /// a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        sfsClient.onObjectReceived -= SFS_onObjectReceived;
        sfsClient.onExtensionResponse -= SFS_onExtensionResponse;
        sfsClient.onConnectionLost -= SFS_onConnectionLost;
        sfsClient.onLogin -= SFS_onLogin;
        sfsClient.onUserExitsRoom -= SFS_onUserExitsRoom;
        sfsClient.onUserEntersRoom -= SFS_onUserEntersRoom;
    }

    /// <summary>
    /// A value type, so list entries are copies; UpdateListColorUserInfo replaces an entry instead
    /// of editing it in place. position is the 1-based panel index and is set only in classic mode.
    /// </summary>
    private struct ColorUserInfo
    {
        public string infoColor;
        public string infoNick;
        public string infoAvatar;
        public int turn;
        public int position;

        public ColorUserInfo(string c, string n, string a)
        {
            turn = -1;
            position = -1;
            infoColor = c;
            infoNick = n;
            infoAvatar = a;
        }

    }

    /// <summary>
    /// flags and levels are indexed by turn and hold one entry per player of the room (four in a
    /// classic room, eight in a quick one). The other arrays are indexed by participant.
    /// </summary>
    void SaveInfoRound(SFSObject data)
    {
        turnos = data.GetIntArray("turns");
        sentNames = data.GetUtfStringArray("nicks");
        avatars = data.GetUtfStringArray("avatars");
        CharacterTrivial[] persons = new CharacterTrivial[turnos.Count()];
        for (int i = 0; i < turnos.Count(); i++)
        {
            // A participant's turn value indexes flags and levels, so each turn must be below the
            // maxPlayers used in Awake; with 4 slots, turn 4 throws IndexOutOfRangeException. In
            // quick mode those slots are never filled and stay null.
            int pos = turnos[i];
            CharacterTrivial person = new CharacterTrivial(turnos[i], levels[pos], sentNames[i], avatars[i], flags[pos]);
            persons[i] = person;
        }
        gameplayLogic.SetNickLabels(persons);
    }

    void UpdateScores(SFSObject data)
    {
        SFSArray rights = data.GetSFSArray("rights") as SFSArray;
        int[] failed = data.GetIntArray("fails");
        int[] turnosNumbers = data.GetIntArray("turns");
        string[] nicksArray = data.GetUtfStringArray("nicks");

        // In classic mode, each row's score is the sum of the per-category right counts, and each
        // category's figure fill is that count divided by the successes needed to win; 3 rights
        // with 5 needed gives 0.6.
        if (gameplayMode == "TrivialClassicOnline")
        {
            for (int i = 0; i < nicksArray.Count(); i++)
            {
                string nick = nicksArray[i];
                int currentFailed = failed[i];
                int actualTurno = turnosNumbers[i];
                int accRight = 0;

                int[] counts = new int[gMenuPlaying.GetComponent<ResponsesManager>().categories.Length];
                List<int> countAchieved = new List<int>(rights.GetIntArray(i));
                for (int j = 0; j < countAchieved.Count(); j++)
                {
                    accRight += countAchieved[j];
                }
                float[] amounts = new float[gMenuPlaying.GetComponent<ResponsesManager>().categories.Length];

                for (int j = 0; j < countAchieved.Count(); j++)
                {
                    amounts[j] = (float)countAchieved[j] / (float)gameplayLogic.GetNumberSuccessForWin();
                }
                // Score rows are 1-based, in the order the server listed the nicks.
                scorePanel.GetComponent<TrivialClassicResults>().SetPlayer(i + 1, nick, accRight, currentFailed);
                gMenuPlaying.GetComponent<ClassicTrivial>().FigureUpdate(amounts, actualTurno);

            }
        }
        else
        {
            // In quick mode only the local player's 1-based rank is shown, or 0 when its nick is
            // not in the list.
            int iCount = 0;
            for (int i = 0; i < nicksArray.Count(); i++)
            {
                if (nicksArray[i] == Account.instance.UserName)
                {
                    iCount = i + 1;
                    break;
                }
            }
            nPos.GetComponent<UILabel>().text = iCount.ToString();
        }

    }

    void UpdateListColorUserInfo(ColorUserInfo userData)
    {
        // Removing by nick and then appending moves the updated player to the end while keeping
        // one entry per nick.
        for (int i = 0; i < listColorUserInfo.Count; i++)
        {
            if (listColorUserInfo[i].infoNick == userData.infoNick)
            {
                listColorUserInfo.RemoveAt(i);
                break;
            }
        }

        listColorUserInfo.Add(userData);


        // While the play screen is visible, every player's border is repainted from the whole
        // list, so a colour received before the panels existed is applied later.
        if (gMenuPlaying.activeSelf)
        {
            for (int i = 0; i < listColorUserInfo.Count; i++)
            {
                ColorUserInfo colourUser = listColorUserInfo[i];
                string panelPosition = colourUser.position.ToString();

                GameObject borderColor = null;
                // A missing panel, such as "panelPlayer-1" for a player with no classic position,
                // makes the chained lookup throw; the catch leaves borderColor null and that
                // player is skipped.
                try
                {
                    borderColor = (gMenuPlaying.transform.FindChild("panelPlayer" + panelPosition).transform.FindChild("borderColorPanel")).gameObject;
                }
                catch
                {
                    //No hacemos nada
                }
                if (borderColor != null)
                {
                    UITexture texturaBorderColor = borderColor.GetComponent<UITexture>();
                    // Colours travel as hex ARGB strings.
                    texturaBorderColor.color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(listColorUserInfo[i].infoColor);
                }
            }
        }


    }

    /// <summary>
    /// Returns a default entry, with null strings and zeros, when no player has that nick.
    /// </summary>
    ColorUserInfo GetUserData(string searchedNick)
    {
        ColorUserInfo result = new ColorUserInfo();

        for (int i = 0; i < listColorUserInfo.Count; i++)
        {
            if (listColorUserInfo[i].infoNick == searchedNick)
            {
                result = listColorUserInfo[i];
                break;
            }
        }

        return result;
    }

    public float GetRatioHumans()
    {
        return humanRatio;
    }

    /// <summary>
    /// Bonus and ten-in-a-row notices go to peers, and receivers apply them only while
    /// ClassicTrivial is enabled.
    /// </summary>
    public void SendBonus(int turn)
    {
        SFSObject helper = new SFSObject();
        helper.PutInt("bonus", turn);
        sfsClient.Send(helper);
    }

    public void SendTenConsecutive(int turn)
    {
        SFSObject helper = new SFSObject();
        helper.PutInt("tenConsecutive", turn);
        sfsClient.Send(helper);
    }

    public bool IsConnected()
    {
        return sfsClient.IsConnected;
    }

    /// <summary>
    /// Returns an empty string when the room has no such variable.
    /// </summary>
    public string GetRoomVariable(string variable)
    {
        string result = string.Empty;

        if (sfsClient.room.ContainsVariable(variable))
        {
            result = sfsClient.room.GetVariable(variable).GetStringValue();
        }

        return result;
    }

    public void CallExtension(string cmd, SFSObject data)
    {
        sfsClient.CallExtension(cmd, data, roomName);
    }

    /// <summary>
    /// Handles messages sent directly between clients. One object may carry several keys and each
    /// is checked on its own; messages without a known sender, or arriving while disconnected, are
    /// ignored.
    /// </summary>
    void SFS_onObjectReceived(object sender, SFSArgs a)
    {

        object o = null;
        SFSObject arrived = (SFSObject)a.args["obj"];
        SFSUser userSender = (SFSUser)a.args["sender"];

        if (userSender != null && IsConnected())
        {
            if (arrived.ContainsKey("ping"))
            {
                // The reply goes back to the pinging user only, which resets that user's timeout.
                SFSObject helper = new SFSObject();
                helper.PutUtfString("pingResponse", string.Empty);
                sfsClient.Send(helper, userSender);
            }

            if (arrived.ContainsKey("pingResponse"))
            {
                pingTimeOutTimer = pingTimeOut;
                pingSent = false;
            }

            if (arrived.ContainsKey("hostsGone"))
            {
                // The sender's list replaces this client's list wholesale; the host is not
                // re-elected here, so the new list takes effect at the next FindNewHost call.
                hostsGone = (List<SFSUser>)(arrived.GetClass("hostsGone"));
            }

            if (arrived.ContainsKey("question"))
            {
                SetQuestion(arrived.GetUtfString("question"));
            }

            if (arrived.ContainsKey("turnaction"))
            {
                string text = arrived.GetUtfString("text");
                string type = arrived.GetUtfString("type");
                Dictionary<string, object> returnObject = null;

                if (userSender != null)
                {
                    // The action is shown against the turn stored in the sender's colour entry; a
                    // sender with no entry shows nothing.
                    for (int i = 0; i < listColorUserInfo.Count; i++)
                    {
                        if (listColorUserInfo[i].infoNick == userSender.GetVariable("userName").GetStringValue())
                        {
                            gameplayLogic.SetActionMessage(type, text, listColorUserInfo[i].turn);
                        }
                    }
                }
            }

            if (arrived.ContainsKey("spyActive"))
            {
                RecieveSpy(userSender, arrived);
            }

            if (arrived.ContainsKey("spyResponse"))
            {
                RecieveSpyResponse(userSender, arrived);
            }

            if (arrived.ContainsKey("bonus"))
            {
                int turn = arrived.GetInt("bonus");
                // Bonuses and ten-in-a-row notices count only while ClassicTrivial is enabled,
                // that is, during a classic game.
                if (gMenuPlaying.GetComponent<ClassicTrivial>().enabled)
                {
                    gMenuPlaying.GetComponent<ClassicTrivial>().SetBonus(turn);
                }
            }

            if (arrived.ContainsKey("tenConsecutive"))
            {
                int turn = arrived.GetInt("tenConsecutive");
                if (gMenuPlaying.GetComponent<ClassicTrivial>().enabled)
                {
                    gMenuPlaying.GetComponent<ClassicTrivial>().SetTenQuestions(turn);
                }
            }
        }
        

    }

    public void ChangeColor(string avaliableColour)
    {
        SFSObject msg = new SFSObject();
        msg.PutUtfString("changeColor", avaliableColour);
        sfsClient.CallExtension("colors", msg, roomName);
    }

    /// <summary>
    /// Spy notices from this client's own sends are ignored.
    /// </summary>
    void RecieveSpy(SFSUser user, SFSObject obj)
    {
        if (!user.IsItMe)
        {
            gameplayLogic.SpyRecieved();
        }
    }

    /// <summary>
    /// Announces the spy, then returns the avatars entries among the first maxPlayers - 1 whose
    /// value differs from the account user name, packed from index 0; slots left unfilled stay
    /// null.
    /// </summary>
    public string[] SendSpy()
    {
        SFSObject helper = new SFSObject();
        helper.PutUtfString("spyActive", string.Empty);
        sfsClient.Send(helper);

        string[] finalString = new string[maxPlayers - 1];
        int j = 0;
        for (int i = 0; i < maxPlayers - 1; i++)
        {
            if (avatars[i] != Account.instance.UserName)
            {
                finalString[j] = avatars[i];
                j += 1;
            }

        }
        return finalString;
    }

    public void SendSpyResponse(int response)
    {
        SFSObject helper = new SFSObject();
        helper.PutInt("spyResponse", response);
        helper.PutUtfString("userNick", Account.instance.UserName);
        sfsClient.Send(helper);
    }

    /// <summary>
    /// Each foreign answer advances the counter, so the Nth answer fills row N no matter who sent
    /// it; matching the sender's nick only decides whether a row is written.
    /// </summary>
    void RecieveSpyResponse(SFSUser user, SFSObject obj)
    {
        if (!user.IsItMe)
        {
            spyReponseRecieved += 1;

            if (obj.ContainsKey("spyResponse"))
            {
                int spyResponse = obj.GetInt("spyResponse");

                //Here we compare the user response to the nick to put in the correct row.
                for (int i = 0; i < sentNames.Count(); i++)
                {
                    if (user.GetVariable("userName").GetStringValue() == sentNames[i])
                    {
                        //Now we change to active the buuton
                        try
                        {
                            // A missing row label throws; the catch skips it and moves on to the
                            // answer letter.
                            GameObject.Find("statusPlayer" + spyReponseRecieved.ToString()).GetComponent<UILabel>().text = "Espiar";
                            GameObject.Find("statusPlayer" + spyReponseRecieved.ToString()).GetComponent<UILabel>().color = colorTextSpy;
                        }
                        catch
                        {
                            //do nothing
                        }

                        string responseString = string.Empty;
                        // Answers 1 to 4 map to the letters A to D; any other value leaves the
                        // text empty.
                        switch (spyResponse)
                        {
                            case 1:
                                responseString = "A";
                                break;
                            case 2:
                                responseString = "B";
                                break;
                            case 3:
                                responseString = "C";
                                break;
                            case 4:
                                responseString = "D";
                                break;
                        }

                        try
                        {
                            GameObject.Find("responsePlayer" + spyReponseRecieved.ToString()).GetComponent<UILabel>().text = responseString;
                            // The letter is written while the label stays disabled.
                            GameObject.Find("responsePlayer" + spyReponseRecieved.ToString()).GetComponent<UILabel>().enabled = false;
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles server extension replies by command name; unknown commands are ignored.
    /// </summary>
    void SFS_onExtensionResponse(object sender, SFSArgs a)
    {
        string cmd = (string)a.args["cmd"];
        SFSObject obj = (SFSObject)a.args["params"];

        switch (cmd)
        {
            case "startgame":
                // The match starts at turn 0 once the waiting screen's countdown is activated.
                gameGuid = obj.GetUtfString("startgame");
                gMenuWaiting.GetComponent<WaitingScreenController>().ActivateCount();
                gameplayLogic.SetActualTurn(0);
                break;
            case "newGUID":
                gameGuid = obj.GetUtfString("GUID");
                break;
            case "participants":
                gMenuWaiting.GetComponent<WaitingScreenController>().EnterToGame();
                SaveInfoRound(obj);
                break;
            case "init":
                InitRecieved(obj);
                break;
            case "newTurn":
                int turn = obj.GetInt("turn");
                // The new turn is set before PassTurnResponse runs, so that handler sees the
                // updated turn.
                gameplayLogic.SetActualTurn(obj.GetInt("turn"));
                gameplayLogic.PassTurnResponse();
                break;
            case "finishTurn":
                gameplayLogic.FinishTurnResponse();
                break;
            case "endRound":
                // Results are only stored here; they are drawn later by ProcessDataUserClassic or
                // ProcessDataUserQuick.
                SaveResults(obj);
                gameplayLogic.StopGame();
                break;
            case "colors":
                string colour = obj.GetUtfString("change_color");
                string nick = obj.GetUtfString("nick_color");
                string avatar = obj.GetUtfString("avatar");
                int playerTurn = obj.GetInt("turn");
                ColorUserInfo colourUserInfo = new ColorUserInfo(colour, nick, avatar);
                colourUserInfo.turn = playerTurn;
                // Only the classic board has player panels, so in quick mode position keeps the
                // constructor's -1.
                if (gameplayMode == "TrivialClassicOnline")
                {
                    colourUserInfo.position = gMenuPlaying.GetComponent<ClassicTrivial>().CalculatePosPlayer(playerTurn) + 1;
                }

                UpdateListColorUserInfo(colourUserInfo);

                if (gMenuWaiting.activeSelf && gameplayMode == "TrivialClassicOnline")
                {
                    gMenuWaiting.GetComponent<WaitingScreenController>().ChangeColorUser(nick, colour);
                }
                break;
            case "classificationStatus":
                UpdateScores(obj);
                break;
            case "recoveryData":
                RecievesRecoveryData(obj);
                break;
            case "noRecoveryData":
                RecievesNoRecoveryData();
                break;
            case "addPlayer":
                RecievesReadyPlayer(obj);
                break;
            case "ping":
                // Server pings are answered through the "pingHandler" extension, separately from
                // the peer-to-peer host ping.
                PingResponse();
                break;
            case "ratioHuman":
                humanRatio = obj.GetFloat("ratio");
                break;
            case "getQuestion":
                SendQuestionToServer();
                break;
	    case "questionSet":
		SetQuestion(obj.GetUtfString("question"));
		break;
            case "recoverTime":
		UpdateTurnTime(obj);
                break;
        }
    }

    /// <summary>
    /// Restores the current turn and how long it has already run, after a pause or a reconnection.
    /// </summary>
    void UpdateTurnTime(SFSObject data)
    {
        gMenuPlaying.GetComponent<ClassicTrivial>().RecoverActualTurn(data.GetInt("actualTurn"));
	    gMenuPlaying.GetComponent<ClassicTrivial>().SetTimeTurnEllapse(data.GetLong("elapsedTime"));
    }

    void PingResponse()
    {
        SFSObject helper = new SFSObject();
        helper.PutUtfString("pingResponse", string.Empty);
        sfsClient.CallExtension("pingHandler", helper, roomName);
    }

    /// <summary>
    /// "waitStatus" true adds a player to the waiting screen and false removes that player by nick.
    /// </summary>
    void RecievesReadyPlayer(SFSObject data)
    {
        if (data.GetBool("waitStatus"))
        {
            if (gameplayMode == "TrivialClassicOnline")
            {
                ColorUserInfo userColorInfo = new ColorUserInfo(data.GetUtfString("color"), data.GetUtfString("nickName"), data.GetUtfString("avatar"));
                userColorInfo.turn = data.GetInt("turn");
                userColorInfo.position = gMenuPlaying.GetComponent<ClassicTrivial>().CalculatePosPlayer(data.GetInt("turn")) + 1;
                UpdateListColorUserInfo(userColorInfo);

                // Adopts this client's turn from its own entry only while no turn has been
                // assigned yet.
                if (myTurn < 0 && userColorInfo.infoNick == Account.instance.UserName)
                {
                    myTurn = userColorInfo.turn;
                    gameplayLogic.SetTurn(myTurn);
                }

                gMenuWaiting.GetComponent<WaitingScreenController>().AddPlayers(data.GetUtfString("nickName"), data.GetUtfString("color"), data.GetUtfString("avatar"));

                // Flag and level are stored by turn number for SaveInfoRound; the level is
                // formatted with no decimal places.
                string country = data.GetUtfString("country");
                int turn = data.GetInt("turn");
                flags[turn] = Account.GetFlagUrl(country);
                int xp = data.GetInt("userXP");
                string level = Account.instance.GetLevel(xp).ToString("F0");
                levels[turn] = level;
            }
            else
            {
                gMenuWaiting.GetComponent<WaitingScreenController>().AddPlayers(data.GetUtfString("nickName"), data.GetUtfString("avatar"));
            }
        }
        else
        {
            gMenuWaiting.GetComponent<WaitingScreenController>().DeleteWaitingPlayer(data.GetUtfString("nickName"));
        }
    }

    void RecievesRecoveryData(SFSObject data)
    {
        // Only classic mode is restored. In quick mode nothing stops the stopwatch, so Update
        // reports the reconnection as impossible after 5 seconds.
        if (gameplayMode == "TrivialClassicOnline")
        {
            // Stopping the stopwatch first keeps Update from abandoning the reconnection while the
            // state is being restored.
            reconnectionTime.Stop();
            reconnectionTime.Reset();
            int[] recoverySuceeds = data.GetIntArray("recoverySuceeds");
            int[] recoveryFails = data.GetIntArray("recoveryFails");
            int[] recoveryFigures = data.GetIntArray("recoveryFigures");

            gameplayLogic.SetActualTurn(data.GetInt("actualTurn"));

            gameplayLogic.SetTurn(data.GetInt("playerTurn"));
            gameGuid = data.GetUtfString("guid");

            responseManager.GetComponent<ResponsesManager>().RecoverData(recoverySuceeds, recoveryFails, recoveryFigures);
            gMenuPlaying.GetComponent<ClassicTrivial>().enabled = true;

            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);

            gMenuPlaying.GetComponent<ClassicTrivial>().StartGame();
            MenuControllerBehaviour.instance.AvanceToMenu("MenuPlayingScreen", false, null);
        }

    }

    /// <summary>
    /// The server has nothing to restore, so the controller is frozen and the player is told that
    /// reconnection is impossible.
    /// </summary>
    void RecievesNoRecoveryData()
    {
        gameplayLogic.Reconnecting();
        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
        ShowUnableReconnect();
    }
}
