/*
 * Manages a singleton popup that recommends the game to friends by email or Facebook. Awake caches
 * the popup's UI nodes once, and Start subscribes to profile updates, which load three thresholds
 * from game config, and to credit changes. Three triggers (no credits left, game end, pay gateway)
 * each require a non-anonymous user whose unions count is below unions_done before calling
 * ActivatePopupRecommendation. That method opens the popup and raises
 * onRemeberRecommendationPopup. Two tabs toggle between the mail form and the Facebook button, and
 * sending reports its backend status in conditionLabel.
 */
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Concurrent;
using CyteTec.Localization;
using System.Text.RegularExpressions;
using System.Globalization;
using CyteTec.Application;

public class PopupRecommendationBehaviour : MonoBehaviour {
	public int	UNION_REWARD = 25;

	private int			unions_done;
	private int 		paygateway_incompletes;
	private float 		popup_probability;

	/// <summary>
	/// Read once in Start from the user's recommendation_unions amount with -1 passed as the
	/// default; every trigger requires it to be below unions_done, which stays 0 until the first
	/// profile update.
	/// </summary>
	private int 		unions;
	private TaskQueue 	checkerQueue;

	public delegate void rememberShowRecommendationPopup ();

	public event rememberShowRecommendationPopup onRemeberRecommendationPopup;

	private bool createRecommendationTask;
	
	//Object Popup
	private Transform popupRecommendation;
	private Transform mailInput;
	private Transform mailSendButton;
	private Transform mailTabBackground;
	private Transform mailTabCheckmark;
	private Transform facebookSendButton;
	private Transform facebookTabCheckmark;
	private Transform facebookTabBackground;
	private UILabel conditionLabel;
	private UILabel informationLabel;
	private UILabel mailInputLabel;
	private UILabel mailTab;
	private UILabel facebookTab;
	private UILabel mailBtn;
	private UILabel fbBtn;
	/// <summary>
	/// These flags let ShowFacebookTab and ShowMailTab do nothing when their tab is already active;
	/// the mail tab starts selected.
	/// </summary>
	private bool stateTabMail = true;
	private bool stateTabFacebook;
	static PopupRecommendationBehaviour _instance;
	public static PopupRecommendationBehaviour instance { get { return _instance; } }

	void Awake () {
		// A second instance destroys its own GameObject and the first stays the singleton, so only
		// the first one ever caches the UI references below.
		if (_instance != null && _instance != this) {
			Destroy (gameObject);
		} else {
			_instance = this;
			
			//Identificacion al objeto se carga una vez
			popupRecommendation = transform.Find ("Popup");
			
			mailInput = transform.Find ("Popup/FrontPanel/MailInput");
			mailSendButton = transform.Find ("Popup/FrontPanel/MailSendButton");
			mailTabBackground = transform.Find ("Popup/FrontPanel/Tabs/MailTab/Background");
			mailTabCheckmark = transform.Find ("Popup/FrontPanel/Tabs/MailTab/Checkmark");
			facebookSendButton = transform.Find ("Popup/FrontPanel/FacebookSendButton");
			facebookTabCheckmark = transform.Find ("Popup/FrontPanel/Tabs/FacebookTab/Checkmark");
			facebookTabBackground = transform.Find ("Popup/FrontPanel/Tabs/FacebookTab/Background");
			conditionLabel = transform.Find("Popup/FrontPanel/ConditionLabel").GetComponent<UILabel>();

			informationLabel = transform.Find("Popup/BackPanel/InformationLabel").GetComponent<UILabel>();
			mailInputLabel = transform.Find("Popup/FrontPanel/MailInput/InputLabel").GetComponent<UILabel>();
			mailTab = transform.Find("Popup/FrontPanel/Tabs/MailTab/Label").GetComponent<UILabel>();
			facebookTab = transform.Find("Popup/FrontPanel/Tabs/FacebookTab/Label").GetComponent<UILabel>();
			mailBtn = mailSendButton.Find("Label").GetComponent<UILabel>();
			fbBtn = facebookSendButton.Find("Label").GetComponent<UILabel>();
			//Fin Identificacion

			mailTabBackground.gameObject.SetActive (false);
			mailTabCheckmark.gameObject.SetActive (true);
			facebookTabBackground.gameObject.SetActive (true);
			facebookTabCheckmark.gameObject.SetActive (false);
		}
	}

    /// <summary>
    /// Re-runs the no-credits trigger with the current balance each time the account's credits
    /// change.
    /// </summary>
    private void onCreditUpdate(System.Object raiser, System.EventArgs args) {
        this.CheckRecommnendationNoToros(Account.instance.Credits);
    }

	// Use this for initialization
	void Start () {
		Account.instance.onUserProfileUpdated += ConfigRecommendationFromBackend;
        Account.instance.onCreditsUpdated += this.onCreditUpdate;

        Localization.onLanguagesChanged += this.LocalizeCondition;

		checkerQueue =  PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("CheckersQueue").taskQueue;

		unions = Account.instance.GetUserObjectAmount ("recommendation_unions", -1);
	}

	private void LocalizeCondition () {
		//Inicializacion de valores recommendationMail
		if(conditionLabel != null) {
			conditionLabel.text = Localization.Localize("recommendation_condition_mail", "TOROS");
		}
	}
	
	private void TabFacebook (bool active) {
		facebookSendButton.gameObject.SetActive (active);
		facebookTabBackground.gameObject.SetActive (!active);
		facebookTabCheckmark.gameObject.SetActive (active);
		stateTabFacebook = active;
	}
	
	private void TabMail (bool active) {
		mailInput.gameObject.SetActive (active);
		mailSendButton.gameObject.SetActive (active);
		mailTabBackground.gameObject.SetActive (!active);
		mailTabCheckmark.gameObject.SetActive (active);
		stateTabMail=active;
	}

	void OnDestroy () {
		Account.instance.onUserProfileUpdated -= ConfigRecommendationFromBackend;
		Account.instance.onCreditsUpdated -= this.onCreditUpdate;
		Localization.onLanguagesChanged -= this.LocalizeCondition;
	}

	private bool CheckMail (string mail) {
		return Regex.IsMatch (mail, @"^[_A-Za-z0-9-\+]+(\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9]+)*(\.[A-Za-z]{2,4})$");
	}
	
	/// <summary>
	/// The unions and paygateway configs must be integer text; the probability uses the invariant
	/// culture so a value like 0.3 parses the same on devices whose locale writes a decimal comma.
	/// </summary>
	private void ConfigRecommendationFromBackend (object sender, System.EventArgs args) {
		unions_done = int.Parse (GetData ("bingo_configrecommendation_unions"));
		paygateway_incompletes = int.Parse (GetData ("bingo_configrecommendation_paygateway"));
		popup_probability = float.Parse (GetData ("bingo_configrecommendation_probability"), CultureInfo.InvariantCulture);
	}

	private string GetData (string gameelement) {
		BackendGameObjectInfo go_info = GameInfo.instance.GameObjects[gameelement];
		// When the lookup gives null, this returns an empty string, which the int.Parse and
		// float.Parse calls above reject by throwing.
		return go_info != null ? go_info["config"] as string : string.Empty;
	}

    public void ActionFacebookSendButton() {
        AccountMethods.Instance.FacebookAction(AccountMethods.FacebookActions.invite_friends, delegate (bool ok, BackendResponse response) {
            this.HidePopupRecommendation();
        });
    }

	private void UpdateButtonFacebook() {	
		//Inicializacion de valores recommendationFacebook
		conditionLabel.text = Localization.Localize("recommendation_condition_facebook", "Toros");
		fbBtn.text = Localization.Localize("recommendation_Button_label");
	}
	
	private void SendIdRequestBackend(FBResult result) {
		if (result != null) {
			// The dialog result is JSON; a "cancelled" or "error" key means no request was made,
			// so the request id is sent to the backend only when neither key is present.
			Dictionary<string, object> resultdic = (Dictionary<string, object>) MiniJSON.JsonDecode (result.Text);
			object idObject = 0;
			if (!resultdic.TryGetValue ("cancelled", out idObject) && !resultdic.TryGetValue ("error", out idObject)) {
				
				string userid = Account.instance.userid;
				string username = Account.instance.UserName;
				string requestid = (string)resultdic ["request"];
				
				BackendMethods.RecommendFb (userid, username, Config.instance.COMMUNITY, requestid, Config.instance.CONCRETE_GAME_NAME, null);
			}
		}
		// The popup hides in every case, including a null result or a cancelled dialog.
		HidePopupRecommendation();
	}
	
	public void SendIdRequestBackendWebplayer(string requestId) {
		// Same backend call as SendIdRequestBackend, but with the request id passed in directly; a
		// null id only hides the popup.
		if (requestId != null) {
			string userid = Account.instance.userid;
			string username = Account.instance.UserName;
			
			BackendMethods.RecommendFb (userid, username, Config.instance.COMMUNITY, requestId, Config.instance.CONCRETE_GAME_NAME, null);
		}
		HidePopupRecommendation();
	}
	
	public void ActionMailSendButton() {
		string input_email = mailInput.GetComponent<UIInput>().text;
		string email = string.Empty;
		// Only a valid address is sent and clears the input; an invalid one puts an error in the
		// condition label, and the input label is reset either way.
		if (CheckMail(input_email)) {
			string userid = Account.instance.userid;
			string nickname = Account.instance.UserName;
			email = input_email;
			
			mailInput.GetComponent<UIInput>().text = string.Empty;
			
			BackendMethods.RecommendMail (userid, nickname, Config.instance.COMMUNITY, email, Config.instance.CONCRETE_GAME_NAME, LanguageManager.instance.CurrentLanguage,RecomendMailResponse);
		} else {
			conditionLabel.text = Localization.Localize("recommendation_mail_error");
		}
		mailInputLabel.text = Localization.Localize("recommendation_mail_input");
	}

	private void RecomendMailResponse(bool ok, BackendResponse response)
	{
		if(ok)
		{									
			// Statuses 0, 1 and 5 each set their own condition text; any other status leaves the
			// label as it was, and a failed call shows the backend error text.
			Dictionary<string, object> resultdic = response.Response;
			int recommendstatus = (int) resultdic["status"];
			if (recommendstatus == 0){
				conditionLabel.text = Localization.Localize("recommendation_mail_continue");
			}
			else if (recommendstatus == 1){
				conditionLabel.text = Localization.Localize("recommendation_pending");
			}
			else if (recommendstatus == 5){
				conditionLabel.text = Localization.Localize("recommendation_user_exists");
			}
		}
		else
		{
			conditionLabel.text = Localization.Localize("recommendation_be_error");
		}
	}

	public void OnCreditsChange (System.Object sender, System.EventArgs e) {
		instance.CheckRecommnendationNoToros(Account.instance.Credits);
	}

    public void CheckRecommnendationNoToros(int toros) {
		// Opens only for a balance of exactly 0 and only when the popup is not already showing.
		if (!Backend.instance.IsAnonymous() && !popupRecommendation.gameObject.activeSelf && unions < unions_done) {
			ActivatePopupRecommendation (toros == 0);
		}
	}

	public void CheckRecommendationEndGame () {
		if (!Backend.instance.IsAnonymous() && unions < unions_done) {
			// The popup opens when the roll exceeds popup_probability, so with 0.3 it opens on
			// about 70% of game ends.
			float random = UnityEngine.Random.Range (0f, 1f);
			ActivatePopupRecommendation (random > popup_probability);
		}
	}
	
	public void CheckRecommendationPayGateway (int transactions) {
		if(!Backend.instance.IsAnonymous()) {
			Debug.LogWarning("Checkeada PayGateway");
			if (unions < unions_done) {
				Debug.LogWarning("Add Recommendation");
				// Opens once incomplete transactions exceed the configured count: with
				// paygateway_incompletes = 2, a value of 3 opens it and 2 does not.
				ActivatePopupRecommendation (transactions > paygateway_incompletes);
			}
		}
	}

	public void ActivatePopupRecommendation(bool value) {
		// The test and the show run while holding a lock on this instance; event subscribers are
		// notified only after the popup is shown.
		lock (this) {
			if (value && !createRecommendationTask) {
				Debug.LogWarning("Creada recommendation");
				ShowPopupRecommendation ();
				if (onRemeberRecommendationPopup != null) {
					onRemeberRecommendationPopup ();
				}
			} 
		}
	}
	
	public void ShowPopupRecommendation() {
		// Each show relocalizes every text and resets the condition label to the mail wording,
		// whichever tab was last active.
		MenuControllerBehaviour.instance.ShowPopup (popupRecommendation.gameObject);
			
		mailTab.text = Localization.Localize("recommendation_mail_tab");
		facebookTab.text = Localization.Localize("recommendation_facebook_tab");
		informationLabel.text = Localization.Localize("recommendation_information_label","TOROS");
		facebookSendButton.Find("Label").GetComponent<UILabel>().text = Localization.Localize("recommendation_Button_label", "TOROS");
		mailSendButton.Find("Label").GetComponent<UILabel>().text = Localization.Localize("recommendation_Button_label");
		//Inicializacion de valores recommendationMail
		conditionLabel.text = Localization.Localize("recommendation_condition_mail", "TOROS");
		mailInputLabel.text = Localization.Localize("recommendation_mail_input");
	}

	/// <summary>
	/// Shows the popup when the flag is true; the returned value is false in both cases.
	/// </summary>
	public bool RememberShowPopupRecommendation(bool isActive){
		if(isActive){
			isActive = false;
			ShowPopupRecommendation();
		}
		return isActive;
	}
	
	public void HidePopupRecommendation () {
		popupRecommendation.gameObject.SetActive(false);
	}
	
	public void ShowFacebookTab() {
		if (!stateTabFacebook) {
			TabFacebook(true);	
			TabMail(false);
			UpdateButtonFacebook();
		}
	}
	
	public void ShowMailTab(){
		if (!stateTabMail) {
			TabFacebook(false);
			TabMail(true);
			conditionLabel.text = Localization.Localize("recommendation_condition_mail", "TOROS");
		}
	}
}
