/*
 * Drives the game's startup and login as a state machine that a single persistent instance
 * advances once per frame in Update. Start sets names and ids on Account, GameInfo and
 * AccountMethods, loads game data locally and picks the first state. Backend callbacks only record
 * a result in okLoad and lower the pending count in inProgressObject. Update polls that count to
 * move on from user info to stats and then to LOGGED_IN, or to a timed retry. Every state change
 * goes through the State setter, which raises onStateChanged. Apart from the state, Update also
 * counts down to a periodic credits retry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyteTec.Localization;

public class StartGameManagerBehaviour : MonoBehaviour {
	/// <summary>
	/// Gets the previous and the new state, and is only raised when the two differ.
	/// </summary>
	public delegate void OnStateChanged(AccountState before, AccountState after);
	public enum AccountState { LOGGED_OUT, LOGING_START, LOADING_START, LOADING_INFO, LOADING_STATS, LOADING_FAILED, WAITING_TO_RETRY, LOADING_SUCCESFUL, LOGGED_IN };
	/// <summary>
	/// Adds up the seconds spent in any state other than LOGGED_OUT and LOGGED_IN. Nothing here
	/// resets it.
	/// </summary>
	public float TrySeconds;
	
	/// <summary>
	/// Countdown for WAITING_TO_RETRY. LOADING_FAILED reloads it from retrySeconds.
	/// </summary>
	private float retryIn;
	/// <summary>
	/// Countdown to the next Account.RetryCredits call. It is reloaded from retrySecondsCredits
	/// each time it passes zero.
	/// </summary>
	public float retryInCredits;

	/// <summary>
	/// Result of the latest load step, written by backend callbacks. Update only reads it once the
	/// pending count is zero.
	/// </summary>
	bool okLoad;
	
	public OnStateChanged onStateChanged;
	
	/// <summary>
	/// Counts unfinished asynchronous operations. A TotalCount of zero means every awaited callback
	/// has reported.
	/// </summary>
	InPorgressObjects inProgressObject;

	AccountState _state;
	public AccountState State{
		get {
			return _state;
		}
		
		private set {
			AccountState oldState = _state;
			_state = value;
			
			// Assigning the current state again raises nothing.
			if (oldState != _state && onStateChanged != null) {
				onStateChanged(oldState, _state);
			}
		}
	}

	static StartGameManagerBehaviour _instance = null;
	
	public static StartGameManagerBehaviour instance { get {return _instance;} }
	
	public float timeToReconnect = 5f;
	
	public float retrySeconds = 5f;
	public float retrySecondsCredits = 10f;

	
	private StartGameManagerBehaviour()
	  :base() {
		// Field initializers run before this body, so retryIn starts from retrySeconds'
		// initializer value.
		this.retryIn = this.retrySeconds;
	}

	void Awake() {
		// The first instance survives scene loads and is the only one given an inProgressObject.
		// Later copies destroy their own GameObject.
		if (_instance == null) {
			_instance = this;
			inProgressObject = new InPorgressObjects();
			DontDestroyOnLoad(this.gameObject);
		} else if (_instance != this) {
			Destroy(this.gameObject);
		}
	}

	void Start () {
		// The web player always starts from a full logout. The assignment below then picks the
		// state again.
		if (Application.isWebPlayer) {
			EldeZo.instance.Logout();
			GameStats.Instance.Clear();
			this.State = AccountState.LOGGED_OUT;
			Account.instance.WebPlayerLogout();
		} 

		// A stored login id starts loading on the next Update. Without one, the state stays
		// LOGGED_OUT until LoginSuccessful.
		this.State = Account.instance.useridInt != Account.USERID_NOLOGID ? AccountState.LOGING_START : AccountState.LOGGED_OUT;

		// Names and ids are set before the local game refresh or any loading step runs.
		InitConfigValuesAccount ();
		InitConfigValuesGameInfo ();
		InitConfigAccountMethodsValues ();
		WaitingPopUpBehaviour.instance.Show();

		Backend.instance.Registar = Account.instance;
		// Once local game data is ready, the callback hides the popup, picks the menu in
		// OnGameLoaded and only then starts the remote refresh.
		GameInfo.instance.RefreshGameLocal(delegate() {
			WaitingPopUpBehaviour.instance.Hide();
			this.OnGameLoaded();
			GameInfo.instance.RefreshGameRemote();
		});
	}
	
	public void OnGameLoaded () {
		// With no user id the prelogin menu is shown, or the hosting page is told via ExternalCall
		// on the web player. Otherwise the user is treated as logged in.
		if (Account.instance.userid == null) {
			if(Application.isWebPlayer){
				Application.ExternalCall("ConnectedToUnity",string.Empty);
			} else {
				MenuControllerBehaviour.instance.popupsPop();
				MenuControllerBehaviour.instance.PreloginMenu();
				if(LanguageManager.instance.Languages.Count > 1){
					MenuControllerBehaviour.instance.ShowPopupByName("LanguageSelectionMenu");
				}
				ProgressHUD.instance.Hide();
			}
		} else {
			this.LoginSuccessful();
		}

		LanguageManager.instance.SetLanguage ("currentLanguage");
	}

	public void LoginSuccessful(){
		MenuControllerBehaviour.instance.ShowMainMenu();
		// Moving to LOGING_START makes the next Update begin loading. If the state is already
		// LOGING_START, no change event fires.
		this.State = AccountState.LOGING_START;
		GameStats.Instance.Add("timesPlayed", 1);
	}

	void Update () {
		try {
			switch(this.State) {
				case AccountState.LOGGED_OUT:
					break;
					
				case AccountState.LOGING_START:
					// The waiting popup is shown for a new login or on the web player.
					// LOADING_START hides it again for returning users.
					bool mustShowWaiting = Account.instance.isNewLogin || Application.isWebPlayer;
					if(mustShowWaiting) {
						WaitingPopUpBehaviour.instance.Show();
					}
					
					Account.instance.LoadFromLocal2();
					this.State = AccountState.LOADING_START;
					
					ProgressHUD.instance.Hide();
					break;
					
				case AccountState.LOADING_START:
					if (!Account.instance.isNewLogin) {
						WaitingPopUpBehaviour.instance.Hide();
					}
					inProgressObject.Reset();
					// RefreshUserInfo reports twice, once for the objects and once for the
					// profile, so two pending units are added and each report removes one.
					inProgressObject.AddAnonymous(2);
					Account.instance.RefreshUserInfo(
						delegate(bool onLoad, List <int> expectedObjects) {
							okLoad = onLoad;
							inProgressObject.RemoveAnonymous(1);
						}
					);
					this.State = AccountState.LOADING_INFO;
					break;
					
				case AccountState.LOADING_INFO:
					// Waits for both reports. okLoad holds whichever report arrived last, so a
					// false first report followed by a true one counts as success.
					if(inProgressObject.TotalCount == 0) {
						if(this.okLoad) {
							bool firstTimeInGame   = false;
							bool firstTimeTorofun  = false;
							// The counter is reused for a single pending unit, the stats request.
							inProgressObject.Reset();
							inProgressObject.AddAnonymous();
							
							BackendMethods.GetUserStats(
								Account.instance.useridInt, 
								Config.instance.CONCRETE_GAME_NAME, 
								delegate (bool result, BackendResponse message) {
									if(result) {
										foreach(KeyValuePair<string, object> current in message.Response) {
											// Each stat value goes through ToString and
											// float.Parse, so any value type the backend sends
											// must print as a number.
											GameStats.Instance.Set(current.Key, float.Parse(current.Value.ToString()));
										}
										// First-time flags come from the stats just fetched, where
										// a login count of 0 means the player has never logged in.
										firstTimeInGame    = GameStats.Instance.Get ("logins") == 0;
										firstTimeTorofun   = GameStats.Instance.Get ("gamesPlayed") == 0;

										Account.instance.LoadStatsUserInfo(result, firstTimeInGame, firstTimeTorofun, Config.instance.BACKEND_ENGINE, delegate(bool okLoadInfo) { 
											this.okLoad = okLoadInfo;
											inProgressObject.RemoveAnonymous();
										}, null); 
									} else {
										// A failed request clears the pending count. LOADING_STATS
										// then sees zero with okLoad false and moves to
										// LOADING_FAILED.
										this.okLoad = result;
										inProgressObject.Reset();
									}
								}
							);
							// The state is set right after the request is issued. The callback's
							// effect is only read by polling in the next case.
							this.State = AccountState.LOADING_STATS;
						} else {
							this.State = AccountState.LOADING_FAILED;
						}
					}
					break;
					
				case AccountState.LOADING_STATS:
					if(inProgressObject.TotalCount == 0) {
						if(this.okLoad) {
							this.State = AccountState.LOADING_SUCCESFUL;
						} else {
							this.State = AccountState.LOADING_FAILED;
						}
					}
					break;
					
				case AccountState.LOADING_FAILED:
					// Reloads the countdown so each failure waits the full retrySeconds. With 5
					// seconds at 60 frames per second, that is about 300 frames.
					this.retryIn = this.retrySeconds;
					this.State = AccountState.WAITING_TO_RETRY;
					break;
					
				case AccountState.WAITING_TO_RETRY:
					bool toRetry = false;
					
					this.retryIn -= Time.deltaTime;
					toRetry = this.retryIn < 0f;
					
					if(toRetry) {
						// Retries the whole load only if a login id is still present. Otherwise it
						// falls back to LOGGED_OUT.
						this.State = Account.instance.IsLogId ? AccountState.LOGING_START : AccountState.LOGGED_OUT;
					}
					
					break;
					
				case AccountState.LOADING_SUCCESFUL:
					// LOGGED_IN is set first, so this one-shot step, including the credits
					// subscription, does not repeat on the next frame.
					this.State = AccountState.LOGGED_IN;
					WaitingPopUpBehaviour.instance.Hide();
					this.PostLoading();
					
					Account.instance.onCreditsUpdated += PopupRecommendationBehaviour.instance.OnCreditsChange;
					break;
				
				case AccountState.LOGGED_IN:
				default:
					break;
			}
			
			if(AccountState.LOGGED_OUT != this.State
				&& AccountState.LOGGED_IN != this.State ) {
				this.TrySeconds += Time.deltaTime;
			}
			
			// The credits countdown runs in every state, logged out included.
			retryInCredits -= Time.deltaTime;
			
			bool retryCredits = retryInCredits < 0f;
			
			if(retryCredits)
			{
				bool connected = Backend.instance.State == Backend.BackendState.CONNECTED;
				
				retryInCredits = retrySecondsCredits;
				
				Account.instance.RetryCredits(connected);
			}
		}
		catch(Exception exception) {
			Logging.LogError(exception.ToString(), exception);
			if(this.State != AccountState.LOGGED_OUT) {
				this.State = AccountState.WAITING_TO_RETRY;
			}
		}
	}
	
	public void PostLoading() {
		// Creates a stat listener for each achievement the user does not own yet.
		foreach(int idAchivement in GameInfo.instance.GameObjects.GetIdsByType("achievement")) {
			if(!Account.instance.HasObject(idAchivement)) {
				string achivementConfig = (string) GameInfo.instance.GameObjects[idAchivement]["config"];	
				Achievement achivebemnt = Achievement.IntanceNew(idAchivement, achivementConfig);
		
				GameStats.Instance.AddStatListener(achivebemnt);
			}
		}
		
		// Copies owned object quantities into GameStats under each object's prog id. Objects
		// without a prog id are skipped.
		foreach(KeyValuePair<int, int> pair in Account.instance.userObjects) {
			int idObject = pair.Key;
			int quantity = pair.Value;
			string progId = GameInfo.instance.GameObjects.GetProgId(idObject);
		
			if(!string.IsNullOrEmpty(progId)) {
				GameStats.Instance.Set(progId, quantity);
			}
		}
				
		// Both flags are read before NotifyLogin's callback increments logins.
		bool firstTimeOfDay = GameStats.Instance.Get ("todayLogins") == 0;
		bool firstTimeInGame   = GameStats.Instance.Get ("logins") == 0;
		
		if(firstTimeOfDay || firstTimeInGame) {
			if (firstTimeOfDay) {
				MenuControllerBehaviour.instance.ShowPopupByName("PopupSlotMachine");
			}
			this.NotifyLogin();
		}
		
		if(firstTimeInGame) {
			GameStats.Instance.Add("gamesPlayed", 1);
			this.LoginFirstTime();
		}
		
		string actualFacebookId = Account.instance.GetUserValue("fbId", string.Empty);
		string lastFacebookId = Account.instance.GetUserValue("fbId", string.Empty);
		
		EldeZo.instance.SetData(new EldeZoData(actualFacebookId, lastFacebookId));
		
		Account.instance.UserLoadingCompleted();
		
		PopupRecommendationBehaviour.instance.CheckRecommendationPayGateway(Account.instance.NumberTransactionsPayGatewayTrial);
		
		HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Home, false);
	}
	
	public void PlayedOnceMore() {
		GameStats.Instance.Add("timesPlayed", 1);
	}
	
	public void Logout() {
		
		// Logout order: notify the backend, clear local stats and sessions, disconnect SFS, set
		// LOGGED_OUT so Update idles, then run Account's local logout.
		MenuControllerBehaviour.instance.ShowProgressHud("Cargando", null);
		BackendMethods.NotifyLogout(Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceModel, SystemInfo.deviceType.ToString());
		EldeZo.instance.Logout();
		GameStats.Instance.Clear();
		PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().Disconnect();
		this.State = AccountState.LOGGED_OUT;
		Account.instance.LocalLogoutLogic();
		
		ProgressHUD.instance.Hide();
	}
	
    private void NotifyLogin()
    {
        BackendMethods.NotifyLogin(
            Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, 
            SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceModel, SystemInfo.deviceType.ToString(), 
            delegate (bool result, BackendResponse message) {
                // Counts the login whatever the backend result is.
                GameStats.Instance.Add("logins", 1);
            });
    }
	
	
	private void LoginFirstTime() {
		MenuControllerBehaviour.instance.ShowPopupByName("HelpPopup");
	}
	
	public bool Connected { 
		get {
			// Reads the singleton's state rather than this instance's, and also requires a
			// connected backend.
			return StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN
				&& Backend.instance.State == Backend.BackendState.CONNECTED;
		}
	}
	
	void InitConfigValuesAccount () {
		Account.instance.progIdLast_level = "lastlevel_TriviaFun";
		Account.instance.progId_points = "experience_TriviaFun";
		Account.instance.progId_credits = "credits";
		Account.instance.progId_Special_Skin = "Skin7_TriviaFun";
		Account.instance.progId_Achievement_Mayor = "achievement_alcalde_nombre_TriviaFun";
		Account.instance.progId_VIP = "vip_user";
		Account.instance.progId_friends = "friends";
		Account.instance.type_avatar_complement = "avatarcomplement";
		Account.instance.community = Config.instance.COMMUNITY;
		Account.instance.concrete_game_name = Config.instance.CONCRETE_GAME_NAME;
		Account.instance.ranking_unranked = GameInfoConsts.RANKING_UNRANKED;	
		Account.instance.key_listener_level = "key_listener_level";
	}
	
	void InitConfigValuesGameInfo () {
		GameInfo.instance.concrete_game_name = Config.instance.CONCRETE_GAME_NAME;
		GameInfo.instance.type_object_avatarcomplement = "avatarcomplement";
	}

	void InitConfigAccountMethodsValues () {
		AccountMethods.Instance.id_Affiliate = Config.instance.ID_AFFILIATE;
		AccountMethods.Instance.community = Config.instance.COMMUNITY;
	}
}
