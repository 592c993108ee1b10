/*
 * Runs a simulated opponent that joins a trivia room through its own SFS client and plays by a
 * time-driven state machine. Initialize reads timing and skill settings from backend objects,
 * restores counters and turn data from a status dictionary, then connects. The login handler joins
 * the room and starts either classic turn play or the quick round. Each frame Update dispatches on
 * state, and the answering handlers wait until fTime+timeWait before they answer, count the result
 * and publish game_status. Server commands and received objects move the bot between waiting,
 * rolling and answering.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Sfs2X.Entities; 
using Sfs2X.Entities.Data;
using Sfs2X.Core;

public class IABot : MonoBehaviour  
{  	
	
	private string roomName = string.Empty;

	/// <summary>
	/// These are the phases Update reads. popUp means about to roll and answering means answering
	/// its own roll. answeringNotTurn means answering another player's question, and the quick
	/// values belong to the quick round.
	/// </summary>
	public enum status 
	{
		popUp 				= 0,   
		answering 			= 1,   
		answeringNotTurn 	= 2,
		waitingturn 		= 3,
		stop				= 4,
		quickModeQuestion	= 5,
		quickModeAsk		= 6,
		stopQuick			= 7,
		finishQuick			= 8
	}
	
	public status state;
	GameObject gMenuPlaying;
	private int NUMBEROFCATEGORIES;
	private UILabel labelDicing;
	
	/// <summary>
	/// desviation is added to the human ratio for adaptable bots. staticRatio is a 0-100 percentage
	/// used by the others.
	/// </summary>
	public float desviation;
	public float staticRatio;	
	/// <summary>
	/// maxTimeSlot is the number of seconds waited before rolling. The answering bounds limit the
	/// random delay before an answer.
	/// </summary>
	public float maxTimeSlot;
	public float minTimeAnswering;
	public float maxTimeAnswering;
	/// <summary>
	/// Holds the last answer index, or -1 when no answer is pending for a spy.
	/// </summary>
	public int lastResponse = -1;
	/// <summary>
	/// Per-category counters, indexed by ResponsesManager.GetPosCat. figuresAchieved holds 1 for
	/// each statue won.
	/// </summary>
	public int[] counterSuceed;
	public int[] counterFail;
	public int[] figuresAchieved;
	
	private string nick;
	private string avatar;
	
	private string userId;
	private string myColor;
	/// <summary>
	/// fTime is Time.time when the current wait began. timeWait is the delay added to it before the
	/// next action fires.
	/// </summary>
	public float fTime;
	public float timeWait;
	/// <summary>
	/// totalTime adds up roll and answer delays and is sent as time_response. totalTimeStatue adds
	/// up only the delays of answers that won a statue.
	/// </summary>
	public float totalTime;
	public float totalTimeStatue;
	
	private int points;
	
	/// <summary>
	/// It is the bot's turn when actualTurn equals myTurn.
	/// </summary>
	public int myTurn = -1;
	public int maxTurns = -1;
	public int actualTurn;
	
	private RandomQuestion questionGen;
	private Question actQuestion;
	
	SFS mSfsClient;   
	SFS userSFSCopy;
	
	bool classic;
	bool spy;
	bool isRobot = false;
	bool adaptableIA = false;
	//Cachos de funcionalidad anadida
	SFSController humanSfsController;

	/// <summary>
	/// Sets up the bot and then connects; the return value is always false. Each config value is
	/// read as a string and parsed with the invariant culture, so an unparsable value makes
	/// Single.Parse throw.
	/// </summary>
	public bool Initialize(SFS userSFS, string id, Dictionary<string, object> status, bool classicMode, bool robot)
	{
		isRobot = robot;
		bool ret = false;
		
		userId = id;
		userSFSCopy = userSFS;
		roomName = userSFS.room.Name;
		
		NUMBEROFCATEGORIES = GameInfo.instance.GameObjects.GetTypesCount("questioncategory");
		counterFail = new int[NUMBEROFCATEGORIES];
		counterSuceed = new int[NUMBEROFCATEGORIES];
		figuresAchieved = new int[NUMBEROFCATEGORIES];
		
		classic = classicMode;
		
		BackendGameObjectInfo backConfig = GameInfo.instance.GameObjects["bot_max_time_slot_TriviaFun"];
		object backConfigVariable = null;
		backConfigVariable = backConfig["config"];
		
		maxTimeSlot	= System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
		
		backConfig = GameInfo.instance.GameObjects["bot_max_time_answering_TriviaFun"];
		backConfigVariable = backConfig["config"]; 
		maxTimeAnswering = System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
		backConfig = GameInfo.instance.GameObjects["bot_min_time_answering_TriviaFun"];
		backConfigVariable = backConfig["config"]; 
		minTimeAnswering = System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);

		//ECHEMOS CARAS
		if(UnityEngine.Random.Range(0f,1f) > 0.5f)
		{
			float desMin = -0.25f;
			float desMax = 0.25f;
			backConfig = GameInfo.instance.GameObjects["ia_desv_min_TriviaFun"];
			backConfigVariable = backConfig["config"]; 
			desMin =  System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
			backConfig = GameInfo.instance.GameObjects["ia_desv_max_TriviaFun"];
			backConfigVariable = backConfig["config"]; 
			desMax =  System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
			adaptableIA = true;
			desviation = UnityEngine.Random.Range(desMin, desMax);
		}
		else
		{
			float iamin = 20; 
			float iamax = 90;
			backConfig = GameInfo.instance.GameObjects["iamin_TriviaFun"];
			backConfigVariable = backConfig["config"]; 
			iamin =  System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
			backConfig = GameInfo.instance.GameObjects["iamax_TriviaFun"];
			backConfigVariable = backConfig["config"]; 
			iamax =  System.Single.Parse((string)backConfigVariable, CultureInfo.InvariantCulture);
			
			staticRatio =  UnityEngine.Random.Range(iamin, iamax);;
		}
		
		// Saved counters come either as a List<object>, copied element by element into the new
		// arrays, or as an int[]. An int[] that sums to zero is ignored, so the counters stay at
		// zero.
		status.TryGetValue ("_suceed", out backConfigVariable);
		if(backConfigVariable != null)
		{
			try
			{
				List<object> rec = (List<object>)backConfigVariable;
				for(int i = 0; i < rec.Count; i++)
				{
					counterSuceed[i] = (int) rec[i];
				}
			}
			catch
			{
				int[] lisRec = (int[]) backConfigVariable;
				//por alguna razon a veces al cambiar suceed el nuevo no se aplica y se pone el antiguo, al menos deberia de haber uno bien como continuacion, no pueden ser todo 0
				//si la suma es total, el otro no puede ser total tambien a no ser que sea al empezar
				int sum = 0;
	            for (int i = 0; i < lisRec.Length; i++)
				{
					sum += lisRec [i];
				}
				if(sum != 0)
				{
					counterSuceed = lisRec;
				}
			}
		}
		
		status.TryGetValue ("_failed", out backConfigVariable);
		if(backConfigVariable != null)
		{
			try
			{
				List<object> rec = (List<object>) backConfigVariable;
				for(int i = 0; i < rec.Count; i++)
				{
					counterFail[i] = (int) rec[i];
				}
			}
			catch
			{
				int[] lisRec = (int[]) backConfigVariable;
				//por alguna razon a veces al cambiar failed el nuevo no se aplica y se pone el antiguo, al menos deberia de haber uno bien como continuacion, no pueden ser todo 0
				//si la suma es total, el otro no puede ser total tambien a no ser que sea al empezar
				int sum = 0;
	            for (int i = 0; i < lisRec.Length; i++)
				{
					sum += lisRec [i];
				}
				if(sum != 0)
				{
					counterFail = lisRec;
				}
			}
		}
		
		// Turn data, nick and avatar are optional. Missing keys leave the defaults, and the nick
		// falls back to userName.
		status.TryGetValue ("_myTurn", out backConfigVariable);
		if(backConfigVariable != null)
		{
			myTurn = (int) backConfigVariable;	
		}
		
		status.TryGetValue ("_actualTurn", out backConfigVariable);
		if(backConfigVariable != null)
		{
			actualTurn = (int) backConfigVariable;	
		}
		
		status.TryGetValue ("_maxPlayers", out backConfigVariable);
		if(backConfigVariable != null)
		{
			maxTurns = (int) backConfigVariable;	
		}
		
		status.TryGetValue ("_nickName", out backConfigVariable);
		if(backConfigVariable != null)
		{
			nick = (string) backConfigVariable;	
		}
		else
		{
			status.TryGetValue ("userName", out backConfigVariable);
			if(backConfigVariable != null)
			{
				nick = (string) backConfigVariable;	
			}
		}
		
		status.TryGetValue ("URLavatar", out backConfigVariable);
		if(backConfigVariable != null)
		{
			avatar = (string) backConfigVariable;	
		}
		
		status.TryGetValue ("points", out backConfigVariable);
		if(backConfigVariable != null)
		{
			points = (int) backConfigVariable;	
		}
		// The status dictionary becomes the local profile, with the bot's id added when it is
		// absent.
		object obj = null;
		status.TryGetValue ("id", out obj);
		if(obj == null)
		{
			status.Add("id", id);//hack para q se guarde la id del bot
		}	
		mSfsClient.localUserProfile = status;
		
		// The server name is a new GUID plus the nick, so every connection is unique. It ends in *
		// for robots and in _BOT otherwise.
		name = nick+"_BOT";
		
		//hack to same res bots as passive moderators
		if(isRobot) {
			mSfsClient.localUserName = Guid.NewGuid() + "_" + nick + "*";
		}
		else {
			mSfsClient.localUserName = Guid.NewGuid() + "_" + nick + "_BOT";
		}
		
		// The client copies the human client's server and config. Handlers are attached before
		// Connect so that onLogin triggers the room join.
		mSfsClient.SFSInit (userSFS.ServerName, userSFS.ServerPort, false);
		mSfsClient.CopyConfig(userSFS);
		
		Logging.Log("BOT ha hecho login en la zona "+mSfsClient.Zone);

		mSfsClient.onUserEntersRoom += SFS_onUserEntersRoom;   
		mSfsClient.onConnectionLost += SFS_onConnectionLost;
		mSfsClient.onLogin += SFS_onLogin;
		
		Logging.Log("BOT VA A CONECTAR TO Nombre de la sala " + userSFS.room.Name);
		
		mSfsClient.Connect(null);
		return ret;
	}

	/// <summary>
	/// Joins the stored room after login. If a game is already in progress, the bot only logs and
	/// waits for recovery data. Otherwise it sets up the classic or quick state, asks for a color
	/// in classic mode, marks itself ready as a bot, notifies game start and publishes its status.
	/// The handler unsubscribes itself, and SFS_onConnectionLost attaches it again for the next
	/// login.
	/// </summary>
	void SFS_onLogin(object sender, SFSArgs a)
	{
		mSfsClient.JoinGame(roomName, (bool joined) =>
		                  {
			                  if(joined)
			                  {
								//if already playing rejoin automatically 
								if(gMenuPlaying.GetComponent<ResponsesManager>().isPlaying) {
									Logging.Log("Bot reconection" + nick);
								}
								else {
				                  if(classic){
										InitState();
										SFSObject colors = new SFSObject();
										colors.PutUtfString("newColor", string.Empty);
										mSfsClient.CallExtension("colors", colors, roomName);
									}
									else {
										InitQuickState();
									}
									
									SFSObject readyRequest = new SFSObject();
									readyRequest.PutBool("wait", true);
									readyRequest.PutBool("isBot", true);
									mSfsClient.CallExtension("readyRequest", readyRequest, roomName);
									readyRequest = new SFSObject();
									mSfsClient.CallExtension("notifyGameStart", readyRequest, roomName);
									SendGameStatus();
								}
			                  }
		                  });
		mSfsClient.onLogin -= SFS_onLogin;
	}
	
	void InitState()
	{
		if(IsMyTurn())
		{
			GetTurn();
		}
		else
		{
			state = status.waitingturn;
		}
	}
	
	/// <summary>
	/// Resets the quick round. The question source is taken from TrivialQuickRoundController only
	/// once, and later rounds reuse it.
	/// </summary>
	void InitQuickState()
	{
		state = status.stopQuick;
		fTime = 0;
		totalTime = 0;
		if(questionGen == null) {
			questionGen = gMenuPlaying.GetComponent<TrivialQuickRoundController>().GetRandomQuestions();
		}
	}
	
	void Connect(System.Action<bool> completionHandler)
	{
		if(mSfsClient !=null) 
		{

			mSfsClient.JoinLobby(completionHandler);
		}
	}
	
	void JoinRoom(string room, System.Action<bool> completionHandler)
	{
		if(mSfsClient != null)
		{
			mSfsClient.JoinGame(room, completionHandler);
		}
	}
	
	/// <summary>
	/// init and newTurn update turn indexes, and startgame starts quick-mode questioning.
	/// participants (classic only) and newTurn recheck whose turn it is. endRound parks the bot,
	/// and colors stores a color only when the nick matches. recoveryData restores a classic game,
	/// and ping is answered.
	/// </summary>
	void SFS_onExtensionResponse(object sender, SFSArgs a)
    {
        string cmd =  (string) a.args["cmd"];
        SFSObject paramsObj =  (SFSObject) a.args["params"];
		
		switch (cmd)
		{
			case "init":
				if(paramsObj.ContainsKey("user_turn"))
			      	myTurn = paramsObj.GetInt("user_turn");
				if(paramsObj.ContainsKey("maxPlayers"))
			      	maxTurns = paramsObj.GetInt("maxPlayers");
				break;
			
			case "startgame":
				if(!classic){
					state = status.quickModeQuestion;
				}
                SendGameStatus();
				break;
			
			case "participants":
				if(classic){
					InitState();
				}
				break;
			
			case "newTurn":
				actualTurn = paramsObj.GetInt("turn");
				PassTurnResponse ();
				break;
				
			case "endRound":
				 if(classic){
					state = status.stop;
				}
				else{
					 state = status.finishQuick;
				}
				break;
				
			case "colors":
				string inUse = paramsObj.GetUtfString("change_color");
				string userNickInUsingColor = paramsObj.GetUtfString("nick_color");
				if(nick == userNickInUsingColor) {
					myColor = inUse;
				}
				break;
			//Anadidos para la recuperacion de las partidas
			case "recoveryData":
				RecievesRecoveryData(paramsObj);
				break;
				
			case "ping":
				PingResponse();
				break;
		}
    }
	
	void PingResponse() 
	{
		SFSObject pingHandler = new SFSObject();
		pingHandler.PutUtfString("pingResponse", string.Empty);
		mSfsClient.CallExtension ("pingHandler", pingHandler, roomName);
		
	}

	/// <summary>
	/// Acts in classic mode only. fTime is not reset here, so on the bot's turn the roll fires as
	/// soon as fTime+maxTimeSlot has passed.
	/// </summary>
	void RecievesRecoveryData(SFSObject data)
	{
		if(classic){
			counterSuceed = data.GetIntArray("recoverySuceeds");
			counterFail = data.GetIntArray("recoveryFails");
			figuresAchieved = data.GetIntArray("recoveryFigures");
			actualTurn = data.GetInt("actualTurn");
			myTurn = data.GetInt("playerTurn");
			if(IsMyTurn())
			{
				state = status.popUp;
			}
			else
			{
				state = status.waitingturn;
			}
		}
	}
	
	
	/// <summary>
	/// A question that arrives when it is not the bot's turn starts an answer after a random 3.5 to
	/// 10 second delay, except for robots. A spyActive object turns spy mode on and sends any
	/// pending answer.
	/// </summary>
	void SFS_onObjectReceived(object sender, SFSArgs a)
    {	
		
        SFSObject rcvObj =  (SFSObject) a.args["obj"];
		object val = null;
		if(rcvObj.ContainsKey("question") && !IsMyTurn () && !isRobot)
		{
			fTime = Time.time;
			timeWait = UnityEngine.Random.Range(3.5f,10f);
			state = status.answeringNotTurn;
		}
		if(rcvObj.ContainsKey("spyActive"))
		{
			spy = true;
			SendSpyResponse();
		}
    }
	
	/// <summary>
	/// Initialize and Update rely on mSfsClient, which is created here on the same GameObject.
	/// </summary>
	void Awake()
    {
		mSfsClient = gameObject.AddComponent<SFS>();  
		mSfsClient.onObjectReceived += SFS_onObjectReceived;  
        mSfsClient.onExtensionResponse += SFS_onExtensionResponse; 
		gMenuPlaying =GameObject.Find ("MenuPlayingScreen");	 
		humanSfsController = GameObject.Find("SFSTrivialManager").GetComponent<SFSController>();
    }
	
	
	void Start () 
	{
		state = status.waitingturn;
	}
	
	/// <summary>
	/// Acts only while connected. The waiting and stop states do nothing until a server event
	/// changes the state, and finishQuick has no case.
	/// </summary>
	void Update()
	{
		if(mSfsClient.IsConnected)
		{
	        switch(state)
	        {
	            case status.answering:
						OnAnswering();
	            	break;
				case status.answeringNotTurn:
						OnAnsweringNotTurn();
					break;
	            case status.popUp:
						TiraDadoBot();
					break;
	            case status.waitingturn:
					break;
	            case status.stop:
					break;
				case status.quickModeQuestion:
					OnQuickModeQuestion();
					break;
				case status.quickModeAsk:
					OnQuickModeAsk();
					break;
				case status.stopQuick:
					break;
	        }
		}
	}
	
	public void GetTurn()
	{
		fTime = Time.time;
		state = status.popUp;   
	}
	
	/// <summary>
	/// Sets stop before asking the server to pass the turn. The next newTurn response decides the
	/// state after that.
	/// </summary>
	void PassTurn()
	{
		state = status.stop;
		SFSObject turnpass = new SFSObject();
		turnpass.PutUtfString("turnpass", string.Empty);
		mSfsClient.CallExtension("turn", turnpass, roomName);
	}
	
	//Nunca va a estar en la derecha, solo es cuando es su turno
	void TiraDadoBot()
	{
		// Rolls once maxTimeSlot seconds have passed since fTime. For example, with maxTimeSlot 2
		// and fTime 10 the roll fires at Time.time 12, then a random answer delay begins.
		float dTime = Time.time;
		if(fTime+maxTimeSlot<=dTime)
		{
			gMenuPlaying.GetComponent<ClassicTrivial>().BotTiraDado();
			fTime = Time.time;  
			timeWait = UnityEngine.Random.Range(minTimeAnswering,maxTimeAnswering);
			state = status.answering;
			
			totalTime += maxTimeSlot;
		}
	}
	
	int BotResponse()
	{
		// Starts from a random answer 0-3, which robots keep even if it happens to be right.
		// Adaptable bots switch to the correct answer when a 0-1 draw is at most the human ratio
		// plus desviation, so 0.6 + 0.1 gives about 70%. The others use a 0-100 draw against
		// staticRatio. The answer is kept for a spy and the status is sent.
		int ans = UnityEngine.Random.Range(0,4);
		// In the quick round the bot answers its own question, in the classic game the one on
		// screen.
		Question question = state == status.quickModeAsk ? actQuestion : gMenuPlaying.GetComponent<ResponsesManager>().GetActualQuestion();

		if(!isRobot)
		{
			if(adaptableIA)
			{		
				if(UnityEngine.Random.Range(0f,1f) <= humanSfsController.GetRatioHumans() + desviation)
				{	//Acierta
					ans = question.GetCorrectAnswer();
				}
			}
			else
			{	
				if(UnityEngine.Random.Range(0f,100f) <= staticRatio)
				{	//Acierta
					ans = question.GetCorrectAnswer();
  				}
			}
		}
		
		lastResponse = ans;
		SendGameStatus();
		SendSpyResponse();//esto no hace nada si no hay espia
		return ans;
	}
	
	/// <summary>
	/// Answers another player's question after the delay. Counters are not changed, and the bot
	/// goes back to waiting.
	/// </summary>
	void OnAnsweringNotTurn()
	{
		if(fTime+timeWait <= Time.time) 
		{			
			//PASAMOS POR NUESTRO ALGORITMO	
			int ans = BotResponse();
			if(gMenuPlaying.GetComponent<ResponsesManager>().GetActualQuestion().GetCorrectAnswer() == ans)
			{
				SendLastAction("response","TriviaCorrect");
			}
			else
			{
				SendLastAction("response","TriviaFail");
			}
			
			SendGameStatus();
			state = status.waitingturn;
		}
	}
	
	/// <summary>
	/// Scores the answer to the bot's own roll. A correct answer raises the category's success
	/// count. Reaching GetNumberSuccessForWin wins the statue and passes the turn; otherwise popUp
	/// makes the bot roll again. A bonus follows when roll delay plus answer delay is at most 5
	/// seconds, for example 2 + 2.5. A wrong answer raises the fail count and passes the turn. Win
	/// then checks whether every statue is won.
	/// </summary>
	void OnAnswering()
	{
		if(fTime+timeWait <= Time.time) 
		{			
			//PASAMOS POR NUESTRO ALGORITMO
			int ans = BotResponse();
			
			totalTime += timeWait;
			string cat = gMenuPlaying.GetComponent<ResponsesManager>().GetActualQuestion().GetCategory();
			int pos = gMenuPlaying.GetComponent<ResponsesManager>().GetPosCat(cat);
			
			if(gMenuPlaying.GetComponent<ResponsesManager>().GetActualQuestion().GetCorrectAnswer() == ans)
			{
				counterSuceed[pos] = counterSuceed[pos] + 1;
				if(counterSuceed[pos] == gMenuPlaying.GetComponent<ClassicTrivial>().GetNumberSuccessForWin())
				{
					totalTimeStatue += timeWait+maxTimeSlot;
					figuresAchieved[pos] = 1;
					
					// Envia la estatua ganada
					SendWinStatue(pos);
				}
				else
				{
					state = status.popUp;
				}
				SendLastAction("response","TriviaCorrect");
				FinishTurn();
				//El bonus
				if(timeWait+maxTimeSlot <= 5f)
				{
					SendBonus();
				}
			}
			else
			{
				counterFail[pos] = counterFail[pos] + 1;
				SendLastAction("response","TriviaFail");
				PassTurn();
			}
			SendGameStatus();
			Win();
		}
	}

	//notifica que una estatua ha sido conseguida
	public void SendWinStatue(int fig)
	{
		// Announces the statue index to the room and then passes the turn.
		SFSObject data = new SFSObject();
		data.PutInt("achievedStatue", fig);
		mSfsClient.Send(data);
		
		PassTurn();
	}
	
	public void PassTurnResponse()
	{
		// Runs on newTurn. It clears spy data and the last answer, then takes the turn or waits,
		// and fTime restarts in both cases.
		spy = false;
		lastResponse = -1;
		if(IsMyTurn())
		{
			GetTurn ();
		}
		else
		{
			state = status.waitingturn;
		}
		fTime = Time.time;
	}
	
	bool IsMyTurn()
	{
		if(actualTurn == myTurn)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void FinishTurn()
	{
		// Restarts the wait timer and sends finishturn -1 through the turn extension.
		fTime = Time.time;
		SFSObject finishturn = new SFSObject();
		finishturn.PutInt("finishturn", -1);
		mSfsClient.CallExtension("turn", finishturn,roomName);
	}
	
	public void SendGameStatus()
	{
		// Publishes counters, times, points, turn data, nick and avatar. The keys match the ones
		// Initialize reads back from a status dictionary. Exceptions from CallExtension are
		// swallowed.
		SFSObject game_status = new SFSObject();
		game_status.PutUtfString("game_status", string.Empty);
		
		List<int> suceed  = new List<int>();
		List<int> failed  = new List<int>();
		List<int> figures = new List<int>();
		
		for (int i = 0; i < counterFail.Length; i++)
		{
			suceed.Add (counterSuceed[i]);
			failed.Add (counterFail[i]);
			figures.Add(figuresAchieved[i]);
		}
		game_status.PutIntArray("_suceed",counterSuceed);
		game_status.PutIntArray("_failed",counterFail);
		game_status.PutIntArray("categoriesAchieved", figuresAchieved);
		
		game_status.PutFloat("time_response",totalTime);
		game_status.PutFloat("time_response_statue",totalTimeStatue);
		game_status.PutInt("points",points);
		game_status.PutInt("_myTurn",myTurn);
		game_status.PutInt("_maxPlayers",maxTurns);
		game_status.PutUtfString("_nickName",nick);
		game_status.PutUtfString("URLavatar",avatar);
		try
		{
			mSfsClient.CallExtension("game_status", game_status,roomName);
		}
		catch
		{
		}
	}
	
	public void ExitWaitingAndRemoveData()
	{
		// Withdraws readiness and asks the server to remove the room data.
		SFSObject readyRequest = new SFSObject();
        readyRequest.PutBool("wait", false);
        mSfsClient.CallExtension("readyRequest", readyRequest, roomName);
		
		SFSObject removeData = new SFSObject();
		mSfsClient.CallExtension("removeData", removeData, roomName);
	}

	public void DeleteBot()
	{	
		// Tells the backend the opponent quit, detaches the handlers, leaves the room, disconnects
		// and destroys the bot's GameObject.
		BackendMethods.OpponentQuit(userId,(success, response) => {
		});
		
		mSfsClient.onUserEntersRoom -= SFS_onUserEntersRoom;  
		mSfsClient.onObjectReceived -= SFS_onObjectReceived;  
        mSfsClient.onExtensionResponse -= SFS_onExtensionResponse;  
		mSfsClient.onConnectionLost -= SFS_onConnectionLost;
		
		if(mSfsClient != null)
		{
			mSfsClient.LeaveRoom ();
			mSfsClient.DisconnectAndCleanUp ();
		}
		
		Logging.Log("Bot "+nick+" desconectado ");
		Destroy(gameObject);
		
	}
	
	void SFS_onUserEntersRoom(object sender, SFSArgs a)
	{
		 // When a user joins during a waiting, stop or quick state, a countdownrequest goes to
		 // that user alone and readiness is sent again. While the bot is rolling or answering
		 // nothing is sent.
		 if(state == status.stopQuick || state == status.quickModeAsk || state == status.quickModeQuestion)
	     {	
			User user = (User)a.args["user"];
			List<User> ready = new List<User>();
			ready.Add(user);
			SFSObject cdr = new SFSObject();
			cdr.PutUtfString("countdownrequest",string.Empty);
			
			mSfsClient.Send(cdr, ready);
			
			cdr = new SFSObject();
			cdr.PutBool("wait", true);
			mSfsClient.CallExtension("readyRequest", cdr, roomName);
		}
		else if(state == status.stop || state == status.waitingturn)
		{

			User user = (User)a.args["user"];
			List<User> ready = new List<User>();
			ready.Add(user);
			SFSObject cdr = new SFSObject();
			cdr.PutUtfString("countdownrequest", string.Empty);		
			mSfsClient.Send(cdr, ready);
			
	        cdr = new SFSObject();
	        cdr.PutBool("wait", true);
	        mSfsClient.CallExtension("readyRequest", cdr, roomName);
		}
	}
	
	void SFS_onConnectionLost(object sender, SFSArgs a)
	{
		// Parks the bot and reattaches SFS_onLogin so the next login joins the room again.
		state = status.stop;
		name = nick+"_BOT";
		mSfsClient.onLogin += SFS_onLogin;
	}
	
	void OnQuickModeQuestion()
	{
		// Puts the next quick-round question into a new Question and schedules the answer delay.
		actQuestion = new Question();
		actQuestion.Copy(questionGen.NewQuestionBot());
		fTime = Time.time;
		timeWait = UnityEngine.Random.Range(minTimeAnswering,maxTimeAnswering);
		state = status.quickModeAsk;
	}
	void OnQuickModeAsk()
	{
		// After the delay, answers actQuestion and counts the result per category. totalTime grows
		// only on success, and the bot moves straight on to the next question.
		if(fTime + timeWait <= Time.time)
		{
			int ans = BotResponse ();
			
			string cat = actQuestion.GetCategory();
			int pos = gMenuPlaying.GetComponent<ResponsesManager>().GetPosCat(cat);
			if(actQuestion.GetCorrectAnswer () == ans)
			{
				counterSuceed[pos] = counterSuceed[pos]+1;	
				totalTime += timeWait;
			}
			else
			{
				counterFail[pos] = counterFail[pos] + 1;
			}
			SendGameStatus();
			fTime = Time.time;
			state = status.quickModeQuestion;
		}
	}
	
	void FinishQuickRoundResponse()
	{
		state = status.finishQuick;
	}
	
	void FinishClassicRoundResponse()
	{
		state = status.stop;
	}
	public void SendCountDown()
	{
		// Counters are always cleared. In finishQuick the bot becomes ready again and restarts the
		// quick round. In stop it notifies start, becomes ready, resets the times and the turn to
		// 0, and rechecks the turn. Any other state only clears the counters and publishes the
		// status.
		counterFail = new int[NUMBEROFCATEGORIES];
		counterSuceed = new int[NUMBEROFCATEGORIES];
		figuresAchieved = new int[NUMBEROFCATEGORIES];
		
		SFSObject cdr = new SFSObject();
		if(state == status.finishQuick)//quick mode
		{
	        cdr = new SFSObject();
	        cdr.PutBool("wait", true);
	        mSfsClient.CallExtension("readyRequest", cdr, roomName);
			
			cdr = new SFSObject();
            mSfsClient.CallExtension("notifyGameStart", cdr, roomName);
			
			state = status.stopQuick;
			fTime = 0;
			totalTime = 0;
			InitQuickState();
		}
		else if(state == status.stop && mSfsClient != null)//classic mode
		{
			cdr = new SFSObject();
            mSfsClient.CallExtension("notifyGameStart", cdr, roomName);
			
			cdr = new SFSObject();
	        cdr.PutBool("wait", true);
	        mSfsClient.CallExtension("readyRequest", cdr, roomName);
			
			totalTime = 0;
			totalTimeStatue = 0;
			actualTurn = 0;
			InitState();
		}
		SendGameStatus();
	}
	
	void SendLastAction(string type, string text)
	{
		// A turnaction is sent only on the bot's own turn.
		if(IsMyTurn())
		{
			SFSObject turnaction = new SFSObject();
			turnaction.PutUtfString("turnaction", string.Empty);
			turnaction.PutUtfString("type", type);
			turnaction.PutUtfString("text", text);
			mSfsClient.Send(turnaction);
		}
	}
	
	void OnDestroy()
	{
	}

	//Si se ganan todas las estatuas, comienza el proceso de fin
	void Win()
	{
		// An empty figuresAchieved array counts as all statues won.
		bool all = true;
		for(int i = 0; i<figuresAchieved.Length; i++)
		{
			if(figuresAchieved[i] == 0)
			{
				all = false;	
			}
		}		
		
		if(all)
		{
			FinishClassicRound();
		}
	}
	
	//Se envia el evento de finishround al servidor para que cuente los puntos y envie de vuelta la primera notificacion
	//para que se empiece la cuenta atras y se envie el evento finishGame al servidor
    public void FinishClassicRound()
    {
        SFSObject sfsParameters = new SFSObject();
        mSfsClient.CallExtension("finishround", sfsParameters, roomName);
    }
	
	void SendSpyResponse()
	{
		// Sends a pending answer once per spy activation. Both BotResponse and spyActive can
		// trigger this, and the values are reset afterwards.
		if(spy && lastResponse != -1) 
		{
			SFSObject spyResponse = new SFSObject();
			
			spyResponse.PutInt("spyResponse", lastResponse);
			spyResponse.PutUtfString("userNick", nick);
			
			mSfsClient.Send(spyResponse);
			
			//reset the variables to do this only once
			lastResponse = -1;
			spy = false;
		}	
	}
	
	public void ToRobot()
	{
		isRobot = true;
	}
	
	public void SendBonus()
	{
		// The bonus carries the bot's turn index.
		SFSObject bonus = new SFSObject();
		bonus.PutInt("bonus", myTurn);
		mSfsClient.Send(bonus);
	}
	
	public string GetUserId()
	{
		return userId;
	}
}
