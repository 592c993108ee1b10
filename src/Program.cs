using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: what the engine does when it loads the first scene. It creates the bootstrap
/// GameObjects with the game's components and the inspector values they read, then runs the frame
/// loop until Application.Quit or the time limit (seconds) given as the first argument.
/// </summary>
public static class Program
{
	public const string FIRST_SCENE = "MenusScene";

	public static int Main(string[] args)
	{
		float seconds = 0f;
		if (args.Length > 0)
			seconds = float.Parse(args[0], CultureInfo.InvariantCulture);

		Backend.onBackendStateChange += delegate(Backend backend, Backend.BackendState previous) {
			Debug.Log("Backend: " + previous + " -> " + backend.State);
		};
		LoadFirstScene();
		EngineLoop.Step();

		ConfigAsset config = ConfigAsset.Instance;
		Debug.Log(string.Format("Config {0}: backend {1}:{2}, SmartFox {3}:{4}", config.VersionNameDetailed,
			config.GetValue<string>("BackendURL"), config.GetValue<int>("BackendPort"), Config.instance.SERVER_NAME, Config.instance.SERVER_PORT));
		Debug.Log("Catalogue: " + GameInfo.instance.GameObjects.GetIdsByType("level").Count() + " levels, "
			+ GameInfo.instance.GameObjects.GetIdsByType("questioncategory").Count() + " question categories");
		Debug.Log("Account: " + StartGameManagerBehaviour.instance.State);
		StartGameManagerBehaviour.instance.onStateChanged += delegate(StartGameManagerBehaviour.AccountState before, StartGameManagerBehaviour.AccountState after) {
			Debug.Log("Account: " + before + " -> " + after);
		};
		PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().onSFSStateChanged += delegate(SFS sfs, SFS.SFSState previous) {
			Debug.Log("SmartFox: " + previous + " -> " + sfs.State);
		};
		EngineLoop.Run(seconds);
		return 0;
	}

	/// <summary>
	/// Builds the bootstrap objects inactive, sets their inspector values and then activates them,
	/// so every Awake sees the values as it does in the scene.
	/// </summary>
	public static void LoadFirstScene()
	{
		Application.LoadLevel(FIRST_SCENE);
		EngineLoop.Step();

		// The roots the menus hang from, and an empty place for the main menu that the menu
		// controller shows after a login; the menus themselves are the scene's, not built here.
		GameObject guiRoot = new GameObject("GUIRoot");
		GameObject.DontDestroyOnLoad(guiRoot);
		GameObject.DontDestroyOnLoad(new GameObject("PopupsRoot"));
		GameObject mainMenu = new GameObject("MainMenu");
		mainMenu.transform.parent = guiRoot.transform;
		mainMenu.SetActive(false);

		GameObject perpetuous = new GameObject("PerpetuousObject");
		perpetuous.SetActive(false);
		perpetuous.AddComponent<UTaskQueue>().Id = "NotificationsQueue";
		perpetuous.AddComponent<UTaskQueue>().Id = "CheckersQueue";
		perpetuous.AddComponent<PerpetuousObjectBehaviour>();
		perpetuous.AddComponent<LoggingConfig>();
		perpetuous.AddComponent<SFS>();
		perpetuous.AddComponent<BlackListBehaviour>();
		MenuControllerBehaviour menuController = perpetuous.AddComponent<MenuControllerBehaviour>();
		menuController.menusRootPath = "GUIRoot";
		menuController.mainMenuName = "MainMenu";
		menuController.rootPaths = new List<string> { "GUIRoot", "PopupsRoot" };
		NotificationChecker notificationChecker = perpetuous.AddComponent<NotificationChecker>();
		notificationChecker.taskQueueId = "NotificationsQueue";
		notificationChecker.period = 30000;
		TransactionChecker transactionChecker = perpetuous.AddComponent<TransactionChecker>();
		transactionChecker.repetitions = 10;

		GameObject manager = new GameObject("StartGameManager");
		manager.SetActive(false);
		manager.AddComponent<ErrorHandler>();
		manager.AddComponent<ErrorHandlerBingo>();
		manager.AddComponent<StartGameManagerBehaviour>();
		manager.AddComponent<Account>();
		manager.AddComponent<GameInfo>().type_object_avatarcomplement = "avatarcomplement";
		manager.AddComponent<EldeZo>();
		manager.AddComponent<LanguageManager>();
		manager.AddComponent<SFSConnection>();

		GameObject audio = new GameObject("AudioManager");
		audio.SetActive(false);
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioManager>();

		// The HUD and the recommendation popup, which the login reaches, with the children their
		// Awake looks up by path.
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		GameObject.DontDestroyOnLoad(hud);
		Child(hud, "Options/Buttons").AddComponent<UIGrid>();
		Child(hud, "Options/Buttons/0_Settings");
		Child(hud, "Options/Buttons/1_Back");
		Child(hud, "Options/Buttons/2_Home/Background").AddComponent<UISprite>();
		Child(hud, "Options/MainChain");
		Child(hud, "Options/CadenaL");
		Child(hud, "Options/CadenaR");
		hud.AddComponent<HUDBehaviour>();

		GameObject recommendation = new GameObject("PopupRecommendation");
		recommendation.SetActive(false);
		recommendation.transform.parent = GameObject.Find("PopupsRoot").transform;
		Child(recommendation, "Popup/FrontPanel/Tabs/MailTab/Background");
		Child(recommendation, "Popup/FrontPanel/Tabs/MailTab/Checkmark");
		Child(recommendation, "Popup/FrontPanel/Tabs/FacebookTab/Background");
		Child(recommendation, "Popup/FrontPanel/Tabs/FacebookTab/Checkmark");
		foreach (string label in new string[] { "Popup/FrontPanel/ConditionLabel", "Popup/BackPanel/InformationLabel",
			"Popup/FrontPanel/MailInput/InputLabel", "Popup/FrontPanel/Tabs/MailTab/Label", "Popup/FrontPanel/Tabs/FacebookTab/Label",
			"Popup/FrontPanel/MailSendButton/Label", "Popup/FrontPanel/FacebookSendButton/Label" })
			Child(recommendation, label).AddComponent<UILabel>();
		recommendation.AddComponent<PopupRecommendationBehaviour>();

		perpetuous.SetActive(true);
		manager.SetActive(true);
		audio.SetActive(true);
		hud.SetActive(true);
		recommendation.SetActive(true);
	}

	/// <summary>
	/// The object at a path below root, made (empty) where the path does not exist yet.
	/// </summary>
	public static GameObject Child(GameObject root, string path)
	{
		Transform current = root.transform;
		foreach (string name in path.Split('/'))
		{
			Transform next = current.Find(name);
			if (next == null)
			{
				next = new GameObject(name).transform;
				next.parent = current;
			}
			current = next;
		}
		return current.gameObject;
	}
}
