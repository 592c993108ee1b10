/*
 * Runs the lobby where players wait for an online match to fill. AddPlayers adds one entry per
 * nick, and the host fills empty seats with bots drawn from a backend opponent list: one attempt
 * per randomized 1.5–5 second interval. Room players and bots still being created are counted
 * together against minPlayers, which is 4 in classic mode and 3 in quick mode. When the count
 * matches, a short countdown starts, and at zero the game start is notified if the room is still
 * full enough. EnterToGame then starts the chosen controller, uses one ticket and clears the
 * lobby. ExitScreen returns the player to the buy screen along with the buy time carried in
 * timeBuy.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class WaitingScreenController : MonoBehaviour
{
    /// <summary>
    /// Countdown length in seconds; the countdown is reset to this value whenever a start is
    /// cancelled.
    /// </summary>
    private const float TIMETOSTART = 5.0f;
    /// <summary>
    /// Buy-screen seconds carried in from MenuBuyingController. It grows while waiting and is
    /// handed back by ExitScreen.
    /// </summary>
    private float timeBuy;

    public GameObject coundDownText;
    public GameObject menuBuy;
    private GameObject dicePopup;
    private GameObject playingScreen;
    private bool activeCount;
    private bool isWaiting;
    private GameObject sfsController;
    private List<GameObject> playersWaiting;
    private int myPlayer;
    /// <summary>
    /// Seconds between bot attempts. After each attempt it is re-drawn from 1.5 to 5 and is also
    /// used as the countdown's starting value.
    /// </summary>
    private float MAXTIMEWAITUSER = 5.0f;
    /// <summary>
    /// Bot requests still waiting for a backend reply. They count as seats, so no more bots are
    /// created than are needed.
    /// </summary>
    private int inCreation;
    private int fakeId = 21;
    /// <summary>
    /// Seconds left on the start countdown, shown as "00:ss".
    /// </summary>
    private float timeRemaining = TIMETOSTART;
    private int minPlayers = 4;
    /// <summary>
    /// Queue of opponent user IDs from the backend; CreateBot takes them from the front.
    /// </summary>
    private List<string> listOpponets;
    /// <summary>
    /// Measures the time since the last player joined or the last bot attempt. AddPlayers restarts
    /// it, which holds off bots while real players keep arriving.
    /// </summary>
    public Stopwatch watchWaiting = new Stopwatch();
    /// <summary>
    /// Comma-separated IDs of bots already added; it is sent along with each opponent request.
    /// </summary>
    private string currentOpponents = string.Empty;

    private GameObject tablePlayers;


    // Use this for initialization
    void Start()
    {
        timeBuy = 0;
    }

    private void Awake()
    {
        dicePopup = GameObject.Find("PopUpDicingScreen");
        playingScreen = GameObject.Find("MenuPlayingScreen");
        sfsController = GameObject.Find("SFSTrivialManager");
        tablePlayers = transform.Find("tablePlayers").gameObject;
        playersWaiting = new List<GameObject>();
        listOpponets = new List<string>();

        // Asks for 3 opponents in classic mode and 7 in quick mode. Quick mode also needs only 3
        // players and hides the colour picker label.
        int opponents = 3;

        if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
        {
            GameObject.Find("labelSelectColor").SetActive(false);
            minPlayers = 3;
            opponents = 7;
        }

        // Only the host fills the opponent queue, and does so asynchronously; bots can be created
        // only once the reply has arrived.
        if (sfsController.GetComponent<SFSController>().AmIHost())
        {
            BackendMethods.GetOpponents(currentOpponents, opponents, (success, response) =>
            {
                if (success)
                {
                    List<object> listRes = response.Response["opponents"] as List<object>;
                    for (int i = 0; i < listRes.Count; i++)
                    {
                        listOpponets.Add(listRes[i].ToString());
                    }
                }
            });
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Nothing happens unless the player is waiting and still connected to the room.
        if ((isWaiting) && (sfsController.GetComponent<SFSController>().IsConnected()))
        {
            timeBuy += Time.deltaTime;
            dicePopup.SetActive(false);

            // Reset also stops the stopwatch. It is started again only if seats are still empty,
            // so a full room stops further bot attempts.
            if (watchWaiting.Elapsed.Seconds >= MAXTIMEWAITUSER)
            {
                watchWaiting.Reset();
                MAXTIMEWAITUSER = Random.Range(1.5f, 5f);

                // Example: with minPlayers 4, two players in the room and one bot pending, 2 + 1 <
                // 4, so one more bot may be requested.
                if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() + inCreation < minPlayers)
                {
                    if (sfsController.GetComponent<SFSController>().AmIHost() && !activeCount && this.gameObject.activeSelf && timeRemaining > 0)
                    {
                        CreateBot();
                    }
                    watchWaiting.Start();
                }
            }
            else if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() + inCreation < minPlayers)
            {
                watchWaiting.Start();
            }

            if (activeCount)
            {
                timeRemaining -= Time.deltaTime;
                coundDownText.GetComponent<MultiLabel>().text = "00:" + timeRemaining.ToString("00");

                // Once the room is full, any countdown above 5 seconds is cut to 5.
                if ((sfsController.GetComponent<SFSController>().GetPlayersInRoom() == minPlayers) && (timeRemaining > 5.0f))
                {
                    timeRemaining = 5.0f;
                }

                if (timeRemaining <= 0 && activeCount)
                {
                    if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline")
                    {
                        // Classic mode starts only with exactly minPlayers in the room and records
                        // the local colour in GameStats first. Otherwise the countdown stops and
                        // resets, and it can start again when the count matches.
                        if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() == minPlayers)
                        {
                            GameStats.Instance.Add(GetMyColor(), 1);
                            sfsController.GetComponent<SFSController>().NotifyGameStart();
                            activeCount = false;
                        }
                        else
                        {
                            activeCount = false;
                            timeRemaining = TIMETOSTART;
                        }
                    }
                    else if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
                    {
                        // Quick mode accepts minPlayers or more.
                        if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() >= minPlayers)
                        {
                            sfsController.GetComponent<SFSController>().NotifyGameStart();
                            activeCount = false;
                        }
                        else
                        {
                            activeCount = false;
                            timeRemaining = TIMETOSTART;
                        }
                    }
                }
            }
            else
            {
                // The countdown starts as soon as room players plus pending bots reach minPlayers,
                // so pending bots already count towards the start.
                if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() + inCreation == minPlayers)
                {
                    timeRemaining = MAXTIMEWAITUSER;
                    activeCount = true;
                }
            }
        }
    }

    /// <summary>
    /// Starts the controller for the current mode, then uses a ticket, removes the lobby entries,
    /// shows the dice panel and hides this screen. In quick mode, isWaiting is cleared by OnDisable
    /// when the screen is hidden.
    /// </summary>
    public void EnterToGame()
    {
        if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline")
        {
            playingScreen.GetComponent<ClassicTrivial>().enabled = true;
            playingScreen.GetComponent<ClassicTrivial>().SetActualTurn(0);
            playingScreen.GetComponent<ClassicTrivial>().StartGame();
            playingScreen.GetComponent<ResponsesManager>().ClearText();
            isWaiting = false;
        }
        else
        {
            playingScreen.GetComponent<TrivialQuickRoundController>().enabled = true;
            playingScreen.GetComponent<TrivialQuickRoundController>().StartGame();
        }
        UseTicket();
        ClearPlayers();
        popupDicingBehaviour.instance.ActivePanel();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Also stops and resets the countdown. The backend is told of one ticket used with no
    /// callback, and the local count drops by one straight away; for example, 3 becomes 2.
    /// </summary>
    private void UseTicket()
    {
        int idTicketEjet = GameInfo.instance.GameObjects.GetId("trivial_tickets_TriviaFun");
        activeCount = false;
        timeRemaining = TIMETOSTART;
        BackendMethods3.NotifyObjectUse3(idTicketEjet, ConsecutionMotiveNegativeV3.use, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1, null);
        Account.instance.SetUserObjectAmount("trivial_tickets_TriviaFun", Account.instance.GetUserObjectAmount("trivial_tickets_TriviaFun", -1) - 1);
    }

    /// <summary>
    /// Called from MenuBuyingController.EnterToWait: it activates this screen, stores the buy time
    /// carried over, disables ClassicTrivial until the game starts, and starts the bot stopwatch.
    /// </summary>
    public void ActivateScreen(float timeBuyUsed)
    {
        isWaiting = true;
        base.active = true;
        timeBuy = timeBuyUsed;
        playingScreen.GetComponent<ClassicTrivial>().enabled = false;

        coundDownText.GetComponent<MultiLabel>().text = "00:" + timeRemaining.ToString("00");
        watchWaiting.Start();
    }
    public void ActivateCount()
    {
        activeCount = true;
    }

    public void DesactivateCount()
    {
        activeCount = false;
        isWaiting = false;
    }

    public bool GetInWaitingScreen()
    {
        return isWaiting;
    }

    private void OnDisable()
    {
        isWaiting = false;
    }

    public void CreateBots()
    {
    }

    /// <summary>
    /// Checks the seat count again, because bot requests finish asynchronously between frames.
    /// </summary>
    private void CreateBot()
    {
        if ((sfsController.GetComponent<SFSController>().GetPlayersInRoom() + inCreation < minPlayers) && (!activeCount))
        {
            if (listOpponets.Count > 0)
            {
                // Takes the first queued ID and counts it as pending before the user-info request
                // is sent.
                string userID = listOpponets[0];
                listOpponets.Remove(listOpponets[0]);
                inCreation++;

                BackendMethods.GetUserInfo(userID, Config.instance.CONCRETE_GAME_NAME, EldeZo.instance.AppId, (success2, response2) =>
                {
                    if (success2)
                    {
                        Dictionary<string, object> data = response2.Response["datos"] as Dictionary<string, object>;
                        // The bot gets success and failure arrays with one zero entry for each
                        // response category.
                        int[] arraySuceed = new int[playingScreen.GetComponent<ResponsesManager>().categories.Length];
                        data.Add("_suceed", arraySuceed);
                        data.Add("_failed", arraySuceed);
                        // If the countdown has already run out when the reply arrives, no bot is
                        // added; the pending count is lowered on every path.
                        if (timeRemaining > 0)
                        {
                            sfsController.GetComponent<SFSController>().CreateBot(userID, data);
                            currentOpponents += userID + ",";
                        }
                        inCreation -= 1;
                    }
                    else
                    {
                        Logging.Log("Error: " + response2.Error.message, Logging.Level.Log, Logging.Severity.Info);
                        inCreation -= 1;
                    }
                });

            }
            else if ((sfsController.GetComponent<SFSController>().AmIHost()))
            {
                // An empty queue makes the host request a new batch, so a later attempt can use
                // it.
                int opponents = 3;
                if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
                {
                    opponents = 7;
                }
                BackendMethods.GetOpponents(currentOpponents, opponents, (success, response) =>
                {
                    if (success)
                    {
                        List<object> listRes = response.Response["opponents"] as List<object>;
                        for (int i = 0; i < listRes.Count; i++)
                        {
                            listOpponets.Add(listRes[i].ToString());
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Stops the countdown and returns to MenuBuyBoletos, giving the buy screen its time back
    /// before leaving the room's waiting state.
    /// </summary>
    public void ExitScreen(object screenToEnter)
    {
        activeCount = false;
        timeRemaining = TIMETOSTART;
        MenuControllerBehaviour.instance.GoToMenu("MenuBuyBoletos");
        playingScreen.SetActive(true);
        gameObject.SetActive(false);
        menuBuy.GetComponent<MenuBuyingController>().ActivateBuyScreen(timeBuy);
        sfsController.GetComponent<SFSController>().ExitWaiting();
    }

    public void DeleteWaitingPlayer(string nick)
    {
        // FindPlayer returns the last entry with this nick, or null.
        GameObject go = FindPlayer(nick);
        if (go != null)
        {
            Destroy(FindPlayer(nick));
            // The local player's entry moves up one place when an entry before it goes.
            if (playersWaiting.IndexOf(go) < myPlayer)
            {
                myPlayer--;
            }
            playersWaiting.Remove(FindPlayer(nick));
            tablePlayers.GetComponent<UITablePositioned>().repositionNow = true;
            // Someone left, so any countdown is cancelled and reset; Update may start it again
            // once the seats are filled.
            activeCount = false;
            timeRemaining = TIMETOSTART;
        }
    }

    /// <summary>
    /// Adds a lobby entry with a colour, unless one with this nick already exists. Each call
    /// restarts the bot stopwatch.
    /// </summary>
    public void AddPlayers(string nick, string colour, string avatar)
    {
        watchWaiting.Reset();
        watchWaiting.Start();
        bool isPlayer = false;
        int i = 0;

        while (i < playersWaiting.Count && !isPlayer)
        {
            if (playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().nick == nick)
            {
                isPlayer = true;
            }
            i++;
        }

        if (!isPlayer)
        {
            playersWaiting.Add(Instantiate(Resources.Load("playerWaitingScreen")) as GameObject);
            playersWaiting[playersWaiting.Count - 1].GetComponent<PlayerWaitingScreenBehaviour>().SetAll(colour, nick, avatar);
            playersWaiting[playersWaiting.Count - 1].transform.parent = tablePlayers.transform;
            // Each new entry is placed at z -1 with unit scale under the table, which then lays
            // the entries out again.
            playersWaiting[playersWaiting.Count - 1].transform.localPosition = new Vector3(0, 0, -1);
            playersWaiting[playersWaiting.Count - 1].transform.localScale = new Vector3(1, 1, 1);

            tablePlayers.GetComponent<UITablePositioned>().repositionNow = true;
            // Only the local player's entry is clickable: clicks go to this object, and the
            // collider is sized to the avatar. Its index is stored in myPlayer.
            if (Account.instance.UserName == nick)
            {
                playersWaiting[playersWaiting.Count - 1].GetComponent<UIButtonMessage>().target = this.gameObject;
                playersWaiting[playersWaiting.Count - 1].GetComponent<UIButtonMessage>().enabled = true;
                playersWaiting[playersWaiting.Count - 1].GetComponent<BoxCollider>().size = playersWaiting[playersWaiting.Count - 1].transform.FindChild("avatar").transform.localScale;
                myPlayer = playersWaiting.Count - 1;
            }
            else
            {
                playersWaiting[playersWaiting.Count - 1].GetComponent<BoxCollider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Adds an entry without a colour; it is never clickable and never sets myPlayer.
    /// </summary>
    public void AddPlayers(string nick, string avatar)
    {
        watchWaiting.Reset();
        watchWaiting.Start();
        bool isPlayer = false;
        int i = 0;

        while (i < playersWaiting.Count && !isPlayer)
        {
            if (playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().nick == nick)
            {
                isPlayer = true;
            }
            i++;
        }

        if (!isPlayer)
        {
            playersWaiting.Add(Instantiate(Resources.Load("playerWaitingScreen")) as GameObject);
            playersWaiting[playersWaiting.Count - 1].GetComponent<PlayerWaitingScreenBehaviour>().SetNickName(nick);
            playersWaiting[playersWaiting.Count - 1].GetComponent<PlayerWaitingScreenBehaviour>().SetAvatar(avatar);
            playersWaiting[playersWaiting.Count - 1].transform.parent = tablePlayers.transform;
            playersWaiting[playersWaiting.Count - 1].transform.localPosition = new Vector3(0, 0, -1);
            playersWaiting[playersWaiting.Count - 1].transform.localScale = new Vector3(1, 1, 1);
            playersWaiting[playersWaiting.Count - 1].GetComponent<BoxCollider>().enabled = false;
            tablePlayers.GetComponent<UITablePositioned>().repositionNow = true;


        }
    }

    public void ClickOnMyColor()
    {
        // Uses myPlayer, so the local player must have been added through the colour overload.
        sfsController.GetComponent<SFSController>().ChangeColor(playersWaiting[myPlayer].GetComponent<PlayerWaitingScreenBehaviour>().color);
    }

    public string GetMyColor()
    {
        return playersWaiting[myPlayer].GetComponent<PlayerWaitingScreenBehaviour>().color;
    }

    public void ChangeColorUser(string nickName, string color)
    {
        // Every entry with this nick gets the new background colour.
        int i = 0;

        while (i < playersWaiting.Count)
        {
            if (playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().nick == nickName)
            {
                playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().SetBackGroundColour(color);
            }
            i++;
        }
    }

    /// <summary>
    /// Returns the colour of the last entry with this nick, or an empty string if there is none.
    /// </summary>
    public string GetUserColor(string nickSearch)
    {
        int i = 0;
        string color = string.Empty;

        while (i < playersWaiting.Count)
        {
            if (playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().nick == nickSearch)
            {
                color = playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().color;
            }

            i++;
        }
        return color;
    }

    public void ClearPlayers()
    {

        for (int i = 0; i < playersWaiting.Count; i++)
        {
            Destroy(playersWaiting[i]);
        }
        // The list is replaced with a new one after each entry is destroyed.
        playersWaiting = new List<GameObject>();
    }

    GameObject FindPlayer(string nickSearch)
    {

        GameObject toReturn = null;
        int i = 0;

        while (i < playersWaiting.Count)
        {
            if (playersWaiting[i].GetComponent<PlayerWaitingScreenBehaviour>().nick == nickSearch)
            {
                toReturn = playersWaiting[i];
            }

            i++;
        }

        return toReturn;
    }
}
