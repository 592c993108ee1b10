/*
 * Runs one player's client in an online, turn-based classic trivia round. Awake builds the four
 * player panels and the category figures from backend config, and Update then ticks the turn and
 * round timers while the state enum says a turn is in progress. A turn goes from dicing (a roll by
 * click, or automatic after timeDicing seconds) to answering. A correct answer sends the player
 * back to dicing, while a wrong answer or a timeout passes the turn; the SFSController component
 * is told of each step and calls back through methods such as PassTurnResponse, FigureUpdate and
 * SetActionMessage. Turn numbers are seats, and CalculatePosPlayer maps each seat to a screen
 * panel with the local player always in panel 1, so every per-player array here is indexed by that
 * position.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every ResponsesManager call goes through GetComponent on this same GameObject, so that component
/// must sit beside this one.
/// </summary>
public class ClassicTrivial : MonoBehaviour, IGameplayController {

    /// <summary>
    /// Current phase. Update advances timers only in waitingTurn, dicing and answering, so setting
    /// menu, end or reconecting freezes the clocks.
    /// </summary>
    public status state;

    /// <summary>
    /// Milliseconds, compared against watch in UpdateTime to hide the dice popup once the state has
    /// passed the roll.
    /// </summary>
    public int timeShowedSelection = 500;

    private GamePlayAudio audiosGameplay;
    /// <summary>
    /// Handle of the last-seconds turn tick. Non-null means it has already played this turn;
    /// TiraDado and PassTurn stop it and clear it.
    /// </summary>
    private AudioSource countdownLastFiveSecondsAudio = null;
    /// <summary>
    /// The same for the round's closing tick; only StopGame clears it.
    /// </summary>
    private AudioSource countdownLastFiveGameSecondsAudio = null;

    /// <summary>
    /// Set while a spy pick or rainbow choice is in use. SpyActive refuses while it is set, and
    /// answers and CloseSpy clear it.
    /// </summary>
    private bool usePowerUp = false;
	/// <summary>
	/// Set when a spy request arrives before this player has answered, so that FailQuestion or
	/// SuceedQuestion forward the answer through SpyRecieved once it exists.
	/// </summary>
	private bool activeSpy = false;
	private bool selectedSpied = false;
	private bool userWin = false;

	/// <summary>
	/// Pending last-action text per screen position (0 is the local player), shown by
	/// SetActiveMessage.
	/// </summary>
	private string[] newMessage = new string[4];

	/// <summary>
	/// Consecutive correct answers needed in a category to win its figure; Awake overwrites it from
	/// the rights_to_win config.
	/// </summary>
	private int NACIERTOS = 1;
	private int NUMBEROFCATEGORIES;

	/// <summary>
	/// Indexed by screen position, not seat. SetBonus and SetTenQuestions set these flags and
	/// CloseBonus clears them.
	/// </summary>
	private bool[] earnedBonus = new bool[4];
	private bool[] tenQuestions = new bool[4];

	/// <summary>
	/// myTurn is this client's seat and actualTurn the seat whose turn it is; IsMyTurn is true
	/// exactly when they are equal.
	/// </summary>
	private int myTurn = 0;
	private int actualTurn = 0;
	private int maxPlayers = 0;

	/// <summary>
	/// Consecutive turn timeouts. A real answer resets it, the third timeout shows a warning and
	/// the fourth ends the game for this player.
	/// </summary>
	private int noResponse = 0;
	private int MAXNORESPONSE = 3;

	private int iPowerUpFree = 0;
	/// <summary>
	/// Correct answers since the last spy or rainbow. Both power-ups need at least iPowerUpNeeded,
	/// and using either sets it back to 0; a wrong answer leaves it unchanged.
	/// </summary>
	private int iPowerUp = 0;
	private int iPowerUpFreeNeeded = 10;
	private int iPowerUpNeeded = 2;

	/// <summary>
	/// Index of this player's answer to the current question, or -1 until one is given;
	/// UpdateQuestion resets it.
	/// </summary>
	private int lastResponse = -1;

	private int powerUpUsed = 0;

	/// <summary>
	/// watch times the 3-second in-game message and the hiding of the dice popup. watchSpy,
	/// watchRainbow and watchLastAction time the spy view, the 5-second rainbow choice and the
	/// 3-second last-action labels, and UpdateTime polls all of them.
	/// </summary>
	private Stopwatch watch = new Stopwatch();
    private Stopwatch watchSpy = new Stopwatch();
    private Stopwatch watchRainbow = new Stopwatch();
    private Stopwatch watchLastAction = new Stopwatch();
    public Stopwatch watchReponses = new Stopwatch();
    public Stopwatch watchStatues = new Stopwatch();

    public GameObject popupDice;
    private GameObject popupSlot;
    private GameObject popupSpy;
    private GameObject popupRainbow;

    private GameObject pRainbow;

    GameObject messageInGame;
    public GameObject gameEndScreen;
    public GameObject gameoverAnim;
    public GameObject winnerAnim;
    public GameObject winStatuatte;

	private GameObject[] messages;
    /// <summary>
    /// Turn clocks, one per screen position, filled in Awake for panels 1 to 4.
    /// </summary>
    private GameObject[] clocksTurn;
    private GameObject[] labelBonus = new GameObject[4];

    public SoundConfig endingSound;

    private Transform myAvatar;

    private Dice dado = new Dice();
	private UILabel labelDicing= null;
	private UILabel labelCountDownTurn = null;
	private UILabel labelCountDownTurnTwo = null;
	private UILabel labelCountDownTurnThree = null;
    private UILabel labelCountDownTurnFour = null;
    private UILabel labelCountDownRound = null;
    private UILabel labelMessageInGame = null;


    private UISprite spriteTimerOne = null;
    private UISprite spriteTimerTwo = null;
    private UISprite spriteTimerThree = null;
    private UISprite spriteTimerFour = null;

    public UnityEngine.Color shadowColor;
	public UnityEngine.Color colorNormalTimeGame;
	public UnityEngine.Color colorFinishingGame;
	public UnityEngine.Color colorCountDownNormal;
	public UnityEngine.Color colorCountDownFinish;
	public UnityEngine.Color colorTextThinking;
    public UnityEngine.Color colorTextSpy;
    public UnityEngine.Color goldQuestion;

	/// <summary>
	/// Round length in seconds, replaced by the trivial_classic_time config in Awake or by
	/// setDuration.
	/// </summary>
	private float totalTimeDuration= 600.0f;
    /// <summary>
    /// Seconds a player has to answer. When configured, the value is also sent to the server as
    /// timerInit.
    /// </summary>
    private float maxTimeTurn = 15.0f;

    /// <summary>
    /// Seconds spent in dicing before UpdateTime rolls automatically.
    /// </summary>
    private float timeDicing = 5.0f;

    /// <summary>
    /// Bounding box for avatar textures. The scale lambdas shrink larger images to fit and never
    /// enlarge smaller ones.
    /// </summary>
    private float maxAvatarWidth = 166;
    private float maxAvatarHeight = 80;

    public GameObject sfsController;

    #region IGameplayController implementation
    /// <summary>
    /// Runs before the first Update and relies on the references Awake looked up, which Awake fills
    /// only in the TrivialClassicOnline mode. It sets the message slots to empty strings so
    /// SetActiveMessage skips them and reports the game status to the server. It opens the dice
    /// popup in dicing only when this client holds the current turn.
    /// </summary>
    private void Start(){
		this.messageInGame.SetActive (false);
		SetActiveMessage (false);
		CloseBonus ();
		DeleteOldMessages ();
		this.timeUsed = 0;
		this.gameObject.GetComponent<ResponsesManager> ().SetActivePowerUp (false);
		if (this.IsOnlineMode()) {
			this.sfsController.GetComponent<SFSController>().SendGameStatus();
		}
		if (IsMyTurn ()) {
            this.popupDice.SetActive(true);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
            this.state = status.dicing;
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaYourTurn");
            this.watchReponses.Start();
        } else {
			this.state = status.waitingTurn;
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaTheyTurn");
            this.popupDice.SetActive(false);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(false);
        }
	}
    private int competitionId = -1;
    private string competitionName = string.Empty;
    /// <summary>
    /// Empties every category figure on all four panels through the Shadow/Category paths built by
    /// AddFigure, and turns off the notifications queue. It then shows the turn clock on the panel
    /// of whoever is playing. Both branches enable user input, but only the local player's branch
    /// opens the dice.
    /// </summary>
    public void StartGame(){
		this.userWin = false;
		this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps ();
        this.gameObject.GetComponent<ResponsesManager>().isPlaying = true;
        for(int i=1;i<5;++i){
			for(int j = 0;j < this.NUMBEROFCATEGORIES;j++){
				// The path matches the names set in Awake: figure Categoryj sits under shadow
				// Shadowj inside the panel's figures table.
				GameObject.Find ("panelPlayer"+i.ToString()+"/figures/Shadow"+j.ToString()+"/Category"+j.ToString ()).GetComponent<SpriteOrTexture> ().Fill (0.0f);
			}
		}

		object obj = null;
		Account.instance.GetUserProfile().TryGetValue("country", out obj);

		this.gameObject.GetComponent<ResponsesManager>().SetActivePowerUp(false);
        UTaskQueue notificationsQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue");
        if (notificationsQueue != null)
        {
            notificationsQueue.taskQueue.On = false;
        }
        if (IsMyTurn()) {
            this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(true);
            this.state = status.dicing;

            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaYourTurn");
            this.popupDice.SetActive(true);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<BoxCollider>().enabled = true;
            this.state = status.dicing;
            this.watchReponses.Start();
            clocksTurn[0].SetActive(true);
        } else {
			this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(true);
			this.state = status.waitingTurn;
            this.popupDice.SetActive(false);
            // The clock goes on the current player's screen position, not on their seat number.
            clocksTurn[CalculatePosPlayer(this.actualTurn)].SetActive(true);
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaWaiting");
        }
    }
    #endregion

    /// <summary>
    /// Everything here runs only when the SFSController reports the TrivialClassicOnline mode;
    /// otherwise the looked-up fields stay null. It reads timing, win and turn config from GameInfo
    /// and finds the per-panel labels, clocks and sprites. It then builds the rainbow buttons and
    /// the four sets of category figures from the questioncategory list.
    /// </summary>
    private void Awake () {
        if (this.sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline")
        {
            this.dado.InitQuestions();
            BackendGameObjectInfo backConfig = GameInfo.instance.GameObjects["trivial_classic_time_TriviaFun"];
            if (backConfig != null)
            {
                string configTotalTime = backConfig["config"] as string;
                this.totalTimeDuration = (float)SecurestringConverter.toDouble(configTotalTime, totalTimeDuration);
            }

            this.audiosGameplay = this.gameObject.GetComponent<GamePlayAudio>();

            backConfig = GameInfo.instance.GameObjects["rights_to_win_TriviaFun"];
            object right = null;
            right = (backConfig["config"]);
            // The win threshold arrives as a string, and int.Parse throws on non-numeric text.
            this.NACIERTOS = int.Parse((string)right);
            this.clocksTurn = new GameObject[4];

            this.labelBonus[0] = this.transform.Find("panelPlayer1/labelBonus1").gameObject;
            this.labelBonus[1] = this.transform.Find("panelPlayer2/labelBonus2").gameObject;
            this.labelBonus[2] = this.transform.Find("panelPlayer3/labelBonus3").gameObject;
            this.labelBonus[3] = this.transform.Find("panelPlayer4/labelBonus4").gameObject;
            // Right Panel
            this.popupSlot = GameObject.Find("PopUpDicingScreen");

            this.labelDicing = this.popupSlot.transform.FindChild("SubTitle").GetComponent<UILabel>();
            // Panel 1's clock object is named clockTurn, while panels 2 to 4 use clockTurnTwo,
            // clockTurnThree and clockTurnFour.
            this.labelCountDownTurn = this.transform.Find("panelPlayer1/clockTurn").gameObject.transform.FindChild("textClock").GetComponent<UILabel>();
            this.spriteTimerOne = this.transform.Find("panelPlayer1/clockTurn").gameObject.transform.FindChild("SpriteTimer").GetComponent<UISprite>();

            this.spriteTimerTwo = this.transform.Find("panelPlayer2/clockTurnTwo").gameObject.transform.FindChild("SpriteTimer").GetComponent<UISprite>();
            this.spriteTimerThree = this.transform.Find("panelPlayer3/clockTurnThree").gameObject.transform.FindChild("SpriteTimer").GetComponent<UISprite>();
            this.spriteTimerFour = this.transform.Find("panelPlayer4/clockTurnFour").gameObject.transform.FindChild("SpriteTimer").GetComponent<UISprite>();


            this.clocksTurn[0] = this.transform.Find("panelPlayer1/clockTurn").gameObject;


            this.labelCountDownTurn.text = string.Empty;

            this.labelCountDownTurnTwo = this.transform.Find("panelPlayer2/clockTurnTwo").gameObject.transform.FindChild("textClock").GetComponent<UILabel>();
            this.clocksTurn[1] = this.transform.Find("panelPlayer2/clockTurnTwo").gameObject;
            this.clocksTurn[1].SetActive(false);
            this.labelCountDownTurnTwo.text = string.Empty;

            this.labelCountDownTurnThree = this.transform.Find("panelPlayer3/clockTurnThree").gameObject.transform.FindChild("textClock").GetComponent<UILabel>();
            this.clocksTurn[2] = this.transform.Find("panelPlayer3/clockTurnThree").gameObject;
            this.clocksTurn[2].SetActive(false);
            this.labelCountDownTurnThree.text = string.Empty;

            this.labelCountDownTurnFour = this.transform.Find("panelPlayer4/clockTurnFour").gameObject.transform.FindChild("textClock").GetComponent<UILabel>();
            this.clocksTurn[3] = this.transform.Find("panelPlayer4/clockTurnFour").gameObject;
            this.clocksTurn[3].SetActive(false);
            this.labelCountDownTurnFour.text = string.Empty;

            this.messageInGame = this.transform.Find("messageInGame").gameObject;
            this.labelMessageInGame = this.transform.Find("messageInGame/messageText").gameObject.GetComponent<UILabel>();
            this.labelMessageInGame.text = "WAITTING_PLAYERS";
            this.labelCountDownRound = this.transform.Find("clockRound").gameObject.transform.FindChild("textClock").GetComponent<UILabel>();

            this.pRainbow = GameObject.Find("activateRainbow");
            // The local clock also starts hidden; StartGame or PassTurnResponse later shows the
            // right one.
            this.clocksTurn[0].SetActive(false);
            backConfig = GameInfo.instance.GameObjects["turn_time_TriviaFun"];

            // Number of figure slots per panel; CheckStatus, StartGame and FigureUpdate loop over
            // this count.
            this.NUMBEROFCATEGORIES = GameInfo.instance.GameObjects.GetTypesCount("questioncategory");
            object obj = null;
            obj = (backConfig["config"]);
            // The turn limit is overridden and the server timer initialised with it only when
            // turn_time has a value; otherwise the 15-second default stays and timerInit is not
            // sent.
            if (obj != null)
            {
                this.maxTimeTurn = float.Parse((string)obj);
                Sfs2X.Entities.Data.SFSObject par = new Sfs2X.Entities.Data.SFSObject();
                par.PutFloat("maxTimeTurn", this.maxTimeTurn);
                this.sfsController.GetComponent<SFSController>().CallExtension("timerInit", par);
            }

            this.transform.Find("panelPlayer1/quickMode").gameObject.SetActive(false);

            this.popupSpy = GameObject.Find("PopUpSpy");

            List<string> progIds = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;

            this.popupRainbow = GameObject.Find("PopUpRainbow");

            // One rainbow button per category, each reporting clicks to this object, where
            // SelectCategory handles them.
            for (int number = 0; number < progIds.Count; number++)
            {
                BackendGameObjectInfo questioncategory_item = GameInfo.instance.GameObjects[progIds[number]];
                GameObject category = UnityEngine.Object.Instantiate(Resources.Load("RainwbowCategory")) as GameObject;
                category.transform.parent = this.popupRainbow.transform;
                // Buttons are stacked 80 units apart going down from y=100: categories 0, 1 and 2
                // land at 100, 20 and -60.
                float distance = 100 - number * 80;
                category.transform.localPosition = new Vector3(0, distance, -1);
                category.transform.localScale = new Vector3(1, 1, 1);

                category.GetComponent<UIButtonMessage>().target = this.gameObject;

                string name = (string)questioncategory_item["name"];
                string id = questioncategory_item.ProgId;
                string url = (string)questioncategory_item["sprite"];
                string color = string.Empty;
                int bit = 0;

                Dictionary<string, object> info = questioncategory_item["info"] as Dictionary<string, object>;
                color = info["colour"].ToString();

                object bitvalue = null;
                // bit is optional in the category info and stays 0 when absent, whereas colour is
                // read without a check.
                info.TryGetValue("bit", out bitvalue);
                if (bitvalue != null)
                {
                    bit = int.Parse((string)bitvalue);
                }

                category.GetComponent<RainbowCategory>().Initializate(id, name, number, url, color, bit);
                // Each of the four panels gets a tinted shadow and an empty figure of the same
                // image. The local panel uses 62x62 and the others 42x42.
                for (int i = 1; i < 5; i++)
                {
                    GameObject picture = UnityEngine.Object.Instantiate(Resources.Load("SpriteOrTexture")) as GameObject;
                    picture.GetComponent<SpriteOrTexture>().Inicializate(url);
                    GameObject shadow = UnityEngine.Object.Instantiate(Resources.Load("SpriteOrTexture")) as GameObject;
                    shadow.GetComponent<SpriteOrTexture>().Inicializate(url);
                    shadow.GetComponent<SpriteOrTexture>().SetColor(this.shadowColor);
                    // These names form the lookup path used by StartGame and FigureUpdate, so both
                    // must change together.
                    shadow.name = "Shadow" + number.ToString();
                    picture.name = "Category" + number.ToString();
                    if (i == 1)
                    {
                        this.AddFigure(shadow, picture, this.transform.Find("panelPlayer" + i.ToString()).gameObject.transform.FindChild("figures").gameObject, 62, 62);
                    }
                    else
                    {
                        this.AddFigure(shadow, picture, this.transform.Find("panelPlayer" + i.ToString()).gameObject.transform.FindChild("figures").gameObject, 42, 42);
                    }
                }
            }

            // messages[i] is the last-action bubble for screen position i.
            this.messages = new GameObject[(4)];
            for (int i = 0; i < 4; i++)
            {
                this.messages[i] = this.transform.Find("panelPlayer" + (1 + i) + "/lastAction" + (1 + i)).gameObject;
            }
            SetActiveMessage(false);
            CloseBonus();

            this.popupRainbow.SetActive(false);
            this.popupSpy.SetActive(false);

            this.myAvatar = this.transform.Find("panelPlayer1").gameObject.transform.FindChild("Avatar").gameObject.transform.FindChild("AvatarImg1");
            // Example of the fit: a 332x80 texture gives a width ratio of 166/332 = 0.5 and a
            // height ratio of 1, since 80 is not over 80. The smaller value, 0.5, scales it to
            // 166x40.
            this.myAvatar.GetComponent<Texture2DCached>().SetUrl(Account.instance.AvatarURL, (avatarTexture) =>
            {
                if (avatarTexture != null)
                {
                    float gppwidth = avatarTexture.width > this.maxAvatarWidth ? this.maxAvatarWidth / avatarTexture.width : 1.0f;
                    float gppheight = avatarTexture.height > this.maxAvatarHeight ? this.maxAvatarHeight / avatarTexture.height : 1.0f;
                    float gppfinalRatio = Math.Min(gppwidth, gppheight);

                    this.myAvatar.transform.localScale = new Vector3(avatarTexture.width * gppfinalRatio, avatarTexture.height * gppfinalRatio, 0.0f);
                    this.myAvatar.GetComponent<UITexture>().mainTexture = avatarTexture;
                }
            });
            // The first in-progress competition, if there is one, is fetched in the background.
            // competitionId stays -1 and the name empty if the request fails or returns none, and
            // both are passed to FinalRound when the round ends.
            if (Config.instance.configureGamePlay.ContainsKey("competition"))
            {
                BackendMethods3.EventGetCompetitions(CompetitionSituation.inprogress, Config.instance.COMMUNITY, 1, 1, (boolResponse, dataResponse) =>
                {

                    if (boolResponse)
                    {
                        List<object> competitionsList = dataResponse.Response["competitions"] as List<object>;
                        if (competitionsList.Count > 0)
                        {
                            Dictionary<string, object> competition = competitionsList[0] as Dictionary<string, object>;
                            this.competitionId = (int)competition["id"];
                            this.competitionName = competition["name"] as string;
                        }
                    }
                });
            }

        } // online
    } // awake



    /// <summary>
    /// Nests the figure under the shadow, and the shadow under the panel's figures table, each at z
    /// -1 in front of its parent. The figure is filled to 0, so only the shadow shows until
    /// progress arrives. Setting repositionNow makes the table lay out the new child.
    /// </summary>
    private void AddFigure(GameObject shadow, GameObject figure, GameObject parent, float sizeX, float sizeY)
    {
        shadow.transform.parent = parent.transform;
        figure.transform.parent = shadow.transform;
        shadow.transform.localPosition = new Vector3(0, 0, -1);
        figure.transform.localPosition = new Vector3(0, 0, -1);
        shadow.transform.localRotation = Quaternion.identity;
        figure.transform.localRotation = Quaternion.identity;
        shadow.transform.localScale = Vector3.one;
        figure.transform.localScale = Vector3.one;
        figure.GetComponent<SpriteOrTexture>().Fill(0);
        shadow.GetComponent<SpriteOrTexture>().SetSize(sizeX, sizeY);
        figure.GetComponent<SpriteOrTexture>().SetSize(sizeX, sizeY);
        parent.GetComponent<UITablePositioned>().repositionNow = true;
    }

    /// <summary>
    /// Nothing is timed while the SFSController is disconnected. menu has no case, so it also falls
    /// through without ticking.
    /// </summary>
    void Update () {
        if (this.sfsController.GetComponent<SFSController>().IsConnected())
        {
            switch (this.state)
            {
                case status.waitingTurn:
                    this.UpdateTime();
                    break;
                case status.answering:
                    this.UpdateTime();
                    break;
                case status.end:
                    break;
                case status.reconecting:
                    break;
                case status.dicing:
                    this.UpdateTime();
                    break;
            }
        }
    }

    private float countDownLastSecondsTurn = 0.0f;
    private float countDownLastSecondsGame = 0.0f;
    public float timeUsed = 0.0f;
    public float timeTurn = 0.0f;

    /// <summary>
    /// Per-frame clock for an active turn. Both counters grow by the frame time: timeTurn measures
    /// the current turn and timeUsed the whole round. The auto-roll and the timeout can change
    /// state before the clock labels for this frame are drawn.
    /// </summary>
    private void UpdateTime(){

		this.timeTurn += Time.deltaTime;
        this.timeUsed += Time.deltaTime;
		// Auto-roll: after timeDicing seconds in dicing, TiraDado moves the state to answering.
		// TiraDado does not zero timeTurn, so the seconds spent dicing carry into the answering
		// limit checked below.
		if (this.timeTurn >= this.timeDicing && this.state == status.dicing){
			this.TiraDado ();
		}
		// state >= answering relies on the numeric order of status and matches answering and end.
		if (this.watch.Elapsed.Milliseconds >= this.timeShowedSelection && this.state >= status.answering){
			this.popupDice.SetActive(false);
		}

		// Once SetActiveMessage(false) stops watchLastAction, its elapsed time is kept. This
		// branch therefore runs again on every frame, clearing the bonus flags, until
		// SetActiveMessage(true) resets the watch.
		if (watchLastAction.Elapsed.Seconds >= 3){
			SetActiveMessage (false);
			CloseBonus ();
		}

		// watch is started by UpdateQuestion, by TiraDado and by the third timeout. Reset both
		// zeroes and stops it, so this branch fires once per start.
		if (watch.Elapsed.Seconds >= 3){
			this.gameObject.GetComponent<ResponsesManager>().AnimatePowerUps();
			watch.Reset ();
			labelMessageInGame.text = string.Empty;
			messageInGame.SetActive (false);

		}
		// A spied answer stays visible for 3 seconds after ClickAvatar starts watchSpy.
		if (watchSpy.Elapsed.Seconds >= 3){
			CloseSpy ();
			watchSpy.Reset ();

		}
        // If no rainbow category is picked within 5 seconds of OpenRainbow, the dice decides
        // instead.
        if (watchRainbow.Elapsed.Seconds >= 5)
        {       
            ExpiredTimeRainbow();
            watchRainbow.Reset();
        }

		// A timeout while answering counts as a wrong answer with no selection (-1), so it does
		// not reset noResponse.
		if (this.timeTurn >= this.maxTimeTurn && this.state == status.answering) {

            if (popupSpy.activeSelf)
                CloseSpy ();
			this.gameObject.GetComponent<ResponsesManager> ().FailQuestion (this.gameObject.GetComponent<ResponsesManager> ().GetActualQuestion ().GetCategory (), -1);
			this.watchStatues.Stop ();
            this.timeTurn = 0.0f;


            this.labelCountDownTurn.color = this.colorCountDownNormal;
			noResponse ++;
			// With MAXNORESPONSE at 3, the third timeout in a row shows a warning that watch hides
			// after 3 seconds. The fourth shows a popup whose accept and close actions both call
			// Exit.
			if (noResponse == MAXNORESPONSE) {
				messageInGame.SetActive (true);
				labelMessageInGame.text = CyteTec.Localization.Localization.Localize("TriviaResponse");
				watch.Start ();
			}
			if (noResponse > MAXNORESPONSE) {
                MessagePopupBehaviour.instance.Show("crying",
                    CyteTec.Localization.Localization.Localize("TriviaLoseTurnForInactivity"),
                   (action) =>
                   {
                       switch (action)
                       {
                           case (MessagePopupActions.Accept):
                               this.Exit();
                               break;
                           case (MessagePopupActions.Close):
                               this.Exit();
                               break;
                       }
                   },
                    CyteTec.Localization.Localization.Localize("button_accept")
                    );
                // menu has no case in Update, so the clocks stop and this branch cannot fire
                // again.
                this.state = status.menu;
            }

		}

		// The cast truncates. With maxTimeTurn 15 the colour switches as soon as timeTurn passes
		// 9, because 15 - 9.01 = 5.99 becomes 5.
		if ((int)(maxTimeTurn - timeTurn) <= 5) {
            this.labelCountDownTurn.color = this.colorCountDownFinish;
            this.labelCountDownTurnTwo.color = this.colorCountDownFinish;
            this.labelCountDownTurnThree.color = this.colorCountDownFinish;
            this.labelCountDownTurnFour.color = this.colorCountDownFinish;
        } else {
            this.labelCountDownTurn.color = this.colorCountDownNormal;
            this.labelCountDownTurnTwo.color = this.colorCountDownNormal;
            this.labelCountDownTurnThree.color = this.colorCountDownNormal;
            this.labelCountDownTurnFour.color = this.colorCountDownNormal;
        }

        // The warning tick plays only on the local player's own turn, starting 6 seconds before
        // the limit.
        if (this.maxTimeTurn - this.timeTurn <= 6 && this.IsMyTurn() == true)
        {
            this.LastSecondsTurn();
        }
        // Starts at 11 seconds left in the round; LastSecondsGame lets 5 of them pass before
        // acting.
        if (this.totalTimeDuration - this.timeUsed <= 11)
        {
            this.LastSecondsGame();
        }

        // Only the current player's clock is refreshed. Example: maxTimeTurn 15 and timeTurn 3.4
        // give the text 11 and a fill of 1 - 3.4/15 ≈ 0.77. A position of -1 matches no case, and
        // nothing is drawn.
        string strMaxTimeTurnText = ((int)(this.maxTimeTurn - this.timeTurn)).ToString();
        switch (this.CalculatePosPlayer(this.actualTurn))
        {
            case (0):
                this.labelCountDownTurn.text = strMaxTimeTurnText;
                spriteTimerOne.fillAmount = 1.0f - (this.timeTurn / this.maxTimeTurn);
                break;
            case (1):
                this.labelCountDownTurnTwo.text = strMaxTimeTurnText;
                spriteTimerTwo.fillAmount = 1.0f - (this.timeTurn / this.maxTimeTurn);
                break;
            case (2):

                this.labelCountDownTurnThree.text = strMaxTimeTurnText;
                spriteTimerThree.fillAmount = 1.0f - (this.timeTurn / this.maxTimeTurn);
                break;
            case (3):
                this.labelCountDownTurnFour.text = strMaxTimeTurnText;
                spriteTimerFour.fillAmount = 1.0f - (this.timeTurn / this.maxTimeTurn);
                break;
        }

        // Example: 600 - 125.3 = 474.7 becomes 474 and shows as 07:54. At 60 seconds or fewer the
        // float itself is formatted with "00", which rounds, so 42.6 shows as 00:43.
        if ((this.totalTimeDuration - this.timeUsed) > 60)
        {
            int min = (int)(this.totalTimeDuration - this.timeUsed) / 60;
            int sec = (int)(this.totalTimeDuration - this.timeUsed) % 60;
            this.labelCountDownRound.text = min.ToString("00") + ":" + sec.ToString("00");
        } else
        {
            this.labelCountDownRound.text = "00:" + (this.totalTimeDuration - this.timeUsed).ToString("00");
        }
        // FinishRound sets the state to end, so Update stops calling this method once the round
        // has closed.
        if (this.timeUsed >= this.totalTimeDuration)
        {
            this.FinishRound();
        }
    }

    /// <summary>
    /// Awards each category figure once its consecutive-success count reaches NACIERTOS and reports
    /// each new one to the server. When every category has reached it, it calls FinishRound and
    /// returns true. Example with NACIERTOS 1 and three categories at counts 1, 0 and 2: categories
    /// 0 and 2 are awarded if not already held, win is false, and the method returns false. With
    /// NUMBEROFCATEGORIES 0 the loop never runs and the round finishes at once.
    /// </summary>
    private bool CheckStatus(){
		bool win = true;
		bool wasWin = false;
		for(int i = 0;i < this.NUMBEROFCATEGORIES;i++){
			if (this.gameObject.GetComponent<ResponsesManager> ().consecutiveSuceed [i] >= this.NACIERTOS){
				// figuresAchieved makes each award one-shot, so later correct answers in the same
				// category do not repeat SendWinStatue.
				if(this.gameObject.GetComponent<ResponsesManager>().figuresAchieved[i]==0){
					this.gameObject.GetComponent<ResponsesManager> ().figuresAchieved [i] = 1;
					this.sfsController.GetComponent<SFSController>().SendWinStatue(i);
					wasWin = true;
				}
			}else{
				win = false;
			}
		}
		if(win == true){
			this.FinishRound();
			return true;
		}
		// When the state is dicing after this player's own correct answer, the dice is reopened
		// only if no statue was won in this call.
		if (this.state == status.dicing && wasWin == false) {
			this.popupDice.SetActive (true);
			this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
			this.popupDice.transform.FindChild ("dado").gameObject.GetComponent<BoxCollider> ().enabled = true;
			this.SetActiveMessage (true);
			ShowBonus ();
		}
		return false;
	}

	/// <summary>
	/// Returns to the pre-game state: counters and turn zeroed, dice closed, input off and every
	/// turn clock hidden. Setting menu stops Update from ticking until StartGame or a turn change
	/// sets an active state again.
	/// </summary>
	public void ResetCounters(){
		this.gameObject.GetComponent<ResponsesManager> ().ResetCounters ();
		this.timeUsed = 0.0f;
		this.timeTurn = 0.0f;
		this.powerUpUsed = 0;
		this.iPowerUp = 0;
		this.actualTurn = 0;
		this.state = status.menu;
		this.popupDice.SetActive(false);
		this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(false);
		this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);
		this.labelCountDownRound.color = this.colorNormalTimeGame;
        foreach (GameObject clock in this.clocksTurn)
            clock.SetActive(false);
	}

	/// <summary>
	/// Handles a wrong answer or a timeout on the current question, either this player's own or, in
	/// waitingTurn, another player's. A selection other than -1 is recorded so that a pending spy
	/// request can be answered. The turn passes only in answering, and only a real selection clears
	/// the inactivity count.
	/// </summary>
	public void FailQuestion(string cat, int selected){
        
        this.watchStatues.Stop ();
			// A miss breaks the free power-up streak but leaves iPowerUp as it is.
			this.iPowerUpFree = 0;
			if(this.usePowerUp == true){
				this.usePowerUp = false;
            }
			if (selected != -1) {
				this.lastResponse = selected;
				if (this.activeSpy == true) {
					SpyRecieved();
				}
			}
		if (this.IsMyTurn ()) {
            // Only the player whose turn it is announces the miss to the others.
            sfsController.GetComponent<SFSController>().SendTurnAction("response", "TriviaFail");
		}
		if (this.state == status.answering) {
			this.state = status.waitingTurn;
			this.timeTurn = 0.0f;
			if(selected!=-1)
				this.noResponse = 0;
			PassTurn ();
		}else if (this.state == status.waitingTurn) {
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaWaintingResponse");
        }
		
		if (this.IsOnlineMode()) {
			this.sfsController.GetComponent<SFSController>().SendGameStatus();
		}
	}

	// Actions for buttonSucceed
	public void SuceedQuestion(string cat, int selected){
        
        // Both power-up counters grow by one. Example: after two correct answers iPowerUp is 2,
        // equal to iPowerUpNeeded, so spy and rainbow become available.
        this.iPowerUpFree = iPowerUpFree + 1;
        this.iPowerUp = iPowerUp + 1;
		this.lastResponse = selected;
		this.watchStatues.Stop ();

		if(this.activeSpy == true){
				SpyRecieved();
		}

		// A correct answer while timeTurn is under 5 seconds, on this player's own turn, calls
		// IncBonusA and sends SendBonus with this client's seat.
		if (this.timeTurn < 5.0f && this.IsMyTurn()) {
			this.gameObject.GetComponent<ResponsesManager>().IncBonusA();
            sfsController.GetComponent<SFSController>().SendBonus(myTurn);
		}

			this.usePowerUp = false;

		// The player who answered correctly keeps the turn: the dice popup reopens, timeTurn
		// restarts and the state goes back to dicing before FinishTurn reports the answer.
		// FinishTurn runs whether or not selected is -1; only the noResponse reset depends on it.
		if (this.state == status.answering) {
			MenuControllerBehaviour.instance.ShowPopup(GameObject.Find("PopUpDicingScreen"));
			this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
			this.popupDice.transform.FindChild ("dado").gameObject.GetComponent<BoxCollider> ().enabled = true;
			this.timeTurn = 0.0f;
			this.state = status.dicing;
            sfsController.GetComponent<SFSController>().SendTurnAction("response", "TriviaCorrect");
			if(selected!=-1)
				this.noResponse = 0;
				this.sfsController.GetComponent<SFSController>().FinishTurn(selected);
		} else if (this.state == status.waitingTurn) {
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaWaintingResponse");
        }

		// CheckStatus may finish the round, and FinishRound sends the game status itself, so it is
		// sent here only when the player has not won.
		this.userWin = this.CheckStatus ();
		if (this.userWin == false && this.IsOnlineMode()) {
			this.sfsController.GetComponent<SFSController>().SendGameStatus();
		}
	}

	/// <summary>
	/// Shows a newly received question. lastResponse goes back to -1 so that a spy request waits
	/// for the new answer. watch starts the 3-second message window, the dice animation stops, and
	/// old action messages and any spy view are cleared.
	/// </summary>
	public void UpdateQuestion(Question qe){
		this.lastResponse = -1;
		this.gameObject.GetComponent<ResponsesManager> ().SetActualQuestion (qe);
		this.gameObject.GetComponent<ResponsesManager> ().UpdateText ();
		this.gameObject.GetComponent<ResponsesManager> ().ChangeQuestion ();
		this.watch.Start ();
        this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(false);
		DeleteOldMessages ();
		CloseSpy ();
	}

    /// <summary>
    /// Rolls for the local player. Outside dicing it only silences the turn countdown, so a second
    /// click or an auto-roll later in the same turn does nothing more. The roll picks from
    /// NUMBEROFCATEGORIES categories, and the result is sent to the server as a Question.
    /// </summary>
    public void TiraDado()
    {
        if (this.countdownLastFiveSecondsAudio != null)
        {
            this.countdownLastFiveSecondsAudio.Stop();
            this.countdownLastFiveSecondsAudio = null;
        }
        if (this.state == status.dicing)
        {
            Question question = new Question();
            question.SetQuestion(dado.Tirada(NUMBEROFCATEGORIES, false));
            this.sfsController.GetComponent<SFSController>().SendQuestion(question);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(false);
            this.popupDice.transform.FindChild("dado").gameObject.GetComponent<BoxCollider>().enabled = true;
            this.state = status.answering;
            this.messageInGame.SetActive(true);
            this.labelMessageInGame.text = CyteTec.Localization.Localization.Localize("TriviaItsYourTurn");
            this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
            this.watch.Start();
        }
    }

	/// <summary>
	/// Rolls with the second Tirada argument true and sends the result, without checking the state
	/// or touching this client's UI.
	/// </summary>
	public void BotTiraDado(){
            Question question = new Question ();
            question.SetQuestion(dado.Tirada(NUMBEROFCATEGORIES, true));
            this.sfsController.GetComponent<SFSController>().SendQuestion(question);
    }

    // When turn pass
	public void FinishTurnResponse(){
		if (this.state == status.waitingTurn) {
			string nickTurn = this.sfsController.GetComponent<SFSController>().GetNickForTurn(this.actualTurn);
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaThrowDice", nickTurn);
            this.timeTurn = 0.0f;
			SetActiveMessage (true);
			ShowBonus ();
		}
	}

	/// <summary>
	/// Shows the waiting popup and reports the end of the round to the server. Setting end keeps
	/// UpdateTime from calling this again; StopGame starts the end animations.
	/// </summary>
	private void FinishRound(){
        WaitingPopUpBehaviour.instance.Show();
        this.sfsController.GetComponent<SFSController>().SendGameStatus();
		if (IsOnlineMode ()) {
      this.sfsController.GetComponent<SFSController>().FinishClassicRound();
    }
	this.state = status.end;
    this.actualTurn = 0;
	this.powerUpUsed = 0;
	}

    /// <summary>
    /// Unsubscribes first so that a later animation ending does not run the end-of-game handoff
    /// again. It then hides the overlays, opens the end-game menu and passes the competition found
    /// in Awake to FinalRound.
    /// </summary>
    private void OnAnimationEnded()
    {
        AnimationPlayer.onAnimationEnded -= OnAnimationEnded;

        this.gameoverAnim.SetActive(false);
        this.winnerAnim.SetActive(false);
        this.gameEndScreen.SetActive(true);
        MenuControllerBehaviour.instance.GoToMenu("MenuEndGameClassic");
        this.gameObject.GetComponent<ResponsesManager>().EndClassic();
        this.gameEndScreen.GetComponent<FinalRound>().Activate(this.competitionId, this.competitionName);
        this.sfsController.GetComponent<SFSController>().ProcessDataUserClassic();
    }

    /// <summary>
    /// watchStatues is stopped on every answer, timeout and turn pass.
    /// </summary>
    public void StartTimeStatue(){
		this.watchStatues.Start ();
	}

	/// <summary>
	/// reconecting freezes both timers in Update until another state is set.
	/// </summary>
	public void Reconnecting(){
		this.state = status.reconecting;
	}

	/// <summary>
	/// Builds the ending sequence. The game-over animation always plays, and when this player won,
	/// the avatar animation and each star follow in order. The state is set to end last, after
	/// CloseRainbow has set answering, so end is the state that remains.
	/// </summary>
	public void StopGame(){
        // Hide Waiting pop up
        WaitingPopUpBehaviour.instance.Hide(false);

        this.countdownLastFiveGameSecondsAudio = null;
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);
        // Paired with the removal at the start of OnAnimationEnded, which runs when the
        // AnimationPlayer finishes the list.
        AnimationPlayer.onAnimationEnded += this.OnAnimationEnded;
        List<Animation> animationsToPlayInOrder = new List<Animation>();

        this.CloseSpy();
        this.CloseRainbow();
        this.popupDice.SetActive(false);     
        
        if (!this.userWin)
        {
            this.gameoverAnim.SetActive(true);
            animationsToPlayInOrder.Add(this.gameoverAnim.GetComponent<Animation>());
        } else {
            this.gameoverAnim.SetActive(true);
            animationsToPlayInOrder.Add(this.gameoverAnim.GetComponent<Animation>());

            this.winnerAnim.SetActive(true);
            animationsToPlayInOrder.Add(this.winnerAnim.transform.FindChild("Avatar_Anim").gameObject.GetComponent<Animation>());
            this.winnerAnim.transform.Find("Avatar_Anim/Label").gameObject.GetComponent<UILabel>().text = Account.instance.UserName;

            foreach (Transform child in this.winnerAnim.transform.FindChild("Stars")) {
                animationsToPlayInOrder.Add(child.gameObject.GetComponent<Animation>());
            }
        }
        AnimationPlayer instance = AnimationPlayer.NewInstance();
        instance.Init(animationsToPlayInOrder, false);
        instance.PlayOnce();
        this.state = status.end;
    }

    /// <summary>
    /// Overrides the round length read from config in Awake.
    /// </summary>
    public void setDuration(float maxTime){
		this.totalTimeDuration = maxTime;
	}

	/// <summary>
	/// Starts the local player's dicing phase. The subtitle text assigned first is replaced by the
	/// localized text before the method returns.
	/// </summary>
	public void GetTurn(){
		this.labelDicing.text = "Tu turno, tira el dado!";
        this.SetActiveMessage(true);
        this.ShowBonus();
        this.watchReponses.Start();
        
        this.popupDice.SetActive(true);
        this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(true);
        this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaYourTurn");
        this.state = status.dicing;
	}

	/// <summary>
	/// Ends the local player's turn after a miss: the countdown audio and stopwatches stop, the
	/// dice closes, and the server is told through TurnPass. PassTurnResponse sets the clocks for
	/// the next player later; the subtitle here uses actualTurn as it stands at the time of the
	/// call.
	/// </summary>
	private void PassTurn(){
        if (this.countdownLastFiveSecondsAudio != null)
        {
            this.countdownLastFiveSecondsAudio.Stop();
            this.countdownLastFiveSecondsAudio = null;
        }
        this.watchReponses.Stop ();
		this.watchStatues.Stop ();
		this.state = status.waitingTurn;
		this.labelMessageInGame.text = string.Empty;
		string nickTurn = this.sfsController.GetComponent<SFSController>().GetNickForTurn(this.actualTurn);
        this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaThrowDice", nickTurn);
        this.popupDice.SetActive (false);
		this.timeTurn = 0.0f;
		SetActiveMessage (true);
		ShowBonus ();
		this.labelCountDownTurn.color = this.colorCountDownNormal;
		if (this.IsOnlineMode()) {
			this.sfsController.GetComponent<SFSController>().TurnPass();
		}
	}

    /// <summary>
    /// Applies a turn change. Every clock is hidden and reset to a full dial, and then the current
    /// player's clock is shown. actualTurn must already hold the new seat and be one that
    /// CalculatePosPlayer can place, since -1 would be used as an array index and throw.
    /// </summary>
    public void PassTurnResponse()
    {
        SetActiveMessage(true);
        ShowBonus();

        for(int i=0; i<this.clocksTurn.Length; i++)
        {
            this.clocksTurn[i].SetActive(false);
        }

        NGUITools.PlaySound(this.audiosGameplay.clipChangeTurn);
        this.labelCountDownTurn.text = string.Empty;
        this.labelCountDownTurnTwo.text = string.Empty;
        this.labelCountDownTurnThree.text = string.Empty;
        this.labelCountDownTurnFour.text = string.Empty;

        this.spriteTimerOne.fillAmount = 1.0f;
        this.spriteTimerTwo.fillAmount = 1.0f;
        this.spriteTimerThree.fillAmount = 1.0f;
        this.spriteTimerFour.fillAmount = 1.0f;

        this.clocksTurn[this.CalculatePosPlayer(this.actualTurn)].SetActive(true);
        // The dice button is enabled only for the player whose turn it is; the others wait with it
        // disabled.
        if (this.IsMyTurn())
        {
            this.GetTurn();
            this.popupDice.transform.FindChild("dado").GetComponent<UIButton>().isEnabled = true;
        }
        else
        {
            this.state = status.waitingTurn;
            this.popupDice.SetActive(false);
            string nickTurn = this.sfsController.GetComponent<SFSController>().GetNickForTurn(this.actualTurn);
            this.labelDicing.text = CyteTec.Localization.Localization.Localize("TriviaThrowDice", nickTurn);
            this.popupDice.transform.FindChild("dado").GetComponent<UIButton>().isEnabled = false;
        }
        this.timeTurn = 0.0f;
    }

    #region IGameplayController implementation

    /// <summary>
    /// True only while this client is rolling or answering; waitingTurn counts as started but not
    /// as playing.
    /// </summary>
    public bool IsPlaying(){
		if (this.state == status.answering || this.state == status.dicing)
			return true;
		return false;
	}
	public bool GameHasStarted(){
		if (this.state == status.answering || this.state == status.dicing || this.state == status.waitingTurn)
			return true;
		return false;
	}
	public bool IsWaiting(){
		if (this.state == status.waitingTurn)
			return true;
		return false;
	}
	public bool IsOnlineMode(){
		return true;
	}
	public bool IsClassic(){
		return true;
	}
	/// <summary>
	/// Sets this client's seat and chooses the state by comparing it with actualTurn, so actualTurn
	/// should be set first. A match goes straight to answering rather than to dicing.
	/// </summary>
	public void SetTurn(int a){
		this.myTurn = a;
		if (this.myTurn != this.actualTurn) {
			this.state = status.waitingTurn;
		} else {
			this.state = status.answering;
		}
	}

	/// <summary>
	/// The server time is in milliseconds, so 7500 becomes 7.5 seconds of the turn already used.
	/// </summary>
	public void SetTimeTurnEllapse(long ellapsed){
		this.timeTurn = (((float)(ellapsed))/1000.0f);
	}
	public int GetMyTurn(){
		return this.myTurn;
	}
	public int GetActualTurn(){
		return this.actualTurn;
	}
	public void SetActualTurn(int a){
		this.actualTurn = a;
	}
	/// <summary>
	/// Has the same effect as SetActualTurn.
	/// </summary>
	public void RecoverActualTurn(int a){
		if (this.actualTurn != a) {
			this.actualTurn = a;
		}
	}

	public int GetMaxPlayers(){
		return this.maxPlayers;
	}
	
	public void SetMaxPlayers(int max){
		this.maxPlayers = max;
	}
	private bool IsMyTurn(){
		if (this.actualTurn == this.myTurn) {
			return true;
		} else {
			return false;
		}
	}
	#endregion

	public int GetNumberSuccessForWin(){
		return this.NACIERTOS;
	}

	public string GetLevel(){
		return this.dado.GetLevel();
	}

	public int GetIPowerUp(){
		return this.iPowerUp;
	}

	public int GetIPowerUpNeeded(){
		return this.iPowerUpNeeded;
	}    

    /// <summary>
    /// Stores the localized text at the acting player's screen position. Messages of type response
    /// are stored but not shown until a later SetActiveMessage(true).
    /// </summary>
    public void SetActionMessage(string type, string text, int turn){
		this.newMessage[this.CalculatePosPlayer(turn)]= CyteTec.Localization.Localization.Localize(text);
		if(type != "response")
			SetActiveMessage(true);
	}

	/// <summary>
	/// Showing restarts the 3-second watchLastAction that UpdateTime uses to hide the bubbles
	/// again, and slots holding empty strings are skipped. Hiding stops the watch without resetting
	/// it.
	/// </summary>
	private void SetActiveMessage(bool act){
		if (act) {
			this.watchLastAction.Reset();
			this.watchLastAction.Start();
			for(int i=0;i < this.messages.Length ;i++){
				if(this.newMessage[i]!=string.Empty){
					this.messages[i].transform.FindChild("lastActionLabel").gameObject.GetComponent<UILabel>().text = this.newMessage[i];
					this.messages[i].SetActive (true);
				}
			}
		} else {
			this.watchLastAction.Stop();
			for(int i=0;i < this.messages.Length ;i++){	
				this.messages[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// SetActiveMessage treats an empty string as no message.
	/// </summary>
	private void DeleteOldMessages(){
		for(int i=0;i<newMessage.Length;i++)
			newMessage[i]=string.Empty;
	}

	public UnityEngine.Color GetGoldColor(){
		return this.goldQuestion;
	}

	/// <summary>
	/// Applies one player's category progress to their panel. When a figure's fill changes to
	/// exactly 1.0, it plays the winner animation with that player's nick and avatar, and the
	/// statuette with the current category's image and name. Seats of 4 or more are ignored, and so
	/// is any call while this object is inactive.
	/// </summary>
	public void FigureUpdate(float[] progressUser, int turnUser){
		if (this.gameObject.activeSelf == true && turnUser < 4) {
            Logging.Log("UPDATE DE FIGURA en panelPlayer"+(this.CalculatePosPlayer(turnUser)+1).ToString()+"NUMERO DE ACIERTOS FOR WIN " + this.GetNumberSuccessForWin(), Logging.Level.Log, Logging.Severity.Info);
			for(int i=0;i<this.NUMBEROFCATEGORIES;i++){
				float oldValue = GameObject.Find("panelPlayer"+(this.CalculatePosPlayer(turnUser)+1).ToString()+"/figures/Shadow"+i.ToString()+"/Category"+i.ToString()).GetComponent<SpriteOrTexture>().GetFillAmout ();
				GameObject.Find("panelPlayer"+(this.CalculatePosPlayer(turnUser)+1).ToString()+"/figures/Shadow"+i.ToString()+"/Category"+i.ToString()).GetComponent<SpriteOrTexture>().Fill (progressUser [i]);
				// Because the new value is compared with the old fill, a repeated 1.0 for the same
				// category does not replay the celebration.
				if (oldValue != progressUser [i] && progressUser [i] == 1.0f) {
					this.winnerAnim.SetActive (true);
					this.winnerAnim.transform.FindChild ("Avatar_Anim").gameObject.GetComponent<Animation> ().Play ();
					this.winnerAnim.transform.Find ("Avatar_Anim/Label").gameObject.GetComponent<UILabel> ().text = this.sfsController.GetComponent<SFSController> ().GetNickForTurn (turnUser);
					string url_avatar = this.sfsController.GetComponent<SFSController> ().GetUrlAvatarForTurn (turnUser);
                    GameObject winnerAvatar = winnerAnim.transform.Find("Avatar_Anim/Avatar").gameObject;
                    winnerAvatar.GetComponent<Texture2DCached>().SetUrl(url_avatar, (avatarTexture) =>
                    {
                        if (avatarTexture != null)
                        {
                            float gppwidth = avatarTexture.width > this.maxAvatarWidth ? this.maxAvatarWidth / avatarTexture.width : 1.0f;
                            float gppheight = avatarTexture.height > this.maxAvatarHeight ? this.maxAvatarHeight / avatarTexture.height : 1.0f;
                            float gppfinalRatio = Math.Min(gppwidth, gppheight);

                            winnerAvatar.transform.localScale = new Vector3(avatarTexture.width * gppfinalRatio, avatarTexture.height * gppfinalRatio, 0.0f);
                        }
                    });
              
                    this.winStatuatte.SetActive (true);
					
					// The statuette copies the image of the scene's categoryImage object and names
					// the category of the question ResponsesManager now holds.
					this.winStatuatte.transform.Find ("StatuetteAnim/SpriteOrTexture").gameObject.GetComponent<SpriteOrTexture> ().SetImage (GameObject.Find ("categoryImage").GetComponent<SpriteOrTexture> ());
                    this.winStatuatte.transform.Find ("StatuetteAnim/Label").gameObject.GetComponent<UILabel> ().text =CyteTec.Localization.Localization.Localize("TriviaStatueOf",
                        CyteTec.Localization.Localization.Localize(
                            this.gameObject.GetComponent<ResponsesManager>().GetActualQuestion().GetNameCategory()));
                    foreach (Transform child in this.winnerAnim.transform.FindChild("Stars")) {
						child.gameObject.GetComponent<Animation> ().Play ();
					}
					this.winStatuatte.transform.FindChild("StatuetteAnim").gameObject.GetComponent<Animation>().Play();
					foreach (Transform child in this.winStatuatte.transform.FindChild("StarsB")) {
						child.gameObject.GetComponent<Animation> ().Play ();
					}


				}
			}
		}
	}

    /// <summary>
    /// Fills panels 1 to Length, starting from the entry whose turn is myTurn and wrapping at
    /// maxPlayers, in the same order that CalculatePosPlayer uses. Example with four players and
    /// the local one at index 2: panels 1 to 4 get entries 2, 3, 0 and 1. The array must contain
    /// this client's seat, since a turnStart of -1 would be used as an index.
    /// </summary>
    public void SetNickLabels(CharacterTrivial[] arrayCharactersTrivial)
    {
        int turnStart = -1;

        for (int i = 0; i < arrayCharactersTrivial.Length; i++)
        {
            if (arrayCharactersTrivial[i].turn == this.myTurn)
                turnStart = i;
        }

        for (int count = 1; count <= arrayCharactersTrivial.Length; count++)
        {
            CharacterTrivial charTrivial = arrayCharactersTrivial[turnStart];
            GameObject.Find("nicknameLabel" + count.ToString()).GetComponent<UILabel>().text = charTrivial.nick;
            GameObject.Find("panelPlayer" + count.ToString() + "/Avatar/AvatarLevel").GetComponent<UILabel>().text = charTrivial.level;
            this.SetAvatar(count, charTrivial.avatar);
            this.SetFlag(count, charTrivial.flag);

            turnStart++;
            if (turnStart >= this.maxPlayers)
            {
                turnStart = 0;
            }
        }
    }

    /// <summary>
    /// Form with parallel arrays. It writes labels 1 to maxPlayers, walking from the index of this
    /// client's seat with the same wrap.
    /// </summary>
    [Obsolete("Use SetNickLabelscharacter(characterTrivial[] obj)")]
    public void SetNickLabels(int[] turns, string[] nicks,string[] avatars, string[] flags, string[] levels)
	{
		int countNicks = 0;
		int turnLocalStart = this.myTurn; // Turno que estoy
		int countLocalLabels = 1;
		this.SetAvatar (turnLocalStart,countLocalLabels);
		this.SetFlag (turnLocalStart, countLocalLabels);
		
		// Busco el turno en el arregloe le asigno la posision de la label donde se va a mostrar
		
		for(int i=0;i<turns.Length;i++){
			if(turns[i]== this.myTurn)
				turnLocalStart= i;
		}
		
		while(countNicks < this.maxPlayers)
		{
			GameObject.Find("nicknameLabel"+countLocalLabels.ToString()).GetComponent<UILabel>().text = nicks[turnLocalStart];	
			GameObject.Find("panelPlayer"+countLocalLabels.ToString()+"/Avatar/AvatarLevel").GetComponent<UILabel>().text = levels[turns[turnLocalStart]];
			this.SetAvatar (turnLocalStart,countLocalLabels);
			this.SetFlag (turns[turnLocalStart], countLocalLabels);
            
			
			turnLocalStart++;
			if(turnLocalStart >= this.maxPlayers){
				turnLocalStart =0;
			}
			countLocalLabels++;
			countNicks++;
		}
	}
	
	/// <summary>
	/// Fits the downloaded avatar into maxAvatarWidth by maxAvatarHeight, as Awake does. The this
	/// != null check uses Unity's overloaded comparison, so a callback that arrives after this
	/// component is destroyed, or that carries a texture with an empty name, changes nothing.
	/// </summary>
	private void SetAvatar(int pos, string urlAvatar)
	{
        GameObject avatarImage = GameObject.Find("AvatarImg" + pos.ToString());
        avatarImage.GetComponent<Texture2DCached>().SetUrl(urlAvatar, (avatarTexture) =>
        {
            if (avatarTexture != null)
            {
                float gppwidth = avatarTexture.width > this.maxAvatarWidth ? this.maxAvatarWidth / avatarTexture.width : 1.0f;
                float gppheight = avatarTexture.height > this.maxAvatarHeight ? this.maxAvatarHeight / avatarTexture.height : 1.0f;
                float gppfinalRatio = Math.Min(gppwidth, gppheight);
                if (avatarTexture != null && this != null && !string.IsNullOrEmpty(avatarTexture.name))
                {
                    avatarImage.transform.localScale = new Vector3(avatarTexture.width * gppfinalRatio, avatarTexture.height * gppfinalRatio, 0.0f);
                }
            }
        });
	}

    /// <summary>
    /// Flags are drawn at a fixed 30% of their texture size, so a 64x48 flag becomes 19.2x14.4.
    /// </summary>
    public void SetFlag(int pos, string urlFlag)
    {
        GameObject flagImage = this.transform.Find("panelPlayer"
            + pos.ToString() + "/Avatar/AvatarFlag").gameObject;
        flagImage.GetComponent<Texture2DCached>().SetUrl(urlFlag, (flagTexture) =>
        {
            if (flagTexture != null)
            {
                float gppfinalRatio = 0.3f;
                if (flagTexture != null && this != null && !string.IsNullOrEmpty(flagTexture.name))
                {
                    flagImage.transform.localScale = new Vector3(flagTexture.width * gppfinalRatio, flagTexture.height * gppfinalRatio, 0.0f);
                }
            }
        });
    }

	/// <summary>
	/// Same as the URL overload, except that the avatar URL for the given seat comes from
	/// SFSController.
	/// </summary>
	private void SetAvatar(int turn, int pos)
	{
        GameObject avatarImage = GameObject.Find("AvatarImg" + pos.ToString());
        avatarImage.GetComponent<Texture2DCached>().SetUrl(sfsController.GetComponent<SFSController>().GetUrlAvatarForTurn(turn), (avatarTexture) =>
        {
            if (avatarTexture != null)
            {
                float gppwidth = avatarTexture.width > this.maxAvatarWidth ? this.maxAvatarWidth / avatarTexture.width : 1.0f;
                float gppheight = avatarTexture.height > this.maxAvatarHeight ? this.maxAvatarHeight / avatarTexture.height : 1.0f;
                float gppfinalRatio = Math.Min(gppwidth, gppheight);
                if (avatarTexture != null && this != null && !string.IsNullOrEmpty(avatarTexture.name))
                {
                    avatarImage.transform.localScale = new Vector3(avatarTexture.width * gppfinalRatio, avatarTexture.height * gppfinalRatio, 0.0f);
                }
            }
        });
    }

    /// <summary>
    /// Seat-based flag overload; the URL comes from SFSController.
    /// </summary>
    public void SetFlag(int turn, int pos)
    {
        GameObject flagImage = this.transform.Find("panelPlayer"
            + pos.ToString() + "/Avatar/AvatarFlag").gameObject;
        flagImage.GetComponent<Texture2DCached>().SetUrl(sfsController.GetComponent<SFSController>().GetUrlFlagForTurn(turn), (flagTexture) =>
        {
            if (flagTexture != null)
            {
                float gppfinalRatio = 0.3f;
                if (flagTexture != null && this != null && !string.IsNullOrEmpty(flagTexture.name))
                {
                    flagImage.transform.localScale = new Vector3(flagTexture.width * gppfinalRatio, flagTexture.height * gppfinalRatio, 0.0f);
                }
            }
        });
    }


    /// <summary>
    /// Maps a seat to a screen position: this client's seat is 0, and the others follow in seat
    /// order after it, wrapping at maxPlayers. Example with maxPlayers 4 and myTurn 2: seat 3 maps
    /// to 1, seat 0 to 2 and seat 1 to 3. A seat outside 0 to maxPlayers-1 returns -1.
    /// </summary>
    public int CalculatePosPlayer(int turnPlayer){
		int pos = -1;
		int turnlocal = this.myTurn; // Turno desde el que comienzo a mostrar los nombres
		if (turnPlayer == this.myTurn)
			return 0;

		// The loop does not stop on a match. Its last step returns to myTurn, which was already
		// handled above, so a found pos is not overwritten.
		for (int i=1; i <= this.maxPlayers; i++) {
			turnlocal++;
			if(turnlocal > (this.maxPlayers-1)){
				turnlocal = 0;
			}
			if(turnlocal == turnPlayer){
				pos = i;
			}
		}
		return pos;
	}

    /// <summary>
    /// Adds up frame time from the 6-second mark and plays the ending sound once a second has
    /// passed. The stored handle stops it from repeating until TiraDado or PassTurn clears it.
    /// </summary>
    private void LastSecondsTurn()
    {
        this.countDownLastSecondsTurn += (Time.deltaTime);
        if (this.countDownLastSecondsTurn >= 1 && this.countdownLastFiveSecondsAudio == null)
        {
            this.countdownLastFiveSecondsAudio = NGUITools.PlaySound(
                this.endingSound.clip, this.endingSound.volume, this.endingSound.pitch);
            this.countDownLastSecondsTurn = 0.0f;
        }
    }

    /// <summary>
    /// Begins at 11 seconds left. After 5 seconds have added up, about 6 seconds before the end,
    /// the round clock turns to the finishing colour and the sound plays once.
    /// </summary>
    private void LastSecondsGame()
    {
        this.countDownLastSecondsGame += (Time.deltaTime);
        if (this.countDownLastSecondsGame >= 5 && this.countdownLastFiveGameSecondsAudio == null)
        {
            this.labelCountDownRound.color = this.colorFinishingGame;
            this.countdownLastFiveGameSecondsAudio = NGUITools.PlaySound(
                this.endingSound.clip, this.endingSound.volume, this.endingSound.pitch);
            this.countDownLastSecondsGame = 0.0f;
        }
    }

    /// <summary>
    /// Reopens the dice popup with its animation running.
    /// </summary>
    public void CloseWarningPopUp()
    {
        this.popupDice.SetActive(true);
        this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(true);
    }

    /// <summary>
    /// Stored by screen position so that it lines up with labelBonus.
    /// </summary>
    public void SetBonus(int turnBonus)
    {
        this.earnedBonus[this.CalculatePosPlayer(turnBonus)] = true;
    }

    public void SetTenQuestions(int turnBonus)
    {
        this.tenQuestions[this.CalculatePosPlayer(turnBonus)] = true;
    }

    /// <summary>
    /// For the same position a bonus takes precedence over the ten-questions label; positions with
    /// neither flag are left as they are.
    /// </summary>
    private void ShowBonus()
    {
        for (int i = 0; i < this.earnedBonus.Length; i++)
        {
            if (this.earnedBonus[i] == true)
            {
                this.labelBonus[i].GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize("TriviaBonus");
                this.labelBonus[i].SetActive(this.earnedBonus[i]);
            }
            else if (this.tenQuestions[i] == true)
            {
                this.labelBonus[i].GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize("TriviaNumberPos");
                this.labelBonus[i].SetActive(this.tenQuestions[i]);
            }
        }
    }

    /// <summary>
    /// Hides every label and clears both flags, so each flag is shown in at most one message
    /// window.
    /// </summary>
    private void CloseBonus()
    {
        for (int i = 0; i < this.earnedBonus.Length; i++)
        {
            this.labelBonus[i].SetActive(false);
            this.earnedBonus[i] = false;
            this.tenQuestions[i] = false;
        }
    }

	/// <summary>
	/// Opens the spy view only when all of these hold: no power-up is in use, iPowerUp has reached
	/// iPowerUpNeeded, ResponsesManager has no active power-up, this player's input is enabled, at
	/// least one spy is in stock, and the account level meets the spy level. Otherwise only the
	/// disabled click sound plays.
	/// </summary>
	public void SpyActive(){
		bool isUserTurn = this.gameObject.GetComponent<ResponsesManager>().GetUserEnabled();
        UnityEngine.Debug.Log("Entra en powerUp Spy");
        if (this.usePowerUp == false && this.iPowerUp >= this.iPowerUpNeeded 
            && this.gameObject.GetComponent<ResponsesManager>().GetPowerUp() == false && isUserTurn == true 
            && this.gameObject.GetComponent<ResponsesManager>().GetSpyAmount() > 0 && 
            this.gameObject.GetComponent<ResponsesManager>().GetSpyLevel() <= Account.instance.level)
        {
            NGUITools.PlaySound(this.audiosGameplay.clipClickPowerUpEnabled);
            this.popupSpy.SetActive (true);
			this.UsedPowerUp("spy");
            // SendSpy returns the avatar URLs for the spy slots, numbered from 1. Each slot starts
            // with an empty answer and the thinking status.
            string[] urlAvatars = this.sfsController.GetComponent<SFSController>().SendSpy();
            // Input stays off while spying; CloseSpy turns it back on.
            this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);
            for (int i = 0; i < urlAvatars.Length; i++)
            {
                GameObject response = GameObject.Find("responsePlayer" + (i + 1).ToString());
                response.GetComponent<UILabel>().text = string.Empty;

                GameObject status = GameObject.Find("statusPlayer" + (i + 1).ToString());
                status.GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize("TriviaThinking");
                status.GetComponent<UILabel>().color = this.colorTextThinking;

                Transform playerAvatar = GameObject.Find("spyPlayer" + (i + 1).ToString()).transform.FindChild("AvatarImg");
                playerAvatar.GetComponent<Texture2DCached>().SetUrl(urlAvatars[i], (avatarTexture) =>
                {
                    if (avatarTexture != null)
                    {
                        float gppwidth = avatarTexture.width > this.maxAvatarWidth ? this.maxAvatarWidth / avatarTexture.width : 1.0f;
                        float gppheight = avatarTexture.height > this.maxAvatarHeight ? this.maxAvatarHeight / avatarTexture.height : 1.0f;
                        float gppfinalRatio = Math.Min(gppwidth, gppheight);

                        playerAvatar.transform.localScale = new Vector3(avatarTexture.width * gppfinalRatio, avatarTexture.height * gppfinalRatio, 0.0f);
                    }
                });
            }
			// Using the spy consumes the streak.
			this.iPowerUp = 0;
		}else{
			NGUITools.PlaySound(this.audiosGameplay.clipClickPowerUpDisabled);
		}
	}

	/// <summary>
	/// Answers a spy request with this player's answer. If no answer has been given yet, activeSpy
	/// is set, and FailQuestion or SuceedQuestion call back here once lastResponse holds the
	/// selection.
	/// </summary>
	public void SpyRecieved(){
		if(this.lastResponse != -1){
			this.sfsController.GetComponent<SFSController>().SendSpyResponse(this.lastResponse);
			this.activeSpy = false;
		}else{	
			this.activeSpy = true;
		}
	}

	/// <summary>
	/// Closes the view only once a spied player has been picked; an open spy view with no pick
	/// stays open.
	/// </summary>
	public void hideSpy(){
		if(this.selectedSpied == true){
			CloseSpy();
		}
	}

	/// <summary>
	/// Resets the three spy slots to thinking with no answer, skipping slots not found in the
	/// scene, and ends the power-up: input back on, popup hidden and pick cleared.
	/// </summary>
	private void CloseSpy(){
		this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(true);
		for(int i = 1; i <= 3; i++){
			GameObject response = GameObject.Find("responsePlayer"+i.ToString());
			GameObject status = GameObject.Find("statusPlayer"+i.ToString());
			if (status != null) {
				status.GetComponent<UILabel> ().text = CyteTec.Localization.Localization.Localize("TriviaThinking");
				status.GetComponent<UILabel> ().color = this.colorTextThinking;
				response.GetComponent<UILabel> ().text = string.Empty;
			}
		}
		this.selectedSpied = false;
		this.popupSpy.SetActive(false);
		this.usePowerUp = false;
	}
	
	/// <summary>
	/// The used entry of the clicked avatar is the slot suffix. A pick counts only if that player's
	/// answer is already in the slot and nothing was picked yet. It then activates the power-up,
	/// clears the status so the answer can be read, tells the others on this player's own turn, and
	/// starts the 3-second watchSpy, after which UpdateTime closes the view.
	/// </summary>
	public void ClickAvatar(UnityEngine.Object sender)
	{
		GameObject item = sender as GameObject;
		SerializableDictionary serializableDictionary = item.GetComponent<SerializableDictionary>();
		string used = serializableDictionary.Dictionary.ContainsKey("used") ? serializableDictionary.Dictionary["used"] : null;
		GameObject response = GameObject.Find("responsePlayer"+used);
		if(response.GetComponent<UILabel>().text!=string.Empty && this.selectedSpied == false){
			this.usePowerUp = true;
			this.gameObject.GetComponent<ResponsesManager>().ActivatePowerUp();
			GameObject status = GameObject.Find("statusPlayer"+used);
			status.GetComponent<UILabel>().text = string.Empty;
			response.GetComponent<UILabel>().enabled = true;
			this.selectedSpied = true;
			if(this.IsOnlineMode() && this.IsMyTurn()){
				this.sfsController.GetComponent<SFSController>().SendTurnAction("spy",used);
				
			}
			this.watchSpy.Start();
		}
	}
	
	/// <summary>
	/// Lets the player choose the category instead of rolling. It requires the streak, no active
	/// power-up in ResponsesManager, stock and level, but not enabled input. It hides the dice and
	/// starts the 5-second watchRainbow; SelectCategory or ExpiredTimeRainbow ends the choice.
	/// </summary>
	public void OpenRainbow(){
		int rainbowLevel = this.gameObject.GetComponent<ResponsesManager> ().GetRainbowLevel ();
		int rainbowAmount = this.gameObject.GetComponent<ResponsesManager> ().GetRainbowAmount ();
		if (this.iPowerUp >= this.iPowerUpNeeded && this.gameObject.GetComponent<ResponsesManager> ().GetPowerUp () == false
            && this.gameObject.GetComponent<ResponsesManager>().GetRainbowAmount() > 0 
            && this.gameObject.GetComponent<ResponsesManager>().GetRainbowLevel() <= Account.instance.level) {
            NGUITools.PlaySound(this.audiosGameplay.clipClickPowerUpEnabled);
            this.usePowerUp = true;
			this.UsedPowerUp("rainbow");
			this.gameObject.GetComponent<ResponsesManager> ().ActivatePowerUp ();
			this.popupRainbow.SetActive(true);
			this.popupDice.SetActive(false);
			this.popupDice.transform.FindChild("dado").gameObject.GetComponent<SlotAnimation>().SetAnimation(false);
			this.iPowerUp = 0;
			this.gameObject.GetComponent<ResponsesManager> ().SetUserEnabled (false);
			this.watchRainbow.Start ();
		} else {
            NGUITools.PlaySound(this.audiosGameplay.clipClickPowerUpDisabled);
        }
	}

	/// <summary>
	/// Common bookkeeping for any power-up: the button goes inactive, the counter in
	/// ResponsesManager is reset and powerUpUsed grows by one. For the four known types it records
	/// stats and tells the backend that one item was used, taking the item id from the power-up's
	/// scene object. When the reply contains a total, the account stock and the displayed counts
	/// are updated. Any other type string gets only the common part.
	/// </summary>
	public void UsedPowerUp(string type){
		this.gameObject.GetComponent<ResponsesManager> ().SetActivePowerUp (false);
		this.gameObject.GetComponent<ResponsesManager> ().SetIPowerUp (0);
        int itemId = 0;
		this.powerUpUsed ++;
		switch(type){
			case("spy"):
				GameStats.Instance.Add("spy",1);
				GameStats.Instance.Add("usedPowerups",1);

                itemId = GameObject.Find("spyPowerUp").GetComponent<PowerUpElementInfo>().GetPowerUpID();

                BackendMethods3.NotifyObjectUse3(itemId, ConsecutionMotiveNegativeV3.use,
                    Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1,
                    (result, response) =>
                    {
                        if (response.Result && response.Response.ContainsKey("total"))
                        {
                            Account.instance.SetUserObjectAmount(itemId, (int)response.Response["total"]);

                            this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
                        }
                    });
				break;
			// clue and doubleclue both add to the clue stat, and neither adds to usedPowerups.
			case("clue"):
				GameStats.Instance.Add("clue",1);
 
                itemId = GameObject.Find("clueButton").GetComponent<PowerUpElementInfo>().GetPowerUpID();

                BackendMethods3.NotifyObjectUse3(itemId, ConsecutionMotiveNegativeV3.use,
                    Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1,
                    (result, response) =>
                    {
                        if (response.Result && response.Response.ContainsKey("total"))
                        {
                            Account.instance.SetUserObjectAmount(itemId, (int)response.Response["total"]);
                            this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
                        }
                    });
				break;
			case("doubleclue"):
				GameStats.Instance.Add("clue",1);

                itemId = GameObject.Find("doubleClueButton").GetComponent<PowerUpElementInfo>().GetPowerUpID();
                BackendMethods3.NotifyObjectUse3(itemId, ConsecutionMotiveNegativeV3.use,
                    Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1,
                    (result, response) =>
                    {
                        if (response.Result && response.Response.ContainsKey("total"))
                        {
                            Account.instance.SetUserObjectAmount(itemId, (int)response.Response["total"]);
                            this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();

                        }
                    });
                break;
			case("rainbow"):
				GameStats.Instance.Add("usedPowerups",1);

                itemId = GameObject.Find("activateRainbow").GetComponent<PowerUpElementInfo>().GetPowerUpID();
                BackendMethods3.NotifyObjectUse3(itemId, ConsecutionMotiveNegativeV3.use,
                    Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1,
                    (result, response) =>
                    {
                        if (response.Result && response.Response.ContainsKey("total"))
                        {
                            Account.instance.SetUserObjectAmount(itemId, (int)response.Response["total"]);
                            this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
                        }
                    });
                break;
		}
	}
	

	/// <summary>
	/// Handles a rainbow button click. The timer is reset first so that it cannot expire during the
	/// choice. The button's option entry is the category index, or -1 when absent, and the chosen
	/// question goes to the server before CloseRainbow moves the state to answering.
	/// </summary>
	public void SelectCategory(UnityEngine.Object sender){
        watchRainbow.Reset();
		GameObject item = sender as GameObject;
		SerializableDictionary serializableDictionary = item.GetComponent<SerializableDictionary>();
		int catSelected = serializableDictionary.Dictionary.ContainsKey("option") ? int.Parse(serializableDictionary.Dictionary["option"]) : -1;
        Question question = new Question();
        question.SetQuestion(this.dado.SelectedCategory(catSelected));
        this.sfsController.GetComponent<SFSController>().SendQuestion(question);
        CloseRainbow();
	}

    /// <summary>
    /// When the category choice runs out of time, the dice is rolled. The roll comes first, while
    /// the state is still dicing, because CloseRainbow sets it to answering.
    /// </summary>
    private void ExpiredTimeRainbow(){
        TiraDado();
        CloseRainbow();
    }

    /// <summary>
    /// Ends the rainbow choice by setting answering and re-enabling input. StopGame also calls it
    /// and then sets end.
    /// </summary>
    private void CloseRainbow(){
        watchRainbow.Reset();
        state = status.answering;
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(true);
        this.popupRainbow.SetActive(false);
    }

    /// <summary>
    /// Leaves the game on the server first, then removes the escape handler and goes back one menu.
    /// </summary>
    private void Exit(){
        this.sfsController.GetComponent<SFSController>().ExitGamePlay();
        MenuControllerBehaviour.instance.UnregisterEscapeAction();
        MenuControllerBehaviour.instance.GoBack();
    }

    /// <summary>
    /// The numeric order matters: UpdateTime treats every value from answering upward as past the
    /// roll.
    /// </summary>
    public enum status
	{
		reconecting = 0,
		menu = 1,
		waitingTurn = 2,
		dicing = 3,
		answering = 4,
		end = 5
	}
}
