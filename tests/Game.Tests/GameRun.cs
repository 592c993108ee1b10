using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// What every test starts from: one backend stand-in for the test run, a fresh engine and empty
	/// PlayerPrefs, and the first scene loaded as the program loads it, pointed at that backend.
	/// </summary>
	public static class GameRun
	{
		static BackendStandIn.BackendServer server;

		public static int BackendPort
		{
			get
			{
				if (server == null)
				{
					string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
					Directory.CreateDirectory(prefs);
					Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", prefs);
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					server = BackendStandIn.BackendServer.Start(port, null);
				}
				return server.Port;
			}
		}

		/// <summary>
		/// Fresh engine and prefs, then the program's first scene. The game's static events are
		/// emptied too, as a new process would have them: the objects of the previous test that
		/// subscribed to them are gone.
		/// </summary>
		public static void Start()
		{
			int port = BackendPort;
			EngineLoop.Reset();
			foreach (Type type in typeof(Account).Assembly.GetTypes())
			{
				// the stand-ins' own hooks (engine, SmartFox) are the tests', not the game's
				if (type.ContainsGenericParameters || (type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace.StartsWith("Sfs2X"))))
					continue;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral)
						field.SetValue(null, null);
				}
			}
			PlayerPrefs.DeleteAll();
			// a paid purchase a test set up and never made does not reach the next test
			com.valravo.CyteTec.Payment.PaymentWay.SetNextPurchasePaid(false);
			ConfigAsset.Instance.Items.Find(i => i.Id == "BackendPort").Value = port.ToString();
			Program.LoadFirstScene();
		}

		/// <summary>The scene's message popup under PopupsRoot, with the children it looks up and a "default" entry.</summary>
		public static MessagePopupBehaviour BuildMessagePopup()
		{
			GameObject host = Under("PopupsRoot", "MessagePopup");
			GameObject popup = Program.Child(host, "Popup");
			popup.AddComponent<WaitingPopupPopupBehaviour>();
			Program.Child(host, "Popup/FrontPanel/Action Button/Label").AddComponent<UILabel>();
			Program.Child(host, "Popup/FrontPanel/Cancel Button/Label").AddComponent<UILabel>();
			Program.Child(host, "Popup/FrontPanel/Warning Label").AddComponent<UILabel>();
			Program.Child(host, "Popup/FrontPanel/Stacktrace Label").AddComponent<UILabel>();
			Program.Child(host, "Popup/FrontPanel/Icon").AddComponent<UITexture>();
			Program.Child(host, "Popup/FrontPanel/UnlockedIcon").AddComponent<UISprite>();
			Program.Child(host, "Popup/FrontPanel/Quit Button");
			Program.Child(host, "Popup/FrontPanel/UnlockedIconBackground");
			Program.Child(host, "Popup/BackPanel/Popup Background");
			popup.SetActive(false);
			MessagePopupBehaviour behaviour = host.AddComponent<MessagePopupBehaviour>();
			MessagePopup entry = new MessagePopup();
			entry.id = "default";
			entry.sound = new SoundConfig();
			behaviour.popups = new List<MessagePopup> { entry };
			host.SetActive(true);
			return behaviour;
		}

		/// <summary>The scene's rewards popup under PopupsRoot, with the children it looks up, and the reward row prefab the scene's assets hold.</summary>
		public static RewardsBehaviour BuildRewardsPopup()
		{
			RegisterRewardRow();
			GameObject host = Under("PopupsRoot", "RewardsPopup");
			Program.Child(host, "Popup/Rewards/Grid").AddComponent<UITablePositioned>();
			Program.Child(host, "Popup/LevelUp/Level/LevelLabel").AddComponent<MultiLabel>();
			Program.Child(host, "Popup/Vip");
			Program.Child(host, "Popup").SetActive(false);
			RewardsBehaviour behaviour = host.AddComponent<RewardsBehaviour>();
			host.SetActive(true);
			return behaviour;
		}

		/// <summary>The reward row prefab the scene's assets hold, as the rewards lists load it.</summary>
		public static void RegisterRewardRow()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject row = Program.Child(prefabs, "Reward");
			Program.Child(row, "Amount").AddComponent<UILabel>();
			Program.Child(row, "Text").AddComponent<UILabel>();
			Program.Child(row, "Icon").AddComponent<UISprite>();
			row.AddComponent<RewardBehaviour>();
			Resources.RegisterPrefab("Reward", row);
		}

		/// <summary>The ad root the menus ask for an interstitial, as the scene holds it.</summary>
		public static void BuildAdRoot()
		{
			GameObject ads = new GameObject("MenuRootAd");
			ads.SetActive(false);
			Program.Child(ads, "Interstitial").AddComponent<AdInterstitial>();
			ads.AddComponent<MenuRootAdBehaviour>();
			ads.SetActive(true);
		}

		/// <summary>The toolbar the menus' OnEnable reaches, with the children its Start finds.</summary>
		public static void BuildToroBar()
		{
			GameObject toroBar = new GameObject("ToroBarRoot");
			toroBar.SetActive(false);
			Program.Child(toroBar, "ToroBar/ToroBarLeft/MiniProfile/AvatarImg").AddComponent<BoxCollider>();
			Program.Child(toroBar, "ToroBar/ToroBarRight/ToroBarRight070/ToroBarButton").AddComponent<UIButtonMessage>();
			toroBar.AddComponent<ToroBarBehaviour>();
			toroBar.SetActive(true);
			// Its Start finds the bar, as it has run before any menu opens in the scene.
			EngineLoop.Step();
		}

		/// <summary>The ticket buying screen under GUIRoot, as MenuBuyingController finds it, each pack's button holding its progid.</summary>
		public static GameObject BuildBuyTicketsMenu()
		{
			Program.Child(GameObject.Find("GUIRoot"), "LabelTime").AddComponent<UILabel>();
			GameObject menu = Under("GUIRoot", "MenuBuyBoletos");
			MenuBuyingController buying = menu.AddComponent<MenuBuyingController>();
			buying.sfsController = GameObject.Find("SFSTrivialManager");
			buying.torosLabel = Program.Child(menu, "Toros");
			buying.torosLabel.AddComponent<UILabel>();
			buying.ticketsAmountLabel = Program.Child(menu, "Tickets");
			buying.ticketsAmountLabel.AddComponent<MultiLabel>();
			Program.Child(menu, "playButton").AddComponent<UIButton>();
			foreach (string progId in GameInfo.instance.GameObjects.GetProgIdsByType("cardstoplay"))
			{
				GameObject card = Program.Child(menu, progId);
				Program.Child(card, "Label").AddComponent<UILabel>();
				SerializableDictionary values = card.AddComponent<SerializableDictionary>();
				values.dictionaryConfig = new List<SerializableDictionary.KeyValuePair> { new SerializableDictionary.KeyValuePair("progid", progId) };
			}
			menu.SetActive(true);
			EngineLoop.RunFrames(2);
			return menu;
		}

		/// <summary>An empty scene object under the root at that path, switched off until the test has built it.</summary>
		public static GameObject Under(string rootPath, string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			go.transform.parent = GameObject.Find(rootPath).transform;
			return go;
		}

		/// <summary>Runs frames until the condition holds; fails the test after the timeout.</summary>
		public static void Until(Func<bool> condition, float seconds = 15f, string what = "condition")
		{
			Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out waiting for " + what);
		}

		public static void UntilConnected()
		{
			Until(() => Backend.instance.state == Backend.BackendState.CONNECTED, 15f, "backend CONNECTED");
		}

		/// <summary>
		/// Starts logged out, creates a guest as the pre-login menu's play button does, and waits
		/// until the player has loaded. Returns the new user id.
		/// </summary>
		public static int StartAsGuest(string userName = "guest")
		{
			StartLoggedOut();
			bool answered = false;
			BackendMethods.CreateUserAnonymous(userName, Config.instance.ID_AFFILIATE, "ES", LanguageManager.instance.CurrentLanguage, "m",
				MenuCreateAccountBehaviour.POSTPRO_CREATE_ANONYMOUS, (bool ok, BackendResponse response) => {
					Assert.True(ok);
					Account.instance.userid = response.Response["userId"].ToString();
					Account.instance.UserName = userName;
					StartGameManagerBehaviour.instance.LoginSuccessful();
					answered = true;
				});
			Until(() => answered, 15f, "guest created");
			Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
			return Account.instance.useridInt;
		}

		/// <summary>
		/// Logs in a registered user as the login menu does, and waits until the player has loaded.
		/// Returns the user id.
		/// </summary>
		public static int LogIn(string userName, string password)
		{
			bool answered = false;
			BackendMethods.DoLoginInn(userName, password, (bool ok, BackendResponse response) => {
				Assert.True(ok);
				Account.instance.userid = ((int)response.Response["userId"]).ToString();
				StartGameManagerBehaviour.instance.LoginSuccessful();
				answered = true;
			});
			Until(() => answered, 15f, "login of " + userName);
			Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
			return Account.instance.useridInt;
		}

		/// <summary>Starts with no saved player and waits for the account machine to settle.</summary>
		public static void StartLoggedOut()
		{
			Start();
			UntilConnected();
			Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_OUT, 15f, "LOGGED_OUT");
		}
	}
}
