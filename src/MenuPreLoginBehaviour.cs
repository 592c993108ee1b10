/*
 * Runs the pre-login menu, which offers creating an account, going to login, or playing at once as
 * a guest under a generated name. The guest name is built in Awake, kept in a static property and
 * shown in the localized play button text, which is retranslated on language changes until the
 * object is destroyed. Anonymous play sends the name, affiliate id, country, language and chosen
 * gender to the backend. When the reply's status is 0, it fills Account and reports a successful
 * login.
 */
using CyteTec.Localization;
using System;
using UnityEngine;

public class MenuPreLoginBehaviour : MonoBehaviour
{
	#region C U S T O M   A C C E S O R S
	/// <summary>
	/// Static, so it can be read without a reference to this menu; it is replaced each time Awake
	/// runs.
	/// </summary>
	public static string AnonymousNameGenerated { get; private set; }
	#endregion

	#region V A R I A B L E S   &   P R O P E R T I E S
	private UICheckbox maleCheckbox;
	private UILabel playBLabel;
	#endregion

	#region M O N O  B E H A V I O R
	void Awake()
	{
		maleCheckbox = transform.FindChild("Gender/CheckMale").gameObject.GetComponent<UICheckbox>();
		playBLabel = transform.FindChild("bPlay/Label").gameObject.GetComponent<UILabel>();

		AnonymousNameGenerated = GenerateDummyUserName();

		// Added in Awake and removed in OnDestroy, so the label stays translated even while the
		// menu is disabled.
		Localization.onLanguagesChanged += TranslatePlayButton;
	}

	void OnEnable()
	{
		TranslatePlayButton();

		ToroBarBehaviour.Instance.SetEnable(false);
	}

	void TranslatePlayButton()
	{
		playBLabel.text = Localization.LocalizeMod("JUGAR_ANON", 0, new string[]{AnonymousNameGenerated});
	}

	private void CreateAccountButton()
	{
		Account.instance.GenderSelected = maleCheckbox.isChecked ? "m" : "f";
		// The gender chosen here is stored before the bCreate object is sent to PerpetuousObject's
		// AvanceToSender; if no receiver exists, nothing happens.
		GameObject.Find("PerpetuousObject").SendMessage("AvanceToSender", gameObject.transform.Find("bCreate").gameObject, SendMessageOptions.DontRequireReceiver);
	}

	private void LoginButton()
	{
		GameObject.Find("PerpetuousObject").SendMessage("AvanceToSender", gameObject.transform.Find("bLogin").gameObject, SendMessageOptions.DontRequireReceiver);
	}

	private void AnonymousLogin()
	{
		MenuControllerBehaviour.instance.ShowProgressHud("logging_in");

		string userName = AnonymousNameGenerated;
		int idAffiliate = Config.instance.ID_AFFILIATE;
		string country = GameInfo.instance.GetGameValueAs("country", string.Empty);
		string language = LanguageManager.instance.CurrentLanguage;
		string gender = maleCheckbox.isChecked ? "m" : "f";
		BackendMethods.CreateUserAnonymous(userName,
			idAffiliate,
			country,
			language,
			gender,
			MenuCreateAccountBehaviour.POSTPRO_CREATE_ANONYMOUS,
			(bool okCreate, BackendResponse messageCreate) =>
			{
				// A failed call maps to status -1, so only a successful reply with status 0 logs
				// the guest in; anything else shows the need-connection popup.
				int status = okCreate ? (int)messageCreate.Response["status"] : -1;
				if (status == 0)
				{
					Account.instance.userid = messageCreate.Response["userId"].ToString();
					Account.instance.UserName = userName;
					Account.instance.SetUserValue ("gender", gender);
					StartGameManagerBehaviour.instance.LoginSuccessful();
				}
				else
				{
					MessagePopupPredefined.ShowNeedConnection();
				}
				ProgressHUD.instance.Hide();
			});
	}

	void OnDestroy()
	{
		Localization.onLanguagesChanged -= TranslatePlayButton;
	}
	#endregion

	private static string GenerateDummyUserName()
	{
		string userName = "GuestUser";
		// Next(0, 999) yields 0 to 998, and the number is padded to three digits, so 42 becomes
		// GuestUser042.
		int numericSuffix = new System.Random().Next(0, 999);
		userName += numericSuffix.ToString("000");
		return userName;
	}
}
