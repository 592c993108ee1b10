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

		// The roots the menus hang from; the menus themselves are the scene's, not built here.
		GameObject.DontDestroyOnLoad(new GameObject("MenusRoot"));
		GameObject.DontDestroyOnLoad(new GameObject("PopupsRoot"));

		GameObject perpetuous = new GameObject("PerpetuousObject");
		perpetuous.SetActive(false);
		perpetuous.AddComponent<UTaskQueue>().Id = "NotificationsQueue";
		perpetuous.AddComponent<UTaskQueue>().Id = "CheckersQueue";
		perpetuous.AddComponent<PerpetuousObjectBehaviour>();
		perpetuous.AddComponent<LoggingConfig>();
		perpetuous.AddComponent<SFS>();
		MenuControllerBehaviour menuController = perpetuous.AddComponent<MenuControllerBehaviour>();
		menuController.menusRootPath = "MenusRoot";
		menuController.mainMenuName = "MainMenu";
		menuController.rootPaths = new List<string> { "MenusRoot", "PopupsRoot" };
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
		manager.AddComponent<WaitingPopUpBehaviour>();
		manager.AddComponent<ProgressHUD>();
		manager.AddComponent<SFSConnection>();

		perpetuous.SetActive(true);
		manager.SetActive(true);
	}
}
