/*
 * Drives one trivia question at a time on screen: it shows the current Question's text, four
 * answers and category colour, scores the tapped answer, and keeps per-category counters that the
 * active gameplay controller reads. A tap or a direct call ends in SuceedQuestion or FailQuestion,
 * which lock input by clearing userEnabled, update counters and XP through PointReward, and pass
 * the result to gameplayLogic. ChangeQuestion must run before each new question so that input is
 * enabled again and answers hidden by a clue are shown again. Power-ups need a charge, iPowerUp,
 * built from correct answers, plus a stock held in PowerUpElementInfo components that
 * UpdateAmountPowerUps refreshes from the account.
 */
using UnityEngine;
using CyteTec.Localization;
using System.Collections.Generic;
using CyteTec;
using System;

public class ResponsesManager : MonoBehaviour {

	private Question actualQuestion;
	/// <summary>
	/// Filled in Awake from the backend category count, and used as the length of every
	/// per-category array.
	/// </summary>
	private int NUMBEROFCATEGORIES;
	/// <summary>
	/// Charge for Clue and DoubleClue: it goes up by one per correct answer and back to 0 after a
	/// clue is used or counters are reset. With iPowerUpNeeded at 2, two correct answers unlock a
	/// clue.
	/// </summary>
	private int iPowerUp;
    private int iPowerUpNeeded = 2;
	/// <summary>
	/// Counts correct answers since the last failure or free reward. At freePowerUpNeeded (10)
	/// GetRandomPowerUp requests a reward and sets it back to 0.
	/// </summary>
	private int freePowerUp;
    private int freePowerUpNeeded = 10;
	/// <summary>
	/// Gate for answer input. It is true only between ChangeQuestion (or SetUserEnabled) and the
	/// first scored answer, so one question cannot be scored twice.
	/// </summary>
	private bool userEnabled;
	/// <summary>
	/// Set when a clue is used on the current question. While it is set, IncBonusA adds nothing and
	/// further clues are refused.
	/// </summary>
	private bool usePowerUp;
	public bool isPlaying;
	/// <summary>
	/// Indexed in step with categories, so questionColors[i] is the colour of categories[i].
	/// </summary>
	public Color[] questionColors;
	private UISprite[] letterBackground;
	private UISprite[] responseBackground;
	public Color noneColor;
	public Color rightBackgroundColor;
	public Color rightLetter;
	public Color failBrackgroundColor;
	public Color failLetter;
	//variable used to save the disordered responses to don't mess with the actual responses
	private string[] responseDisordered = new string[4];

	//Audios del gameplay
	private GamePlayAudio audiosGameplay;

	//Variables to hook
	private UILabel textQuestion;
	private UILabel label1;
	private UILabel label2;
	private UILabel label3;
	private UILabel label4;
	private MultiLabel tittleQuestion;
	/// <summary>
	/// Answer objects hidden by a clue. They are kept here because GameObject.Find does not return
	/// inactive objects, so these references are the only way to show the answers again.
	/// </summary>
	private GameObject responseHiddenOne;
	private GameObject responseHiddenTwo;
	//Sprites
	private GameObject messageBorder;
	private GameObject borderQuestion;
	private GameObject pRainbow;
	private GameObject pClue;
	private GameObject pDouble;
	private GameObject pSpy;
	private GameObject rainbowInfo;
	private GameObject clueInfo;
	private GameObject doubleClueInfo;
	private GameObject spyInfo;
	public GameObject animationPowerUP;
	private PointReward bonus;

	private IGameplayController gameplayLogic;
	public GameObject sfsController;

	public string[] categories;

	//Variables user statistics for train mode
	public int[] counterSuceed;
	/// <summary>
	/// Per-category counters. Index i matches categories[i]; a category progId that is not found
	/// falls back to index 0 through GetPosCat.
	/// </summary>
	public int[] counterFailed;
	public int[] consecutiveSuceed;
	public int[] figuresAchieved;
	public int totalSucceededQuestions;
	public int rights;
	public int totalFailedQuestions;

    private void Awake() {
		
		// The steps below run in order: the arrays are sized before use, the answer sprites are
		// found before ResetColors colours them, and the power-up objects are found before
		// UpdateAmountPowerUps writes to them.
		audiosGameplay = this.gameObject.GetComponent<GamePlayAudio>();
		//Cash the number of categories
		List<string> categoriesProgId = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;
		// The progId list is read by index up to this count, so both must describe the same set of
		// categories.
		NUMBEROFCATEGORIES = GameInfo.instance.GameObjects.GetTypesCount("questioncategory");
        counterSuceed = new int[NUMBEROFCATEGORIES];
		counterFailed = new int[NUMBEROFCATEGORIES];
		consecutiveSuceed = new int[NUMBEROFCATEGORIES];
		figuresAchieved = new int[NUMBEROFCATEGORIES];
		rainbowInfo = GameObject.Find("rainbowInfo");
		clueInfo = GameObject.Find("buttonClue");
		doubleClueInfo = GameObject.Find("buttonDoubleClue");
		spyInfo = GameObject.Find("buttonSpy");
		pClue = GameObject.Find("clueButton");
		pDouble = GameObject.Find("doubleClueButton");
		pSpy = GameObject.Find("spyPowerUp");
		pRainbow = GameObject.Find("activateRainbow");
		actualQuestion = new Question();
		for(int i = 0; i < NUMBEROFCATEGORIES; i++) {
			counterSuceed[i] = 0;
			consecutiveSuceed[i] = 0;
			counterFailed[i] = 0;
			figuresAchieved[i] = 0;
		}
		textQuestion = GameObject.Find("textQuestion").GetComponent<UILabel>();
		tittleQuestion = GameObject.Find("titleQuestion").GetComponent<MultiLabel>();
		label1 = GameObject.Find("response1").transform.FindChild("Label").GetComponent<UILabel>();
		label2 = GameObject.Find("response2").transform.FindChild("Label").GetComponent<UILabel>();
		label3 = GameObject.Find("response3").transform.FindChild("Label").GetComponent<UILabel>();
		label4 = GameObject.Find("response4").transform.FindChild("Label").GetComponent<UILabel>();
		letterBackground = new UISprite[4];
		responseBackground = new UISprite[4];
		for(int i = 0; i < 4; i++) {
			responseBackground[i] = GameObject.Find("response"+(i+1).ToString()).transform.Find("Background").gameObject.GetComponent<UISprite>();
			letterBackground[i] = GameObject.Find("response"+(i+1).ToString()).transform.Find("BackgroundLetter").gameObject.GetComponent<UISprite>();
		}
		// Sets all four answers to noneColor so that no right or wrong colour is shown at the
		// start.
		ResetColors();
		messageBorder = this.transform.Find("messageInGame/messageBorder").gameObject;
		borderQuestion = this.transform.Find("question/borderQuestion").gameObject;
		categories = new string[NUMBEROFCATEGORIES];
		questionColors = new Color[NUMBEROFCATEGORIES];
		for(int i = 0; i < NUMBEROFCATEGORIES; ++i) {
			BackendGameObjectInfo info = GameInfo.instance.GameObjects[categoriesProgId[i]];
			this.categories[i] = info.ProgId;
			//Obtain color in a hexString
			questionColors[i] = ColourSerializer.Instance (ColourSerializer.ColourFormat.HEX_ARGB).Deserialize (info["colour"].ToString());
		}
		userEnabled = false;
		// Only these two mode strings assign gameplayLogic. Later methods call it without checking
		// for null, so the mode must be one of them.
		if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline") {
			gameplayLogic = this.gameObject.GetComponent<TrivialQuickRoundController>();
		}
		else if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline") {
			this.gameplayLogic = this.gameObject.GetComponent<ClassicTrivial>();
		}

		UpdateAmountPowerUps();
		bonus = this.sfsController.GetComponent<PointReward>();

    }
    
    /// <summary>
    /// For each backend power-up it shows the user's owned amount, capped at 99, its required level
    /// and the charge bar on both its button and its info object. int.Parse throws if "level" is
    /// not numeric. The bar is iPowerUp / iPowerUpNeeded computed in float, because integer
    /// division would give 0 for a charge of 1; 1 of 2 gives 0.5.
    /// </summary>
    public void UpdateAmountPowerUps() {
		List<int> powerUpIds = GameInfo.instance.GameObjects.GetIdsByType("powerup") as List<int>;
		for(int i = 0; i < powerUpIds.Count; i++) {
			BackendGameObjectInfo powerUp = GameInfo.instance.GameObjects[powerUpIds[i]];
			if(powerUp != null) {
				string progId = powerUp.ProgId;
				string level = powerUp["level"] as string;
				int ammount = 0;
				float barValue = (float)iPowerUp / iPowerUpNeeded;
				switch(progId) {
				case "PUp-01_TriviaFun":
					ammount = Account.instance.GetUserObjectAmount(powerUpIds[i]);
					ammount = ammount >= 99? 99:ammount;
					pClue.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					clueInfo.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					break;
				case "PUp-02_TriviaFun":
					ammount = Account.instance.GetUserObjectAmount(powerUpIds[i]);
					ammount = ammount >= 99? 99:ammount;
					pSpy.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					spyInfo.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					// In the quick round mode the spy and rainbow entries are dimmed to half
					// alpha. Their counts are still updated.
					if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline") {
						pSpy.transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = .5f;
						spyInfo.transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = .5f;
					}
					break;
				case "PUp-03_TriviaFun":
					ammount = Account.instance.GetUserObjectAmount(powerUpIds[i]);
					ammount = ammount >= 99? 99:ammount;
					pDouble.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					doubleClueInfo.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					break;
				case "PUp-04_TriviaFun":
					ammount = Account.instance.GetUserObjectAmount(powerUpIds[i]);
					ammount = ammount >= 99? 99:ammount;
					pRainbow.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level), barValue);
					rainbowInfo.GetComponent<PowerUpElementInfo>().Set(powerUpIds[i], ammount,int.Parse(level),barValue);
					if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline") {
						pRainbow.transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = .5f;
						rainbowInfo.transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = .5f;
					}
					break;
				}
			}
		}
	}    

	/// <summary>
	/// The flag is ignored; the call only redraws the power-up amounts and charge bars.
	/// </summary>
	public void SetActivePowerUp(bool stat) {
		UpdateAmountPowerUps();
	}

	/// <summary>
	/// The sender's "response" entry is a 1-based answer position, so 1 less indexes the four
	/// sprite arrays. A missing entry gives null, and int.Parse then throws. When input is locked
	/// the tap does nothing at all.
	/// </summary>
	private void GetResponse(UnityEngine.Object sender) {
		GameObject obj = sender as GameObject;
		SerializableDictionary serializableDictionadyObject = obj.GetComponent<SerializableDictionary>();
		string response = serializableDictionadyObject.Dictionary.ContainsKey ("response") ?
								serializableDictionadyObject.Dictionary["response"] : null;
		if(userEnabled) {
			// A wrong pick turns the chosen answer red and still marks the correct answer's
			// letter, so the player sees which answer was right.
			if(actualQuestion.GetCorrectPos() == int.Parse(response)) {
				letterBackground[actualQuestion.GetCorrectPos()-1].color = rightLetter;
				responseBackground[actualQuestion.GetCorrectPos()-1].color = rightBackgroundColor;
				SuceedQuestion(actualQuestion.GetCategory(),int.Parse(response));
				NGUITools.PlaySound(audiosGameplay.clipRightResponse);
			} else {
				NGUITools.PlaySound(audiosGameplay.clipWrongResponse);
				responseBackground[int.Parse(response)-1].color = failBrackgroundColor;
				letterBackground[int.Parse(response) - 1].color = failLetter;
				letterBackground[actualQuestion.GetCorrectPos()-1].color = rightLetter;
				FailQuestion(actualQuestion.GetCategory(),int.Parse(response));
			}
		}
	}

	/// <summary>
	/// Clears the charge, the totals and every per-category counter, and resets the PointReward
	/// state.
	/// </summary>
	public void ResetCounters() {
		this.iPowerUp = 0;
		this.totalSucceededQuestions = 0;
		this.totalFailedQuestions = 0;
		this.rights = 0;
		bonus.Reset();
		for(int i = 0; i < NUMBEROFCATEGORIES; i++) {
			this.counterSuceed[i] = 0;
			this.figuresAchieved[i] = 0;
			this.consecutiveSuceed[i] = 0;
			this.counterFailed[i] = 0;
		}
	}

	/// <summary>
	/// Replaces the three arrays with the passed ones, which are assigned and not copied, then
	/// sends the game status. counterSuceed is left as it is.
	/// </summary>
	public void RecoverData(int[] recoverSuceeds, int[] recoverFails, int[] recoverFigures) {
		this.consecutiveSuceed = recoverSuceeds;
		this.counterFailed = recoverFails;
		this.figuresAchieved = recoverFigures;
		this.sfsController.GetComponent<SFSController>().SendGameStatus();
	}

	/// <summary>
	/// Scores a failure only while input is enabled, then locks input. freePowerUp goes back to 0,
	/// so the free reward needs ten correct answers without a failure between them. counterFailed
	/// grows only while the controller reports that a game is in progress. Answers hidden by a clue
	/// are shown again before the next question.
	/// </summary>
	public void FailQuestion(string cat, int selected) {
		if (userEnabled) {
			totalFailedQuestions++;
			this.freePowerUp = 0;
			userEnabled = false;
			int posCat = GetPosCat(cat);
			if(gameplayLogic.IsPlaying()) {
				counterFailed[posCat]++;
			}
			gameplayLogic.FailQuestion(cat, selected);
			if(usePowerUp) {
				if(responseHiddenOne != null) {
					responseHiddenOne.SetActive(true);
				}
				if(responseHiddenTwo != null) {
					responseHiddenTwo.SetActive(true);
				}
			}
		}
	}	

	/// <summary>
	/// Does a linear search; when a progId appears more than once the last match wins, and when it
	/// is not found the result is 0 and not an error.
	/// </summary>
	public int GetPosCat(string cat) {
		int toReturn = 0;
		for(int i = 0; i < categories.Length; i++) {
			if(cat == categories[i]) {
				toReturn = i;
			}
		}
		return toReturn;
	}

	/// <summary>
	/// Returns an empty string for any index outside 0 to NUMBEROFCATEGORIES-1.
	/// </summary>
	public string GetProgidCat(int i) {
		if (i >= 0 && i < NUMBEROFCATEGORIES) {
			return categories[i];
		}
		return "";
	}

	public void SuceedQuestion() {
		SuceedQuestion(actualQuestion.GetCategory(), actualQuestion.GetCorrectPos());
	}

	/// <summary>
	/// Passes -1 as the selection because no answer was chosen.
	/// </summary>
	public void FailQuestion() {
		FailQuestion(actualQuestion.GetCategory(), -1);
	}

	/// <summary>
	/// Runs only once per question, because it clears userEnabled first. Example: from a charge of
	/// 1, this answer makes it 2, which equals iPowerUpNeeded, so the bars are redrawn as full.
	/// </summary>
	private void SuceedQuestion(string cat, int selected) {
		if (userEnabled) {
			userEnabled = false;
			totalSucceededQuestions++;
			freePowerUp++;
			iPowerUp++;
			if (iPowerUp == iPowerUpNeeded) {
				SetActivePowerUp(true);
			}
			if (freePowerUp == freePowerUpNeeded) {
				GetRandomPowerUp();
			}
			int posCat = GetPosCat(cat);
			counterSuceed[posCat]++;
			if(gameplayLogic.IsPlaying()) {
				consecutiveSuceed[posCat]++;
			}
			// The bit level becomes a stats key and sets the XP: level 1 gives 5, level 2 gives 10
			// and level 4 gives 15, and any other value gives none, although bonus.Show is still
			// called.
			string level = actualQuestion.GetBitLevel().ToString();
			GameStats.Instance.Add("questionlevel_" + level, 1);			
			if(usePowerUp) {
				if(responseHiddenOne != null) {
					responseHiddenOne.SetActive(true);
				}
				if(responseHiddenTwo != null) {
					responseHiddenTwo.SetActive(true);
				}
			}
			rights++;
			if (level == "1") {
				bonus.IncXP(5);
			}
			else if (level == "2") {
				bonus.IncXP(10);
			}
			else if (level == "4") {
				bonus.IncXP(15);
			}
			bonus.Show();
			if(usePowerUp) {
				usePowerUp = false;
			}
			// The controller is told only after the counters, stats and XP are updated, so it
			// reads the new values.
			gameplayLogic.SuceedQuestion(cat, selected);
			GameStats.Instance.Add(actualQuestion.GetCategory(), 1);
		}
	}	

	/// <summary>
	/// Asks the backend for one item from a pack. On success it plays the reward animation with the
	/// sprite and text of the first dealt reward, then redraws the power-up amounts. In classic
	/// mode the ten-in-a-row notice is sent after GetRewards returns, whatever the callback
	/// reports.
	/// </summary>
	private void GetRandomPowerUp() {
		freePowerUp = 0;
		var amountData = new Dictionary<string, string> {
            {"amount","1"},
            {"packId","Pack10_TriviaFun"}
        };

        BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME,
		                           RewardSituation.powerupsbought,
		                           Account.instance.useridInt,
		                           ConsecutionMotiveV3.got,
		                           Config.instance.BACKEND_ENGINE,
		                           Config.instance.COMMUNITY,
		                           Config.instance.COMMUNITY,
		                           amountData,
						(bool ok, BackendResponse message) => {
			if(ok) {
				List<object> rewardsObj = (List<object>)message.Response["rewards"];
				List<RewardDealed> finalRewards = Account.instance.DealWithRewards(rewardsObj, () => { 
					MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
					return ;
				});
				BackendGameObjectInfo  rewardObj = GameInfo.instance.GameObjects[finalRewards[0].ProgId];
				animationPowerUP.SetActive(true);
				animationPowerUP.transform.FindChild("Sprite (big_key)").gameObject.GetComponent<UISprite>().spriteName = (string)rewardObj["sprite"];
				animationPowerUP.transform.FindChild("Text").GetComponent<UILabel>().text = Localization.Localize((string)rewardObj["text_in_reward"]);
				animationPowerUP.GetComponent<UnityEngine.Animation>().Play();
				Account.instance.DealWithRewards(rewardsObj, () => { 
					MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
					return ;
				});
				UpdateAmountPowerUps();	
			}
			else {
				Debug.LogError(Backend.instance.lastError);
			}
		});
		if(sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline") {
			this.sfsController.GetComponent<SFSController>().SendTenConsecutive(gameplayLogic.GetMyTurn());
		}
	}

	private void ResetColors() {
		for(int i = 0; i < 4; i++) {
			letterBackground[i].color = noneColor;
			responseBackground[i].color = noneColor;
		}
	}

	/// <summary>
	/// Blanks the question, the four answers and the title, but leaves the colours as they are.
	/// </summary>
	public void ClearText() {
		textQuestion.text = string.Empty;
		label1.text = string.Empty;
		label2.text = string.Empty;
		label3.text = string.Empty;
		label4.text = string.Empty;
		tittleQuestion.text = string.Empty;
	}

	/// <summary>
	/// Reads the answers by index 0 to 3, so the Question must hold at least four. The colour is
	/// looked up through GetPosCat. If the player is one success away from the controller's win
	/// count in this category (for example 2 in a row when 3 are needed), the title, borders and
	/// statue timer switch to the gold colour.
	/// </summary>
	public void UpdateText() {
		UpdateAmountPowerUps();
		ResetColors();
		textQuestion.text = actualQuestion.GetTextQuestion();
		label1.text = actualQuestion.GetAnswers()[0];
		label2.text = actualQuestion.GetAnswers()[1];
		label3.text = actualQuestion.GetAnswers()[2];
		label4.text = actualQuestion.GetAnswers()[3];
		int position = GetPosCat(actualQuestion.GetCategory());
		borderQuestion.GetComponent<UISprite>().color = questionColors[position];
		messageBorder.GetComponent<UISprite>().color = questionColors[position];	
		tittleQuestion.color = questionColors[position];
		string question = Localization.Localize(actualQuestion.GetNameCategory());
		if(gameplayLogic.IsPlaying() && consecutiveSuceed[position] == gameplayLogic.GetNumberSuccessForWin()-1) {
			question = Localization.Localize("TriviaQuestionStatue", Localization.Localize(actualQuestion.GetNameCategory()));
			messageBorder.GetComponent<UISprite>().color = gameplayLogic.GetGoldColor();
			borderQuestion.GetComponent<UISprite>().color = gameplayLogic.GetGoldColor();
			tittleQuestion.color = gameplayLogic.GetGoldColor();
			gameplayLogic.StartTimeStatue();
		}
		tittleQuestion.text = question;
	}

	// metodo que anima los powerups de trivialmax
	// en la partida antigua realizaba una rotacion
	// consecutiva, no hace absolutamente nada
	public void AnimatePowerUps() {
		

	}
	
	/// <summary>
	/// Must be called before each question. It re-enables input and shows any answer a clue hid,
	/// then clears usePowerUp so a clue can be used again.
	/// </summary>
	public void ChangeQuestion() {
		if (this.sfsController.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline") {
			NGUITools.PlaySound(audiosGameplay.clipChangeQuestion);
		}
		userEnabled = true;
		if(usePowerUp) {
			if(responseHiddenOne != null) {
				responseHiddenOne.SetActive(true);
			}
			if(responseHiddenTwo != null) {
				responseHiddenTwo.SetActive(true);
			}
			usePowerUp = false;
		}
	}
	
	public void SetUserEnabled(bool uE) {
		this.userEnabled = uE;
	}
	
	public bool GetUserEnabled() {
		return userEnabled;
	}
	
	public Question GetActualQuestion() {
		return actualQuestion;
	}

	public void SetActualQuestion(Question q) {
		this.actualQuestion = q;
	}
	
	/// <summary>
	/// Only sets the flag; nothing is hidden and no charge or stock is spent.
	/// </summary>
	public void ActivatePowerUp() {
		usePowerUp = true;
	}
	
	public bool GetPowerUp() {
		return usePowerUp;
	}

	// adds points to the final quick mode score depending on the level of the question
	public void IncBonusA() {
		
		// Adds nothing when a clue was used on this question. Levels 1, 2 and 4 add 1, 2 and 3;
		// any other level adds none.
		if(!usePowerUp) {
			int level = actualQuestion.GetBitLevel();
			if(level == 1) {
				bonus.IncBonusA(1);
			}
			else if(level == 2) {
				bonus.IncBonusA(2);
			}
			else if(level == 4) {
				bonus.IncBonusA(3);
			}
		}
		
	}

	/// <summary>
	/// Only the first and second places get XP. First place also counts a quick win; for example a
	/// hard game at second place adds 30.
	/// </summary>
	public void EndQuick() {
		string level = gameplayLogic.GetLevel();
		int pos = sfsController.GetComponent<SFSController>().GetMyPosition();
		if(pos == 1) {
			bonus.QuickWins();
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(25);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(50);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(75);
			}
		}
		if(pos == 2) {
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(10);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(20);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(30);
			}
		}
	}

	/// <summary>
	/// First place always scores. Second and third score only when the game has more players than
	/// that place. The last place (pos equal to max players) gets the lowest tier. Example: with 4
	/// players, a hard game at 2nd gives 300 and at 4th gives 75, while with 2 players 2nd place
	/// gets the last-place 25/50/75.
	/// </summary>
	public void EndClassic() {
		string level = gameplayLogic.GetLevel();
		int pos = sfsController.GetComponent<SFSController>().GetMyPosition();
		if(pos == 1) {
			bonus.ClassicWins();
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(150);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(300);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(450);
			}
		}
		if(pos == 2 && gameplayLogic.GetMaxPlayers() > 2) {
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(100);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(200);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(300);
			}
		}
		if(pos == 3 && gameplayLogic.GetMaxPlayers() > 3) {
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(50);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(100);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(150);
			}
		}
		if(pos == gameplayLogic.GetMaxPlayers()) {
			if(level == "questionlevel_easy_TriviaFun"){
				bonus.IncXP(25);
			}else if(level == "questionlevel_medium_TriviaFun"){
				bonus.IncXP(50);
			}else if(level == "questionlevel_hard_TriviaFun"){
				bonus.IncXP(75);
			}
		}		
	}

	// Metodo que elimina un incorrecto de la pregunta si el powerup del tipo clue esta disponible
	public void Clue() {
        Debug.Log("Entra en powerUp CLUE");
		// It needs all of the following: no clue already used on this question, a full charge,
		// stock above 0, a high enough account level or VIP, and enabled input. Failing any of
		// them plays the disabled sound.
		if(!usePowerUp && iPowerUp >= iPowerUpNeeded && pClue.GetComponent<PowerUpElementInfo>().GetAmmount() > 0) {
			if(pClue.GetComponent<PowerUpElementInfo>().GetLevel() <= Account.instance.level || Account.instance.IsVIP) {
				if(this.userEnabled) {
					NGUITools.PlaySound(audiosGameplay.clipClickPowerUpEnabled);
					usePowerUp = true;
					gameplayLogic.UsedPowerUp("clue");
					GameStats.Instance.Add("clue", 1);
					GameStats.Instance.Add("powerupsMachinegun", 1);
					GameStats.Instance.Add("usedPowerups", 1);
					if (gameplayLogic.IsOnlineMode() && gameplayLogic.GetActualTurn() == gameplayLogic.GetMyTurn()) {
						this.sfsController.GetComponent<SFSController>().SendTurnAction("clue", Localization.Localize("TriviaUseClue", Account.instance.UserName));
					}
					// Random.Range with int bounds returns 1 to 4, and it redraws until it gets a
					// wrong answer. This ends only if GetCorrectPos is in 1 to 4.
					int posOne = UnityEngine.Random.Range(1, 5);
					while (posOne == this.gameObject.GetComponent<ResponsesManager>().GetActualQuestion().GetCorrectPos()) {
						posOne = UnityEngine.Random.Range(1, 5);
					}
					responseHiddenOne = GameObject.Find("response" + posOne.ToString());
					// Both references point at the one hidden answer, so the later restore code
					// shows it without a special case.
					responseHiddenTwo = responseHiddenOne;
					responseHiddenOne.SetActive(false);
					// Spends the whole charge, so two more correct answers are needed. The return
					// skips the disabled sound below.
					iPowerUp = 0;
					return;
				}
			}
		}
		NGUITools.PlaySound(audiosGameplay.clipClickPowerUpDisabled);
	}

	public void DoubleClue() {
        Debug.Log("Entra en powerUp Double Clue");
		if(!usePowerUp && iPowerUp >= iPowerUpNeeded && pDouble.GetComponent<PowerUpElementInfo>().GetAmmount() > 0) {
			if(pDouble.GetComponent<PowerUpElementInfo>().GetLevel() <= Account.instance.level || Account.instance.IsVIP) {
				if(this.userEnabled) {
					NGUITools.PlaySound(audiosGameplay.clipClickPowerUpEnabled);
					usePowerUp = true;
					gameplayLogic.UsedPowerUp("doubleclue");
					GameStats.Instance.Add("clue", 1);
					GameStats.Instance.Add("powerupsMachinegun", 1);
					GameStats.Instance.Add("usedPowerups", 1);
					if (gameplayLogic.IsOnlineMode() && gameplayLogic.GetActualTurn() == gameplayLogic.GetMyTurn()) {
						this.sfsController.GetComponent<SFSController>().SendTurnAction("clue", Localization.Localize("TriviaUseDobleClue", Account.instance.UserName));
					}
					int posOne = UnityEngine.Random.Range(1, 5);
					while (posOne == this.gameObject.GetComponent<ResponsesManager>().GetActualQuestion().GetCorrectPos()) {
						posOne = UnityEngine.Random.Range(1, 5);
					}
					// With one correct answer among four, two wrong positions are left to draw
					// from, so this loop always finds a second wrong answer different from the
					// first.
					int posTwo = UnityEngine.Random.Range (1, 5);
					while (posTwo == this.gameObject.GetComponent<ResponsesManager>().GetActualQuestion().GetCorrectPos() ||
							posTwo == posOne) {
						 posTwo = UnityEngine.Random.Range (1, 5);
					}
					responseHiddenOne = GameObject.Find("response" + posOne.ToString());
					responseHiddenTwo = GameObject.Find ("response" + posTwo.ToString ());
					responseHiddenOne.SetActive(false);
					responseHiddenTwo.SetActive (false);
					iPowerUp = 0;
					return;
				}
			}
		}
		NGUITools.PlaySound(audiosGameplay.clipClickPowerUpDisabled);
	}

	public void Spy() {
		gameplayLogic.SpyActive();
	}

	public void NoPowerUp() {
		NGUITools.PlaySound(audiosGameplay.clipClickPowerUpDisabled);
	}

	// Debe mostrar popup de salida o pedir confirmacion de marcha atras si son multijugador
	public void PushBack() {
		// Accept calls Exit and Cancel closes the popup without any action.
		MessagePopupBehaviour.instance.Show("crying", Localization.Localize("quit_game"), (MessagePopupActions action) => {
			switch (action)
			{
			case MessagePopupActions.Accept:
				this.Exit();
				break;
			case MessagePopupActions.Cancel:
				break;
			}
		}, Localization.Localize("CONTINUAR"), Localization.Localize("button_cancel"), null, null, true, false);
	}

	private void Exit() {
	}

	/// <summary>
	/// Sets the clue charge directly. A value of iPowerUpNeeded or more makes Clue and DoubleClue
	/// available at once.
	/// </summary>
	public void SetIPowerUp(int v) {
		this.iPowerUp = v;
	}

    /// <summary>
    /// These read what UpdateAmountPowerUps last wrote, so amounts are capped at 99 and may be
    /// stale until it runs again.
    /// </summary>
    public int GetSpyAmount() {
		return this.pSpy.GetComponent<PowerUpElementInfo>().GetAmmount();
	}

    public int GetRainbowAmount() {
		return this.pRainbow.GetComponent<PowerUpElementInfo>().GetAmmount();
	}

	public int GetSpyLevel() {
		return this.pSpy.GetComponent<PowerUpElementInfo>().GetLevel();
	}

	public int GetRainbowLevel() {
		return this.pRainbow.GetComponent<PowerUpElementInfo>().GetLevel();
	}
}
