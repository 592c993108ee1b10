/*
 * Drives the login menu by checking the username and password fields and then queuing a backend
 * request as the pending action. Update runs that request, and after a connection problem it runs
 * it again every five seconds. Login and ResetPassword only store DoLogin or DoResetPassword in
 * action. Update copies it into actionInProgress so it fires once, Retry clears actionInProgress
 * and restarts the countdown, and ResetActions clears both to end the cycle. Facebook login goes
 * through AccountMethods, and BackendLoginResponse handles its reply. The last logged-in username
 * is kept in PlayerPrefs and refilled on enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

public class MenuLoginBehaviour : MonoBehaviour
{

	#region Properties & Variables

	/// <summary>
	/// Seconds left before a pending step may run again; Retry sets it to 5, and Update counts it
	/// down only while an action is pending.
	/// </summary>
	public float retryIn;

	private const string PREFSKEY_LAST_USER = "last_user";
	private GameObject bFacebook;
	private UIInput userNameInput;
	private UIInput passwordInput;

	private List<UIInput> inputsErrorShow;

	/// <summary>
	/// Pending backend step queued by Login or ResetPassword; it stays set across retries until
	/// ResetActions clears it.
	/// </summary>
	private Action action;
	/// <summary>
	/// Set while the pending step is running, which stops Update from starting it again each frame;
	/// Retry clears it so the step can rerun.
	/// </summary>
	private Action actionInProgress;

	/// <summary>
	/// Almacena el nombre del ultimo usuario logado en la aplicacion
	/// </summary>
	private string LastUser
	{
		get
		{
			// Returns an empty string when nothing has been stored, which ClearUserNameInput
			// treats as no previous user.
			return PlayerPrefs.GetString(PREFSKEY_LAST_USER, string.Empty);
		}
		set
		{
			PlayerPrefs.SetString(PREFSKEY_LAST_USER, value);
		}
	}

	#endregion

	#region MonoBehaviour

	void Update()
	{
		// Starts the pending step at most once until it ends. For example, after Retry sets
		// retryIn to 5, the else branch subtracts each frame's deltaTime, and once the value
		// reaches zero or below the step starts again.
		if (action != null && actionInProgress == null && retryIn <= 0f)
		{
			actionInProgress = action;
			actionInProgress();
		}
		else if (action != null && retryIn > 0f)
		{
			retryIn -= Time.deltaTime;
		}
	}

	void Awake()
	{
		// Child objects must be named Username, Password and bFacebook, or these lookups end in a
		// null reference.
		userNameInput = transform.Find("Username").GetComponent<UIInput>();
		passwordInput = transform.Find("Password").GetComponent<UIInput>();
		bFacebook = transform.FindChild("bFacebook").gameObject;

		inputsErrorShow = new List<UIInput>();
	}

	void OnEnable()
	{
		// Placeholder texts are set before the fields are filled so that an empty username still
		// shows the localized hint.
		ResetDefaultInputs();
		ResetInputs();

		// Turns off the notifications task queue while this menu is shown.
		PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue").taskQueue.On = false;

		ResetErrors();

		HUDBehaviour.instance.SetMiniprofileActive(false);
		HUDBehaviour.instance.SetSettingsActive(false);
		HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, false);

		// Added here and removed in OnDisable, so placeholder texts follow language changes only
		// while the menu is active.
		Localization.onLanguagesChanged							+= ResetDefaultInputs;

		ToroBarBehaviour.Instance.SetEnable(false);
	}

	void OnDisable()
	{
		Localization.onLanguagesChanged							-= ResetDefaultInputs;
	}

	#endregion

	#region Actions
		#region O T H E R

		void ResetDefaultInputs()
		{
			userNameInput.defaultText = Localization.Localize("USUARIO / EMAIL");
			passwordInput.defaultText = Localization.Localize("CONTRASEÑA");
		}
		#endregion

		#region <<L O G I N>>
	private void Login()
	{
		ResetErrors();
		if (Validate())
		{
			WaitingPopUpBehaviour.instance.Show(null);
			// Nothing is sent yet; Update picks up DoLogin on a later frame once no step is
			// running and the countdown has expired.
			action = DoLogin;
		}
	}

	private void DoLogin()
	{
		// Without a backend connection the attempt is postponed through Retry instead of being
		// sent.
		if (Backend.instance.State != Backend.BackendState.CONNECTED)
		{
			Retry();
		}
		else
		{
			string userName = userNameInput.text;
			string password = passwordInput.text;

			MenuControllerBehaviour.instance.ShowProgressHud("logging_in");
			BackendMethods.DoLoginInn(userName, password, (bool result, BackendResponse response) =>
			{
				// On success, any existing session is logged out before the new user id is stored,
				// and the typed username is remembered for the next visit.
				if (result)
				{
					ResetActions();
					if (StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN)
					{
						StartGameManagerBehaviour.instance.Logout();
					}
					MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
					LastUser = userNameInput.text;

					Account.instance.userid = ((int)response.Response["userId"]).ToString();
					StartGameManagerBehaviour.instance.LoginSuccessful();
				}
				else if (response.Error.message.Contains("Unknown user"))
				{
					ResetActions();
					MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
					ProgressHUD.instance.Hide();
					ShowError(userNameInput);
				}
				else
				{
					Retry();
				}
				// Runs for every outcome, so the waiting popup and progress HUD close even when a
				// retry has been scheduled.
				WaitingPopUpBehaviour.instance.Hide(false);
				ProgressHUD.instance.Hide();
			});
		}
	}
		#endregion
		#region <<F A C E B O O K>>
	void FbLogin()
	{
		AccountMethods.Instance.FacebookAction(AccountMethods.FacebookActions.login_fb, BackendLoginResponse);
	}
	//Tratamiento de la respuesta de la acción de login a Backend
	void BackendLoginResponse(bool result, BackendResponse response)
	{
		// Follows the same outcomes as DoLogin, except that error code 2 flags the Facebook button
		// with the localized fb_user_not_found text.
		if (result)
		{
			ResetActions();
			if (StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN)
			{
				StartGameManagerBehaviour.instance.Logout();
			}
			MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
			LastUser = userNameInput.text;

			Account.instance.userid = ((int)response.Response["userId"]).ToString();
			StartGameManagerBehaviour.instance.LoginSuccessful();
		}
		else if (response.Error.code == 2)
		{
			ResetActions();
			MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
			ProgressHUD.instance.Hide();
			ShowErrorButton(bFacebook, "fb_user_not_found");
		}
		else
		{
			Retry();
		}
		ProgressHUD.instance.Hide();
	}
	#endregion
		#region <<F O R G O T   P A S S W O R D>>
	private void ResetPassword()
	{
		ResetErrors();
		// Only the username is needed for a reset, so the password field is not checked.
		if (ValidateUserName())
		{
			action = DoResetPassword;
		}
	}

	private void DoResetPassword()
	{
		if (Backend.instance.State != Backend.BackendState.CONNECTED)
		{
			Retry();
		}
		else
		{
			MenuControllerBehaviour.instance.ShowProgressHud("resetting_password");
			// The reset request carries the current UI language along with the username.
			BackendMethods.ResetPass(userNameInput.text, Localization.instance.currentLanguage, (bool result, BackendResponse resultMessage) =>
			{
				if (result)
				{
					ResetActions();
					string message = Localization.Localize("check_inbox");
					MessagePopupBehaviour.instance.Show("success", message, null, "Aceptar");
				}
				else if (resultMessage.Error.message.Contains("Unknown"))
				{
					ResetActions();
					MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
					ShowError(userNameInput);
				}
				else
				{
					Retry();
				}
				ProgressHUD.instance.Hide();
			});
		}
	}
		#endregion
		#region <<V A L I D A T I O N S>>
	private bool Validate()
	{
		// Both checks run before being combined, so with two empty fields both error markers show;
		// a short-circuit && would skip the second.
		bool user = ValidateUserName();
		bool pass = ValidatePassword();

		return user && pass;
	}

	private bool ValidateUserName()
	{
		bool validateUsername = !string.IsNullOrEmpty(userNameInput.text);

		if (!validateUsername)
		{
			ShowError(userNameInput);
		}

		return validateUsername;
	}

	private bool ValidatePassword()
	{
		bool valdiatePassword = !string.IsNullOrEmpty(passwordInput.text);

		if (!valdiatePassword)
		{
			ShowError(passwordInput);
		}

		return valdiatePassword;
	}
	#endregion
		#region <<C L E A N >>
	private void ResetErrors()
	{
		HideError(userNameInput);
		HideError(passwordInput);
		HideErrorButton (bFacebook);
	}

	private void ResetInputs()
	{
		ClearUserNameInput();
		CleanInput(passwordInput);
	}

	private void CleanInput(UIInput input)
	{
		input.text = string.Empty;
	}

	private void ClearUserNameInput()
	{
		// With no stored user, the field is left empty and shows its default text.
		if (string.IsNullOrEmpty(LastUser))
		{
			userNameInput.text = string.Empty;
		}
		else
		{
			userNameInput.text = LastUser;
		}
	}
	#endregion
		#region <<U T I L I T I E S >>
	private void ShowError(UIInput input)
	{
		// Each input's error marker is its child named dataIncorrect.
		SetError(input.transform.Find("dataIncorrect").gameObject, true);
	}
	private void ShowErrorButton(GameObject input, string message)
	{
		// The given key is localized into the fbError/Label child before the fbError object is
		// shown.
		input.transform.FindChild ("fbError/Label").GetComponent<UILabel>().text = Localization.Localize(message);
		SetError(input.transform.Find("fbError").gameObject, true);
	}
	private void HideErrorButton(GameObject input)
	{
		SetError(input.transform.Find("fbError").gameObject, false);
	}

	private void HideError(UIInput input)
	{
		SetError(input.transform.Find("dataIncorrect").gameObject, false);
	}

	private void SetError(GameObject errorGameObject, bool error)
	{
		errorGameObject.SetActive(error);
	}

	private void ResetActions()
	{
		action = null;
		actionInProgress = null;
	}

	private void Retry()
	{
		// Clearing actionInProgress is what lets Update rerun the pending step once these five
		// seconds have passed.
		retryIn = 5.0f;
		actionInProgress = null;
		MessagePopupPredefined.ShowConnectionTrial((MessagePopupActions action) =>
		{
			WaitingPopUpBehaviour.instance.Hide(false);
			ResetActions();
		});
	}
	#endregion
		#region <<P R E - L O G I N>>
	private void GoToCreateAccount()
	{
		MenuControllerBehaviour.instance.AvanceToMenu("MenuCreateAccount");
	}
		#endregion
	#endregion
}
