using System;
using System.Collections.Generic;
using System.IO;
using CyteTec.Time;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// Accounts: guest, password and Facebook logins, the player's load and logout, coins, error reports.
	/// </summary>
	public class AccountTests
	{
		[Fact]
		public void GuestFromThePreLoginMenuLoads()
		{
			GameRun.StartLoggedOut();
			BuildLoginPopups();
			GameObject menu = BuildPreLoginMenu();

			menu.SendMessage("AnonymousLogin");

			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
			Assert.True(Account.instance.useridInt > 0);
			Assert.Equal(MenuPreLoginBehaviour.AnonymousNameGenerated, Account.instance.UserName);
			Assert.Equal("m", Account.instance.GetUserValue("gender"));
			Assert.True(Backend.instance.IsAnonymous());
		}

		[Fact]
		public void UserLogsInWithItsPasswordLoadsAndLogsOut()
		{
			GameRun.StartLoggedOut();
			BuildLoginPopups();
			MenuLoginBehaviour menu = BuildLoginMenu("ana", "ana123");

			menu.SendMessage("Login");

			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
			int id = Account.instance.useridInt;
			Assert.Equal("ana", Account.instance.UserName);
			Assert.Equal("ES", Account.instance.GetUserValue("country"));
			Assert.True(Account.instance.IsRegisterBy(RegisterType.inn));
			Assert.Equal(ServerAmount(id, "credits"), Account.instance.Credits);
			Assert.Equal(ServerAmount(id, "trivial_tickets_TriviaFun"), Account.instance.GetUserObjectAmount("trivial_tickets_TriviaFun"));
			Assert.True(GameStats.Instance.Get("logins") >= 1);

			StartGameManagerBehaviour.instance.Logout();

			Assert.Equal(StartGameManagerBehaviour.AccountState.LOGGED_OUT, StartGameManagerBehaviour.instance.State);
			Assert.Null(Account.instance.userid);
			Assert.Equal(string.Empty, Account.instance.UserName);
		}

		[Fact]
		public void SecondLoadOfTheDayIsNotOfferedTheSlotMachine()
		{
			GameRun.StartAsGuest("daily");
			GameRun.Until(() => GameStats.Instance.Get("logins") == 1, 10f, "the login notified");

			// The game starts again the same day with its saved prefs.
			EngineLoop.Reset();
			Program.LoadFirstScene();
			GameObject machine = Under("PopupsRoot", "PopupSlotMachine");
			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "resumed");

			Assert.False(machine.activeSelf);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			GameRun.StartLoggedOut();
			MenuLoginBehaviour menu = BuildLoginMenu("ana", "wrong");

			menu.SendMessage("Login");

			GameObject error = menu.transform.Find("Username/dataIncorrect").gameObject;
			GameRun.Until(() => error.activeSelf, 15f, "the user name marked wrong");
			EngineLoop.RunFrames(5);
			Assert.Equal(StartGameManagerBehaviour.AccountState.LOGGED_OUT, StartGameManagerBehaviour.instance.State);
			Assert.Null(Account.instance.userid);
		}

		[Fact]
		public void FacebookLoginEndsInTheNotAvailablePath()
		{
			GameRun.StartAsGuest("fbguest");
			BuildMessagePopup();
			GameObject button = new GameObject("bFacebook");
			button.AddComponent<FbButtonBehaviour>();

			button.SendMessage("OnClick");

			GameRun.Until(() => MessagePopupBehaviour.instance.IsShown, 10f, "a popup");
			Assert.Equal(MessagePopupPredefined.MESSAGE_CONNECTION_TRIAL, MessagePopupBehaviour.instance.MessageId);
			Assert.False(Account.instance.IsRegisterBy(RegisterType.fb));
			Assert.Equal(0f, GameStats.Instance.Get("facebookLinked"));
		}

		[Fact]
		public void CoinsAreAddedAndSpent()
		{
			int id = GameRun.StartAsGuest("coins");
			int before = Account.instance.Credits;
			Assert.Equal(ServerAmount(id, "credits"), before);
			List<bool> answers = new List<bool>();

			Account.instance.AddCredits(50, delegate(bool ok, int credits) { answers.Add(ok); });
			Account.instance.SubCredits(20, delegate(bool ok, int credits) { answers.Add(ok); });

			Assert.Equal(before + 30, Account.instance.Credits);
			GameRun.Until(() => answers.Count == 2, 10f, "both credit changes answered");
			Assert.Equal(new List<bool> { true, true }, answers);
			Assert.Equal(before + 30, ServerAmount(id, "credits"));
		}

		/// <summary>
		/// A change still in progress when the game stops is retried on the next run; the retry goes to
		/// the user it was made for, not to whoever is logged in then.
		/// </summary>
		[Fact]
		public void CreditChangeCutOffIsRetriedForItsOwnUser()
		{
			int first = GameRun.StartAsGuest("first");
			int firstBefore = ServerAmount(first, "credits");
			Account.instance.AddCredits(30, null);

			// The game stops before the reply, and starts again with its saved prefs.
			EngineLoop.Reset();
			Program.LoadFirstScene();
			StartGameManagerBehaviour.instance.retrySecondsCredits = 600f;
			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "first user resumed");
			StartGameManagerBehaviour.instance.Logout();
			BuildLoginPopups();
			BuildPreLoginMenu().SendMessage("AnonymousLogin");
			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "second user LOGGED_IN");
			int second = Account.instance.useridInt;
			Assert.NotEqual(first, second);
			int secondBefore = ServerAmount(second, "credits");

			// retried now, and again each second while the backend is not connected
			StartGameManagerBehaviour.instance.retrySecondsCredits = 1f;
			StartGameManagerBehaviour.instance.retryInCredits = 0f;

			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			while (ServerAmount(first, "credits") != firstBefore + 60 && watch.Elapsed.TotalSeconds < 20)
				EngineLoop.RunFrames(10);
			Assert.Equal(firstBefore + 60, ServerAmount(first, "credits"));
			Assert.Equal(secondBefore, ServerAmount(second, "credits"));
		}

		/// <summary>
		/// Unix times, from a UTC date, from a summer date in local time and from the clock, whatever
		/// the machine's zone and its daylight saving time.
		/// </summary>
		[Fact]
		public void DatesBecomeUnixTimes()
		{
			Assert.Equal(10L, TimeUtil.DateTimeToUnixTimestamp(new DateTime(1970, 1, 1, 0, 0, 10, DateTimeKind.Utc)));
			Assert.Equal(1719835200L, TimeUtil.DateTimeToUnixTimestamp(new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc).ToLocalTime()));
			long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			long now = TimeUtil.CurrentTimeMillis();
			Assert.InRange(now, before, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
		}

		[Fact]
		public void ErrorReportReachesTheServer()
		{
			int id = GameRun.StartAsGuest("reporter");
			StringWriter log = new StringWriter();
			TextWriter console = System.Console.Out;
			System.Console.SetOut(log);
			try
			{
				Debug.LogError("report me");
				GameRun.Until(() => ReportLine(log.ToString()) != null, 10f, "the report answered");
			}
			finally
			{
				System.Console.SetOut(console);
			}
			string line = ReportLine(log.ToString());
			Assert.Contains("userId=" + id + "&", line);
			Assert.Contains("=>{\"result\":true", line);
		}

		/// <summary>The backend's log line of the report of "report me" and its reply.</summary>
		static string ReportLine(string log)
		{
			foreach (string line in log.Split('\n'))
			{
				if (line.Contains("action=Report") && line.Contains("text=report+me") && line.Contains("=>"))
					return line;
			}
			return null;
		}

		/// <summary>The amount of an object the server holds for a user, through the game's own call.</summary>
		internal static int ServerAmount(int userId, string progId)
		{
			int amount = int.MinValue;
			bool answered = false;
			BackendMethods3.GetEntityObjects(userId, progId, delegate(bool ok, BackendResponse response) {
				if (ok)
					amount = (int)((Dictionary<string, object>)((List<object>)response.Response["objects"])[0])["amount"];
				answered = true;
			});
			GameRun.Until(() => answered, 10f, "GetEntityObjects");
			return amount;
		}

		/// <summary>The rewards and message popups the scene holds, which the main menu shown on login closes.</summary>
		static void BuildLoginPopups()
		{
			BuildRewardsPopup();
			BuildMessagePopup();
		}

		/// <summary>The scene's pre-login menu under GUIRoot: the gender check box and the play button's label.</summary>
		static GameObject BuildPreLoginMenu()
		{
			GameObject menu = Under("GUIRoot", "MenuPrelogin");
			Child(menu, "Gender/CheckMale").AddComponent<UICheckbox>();
			Child(menu, "bPlay/Label").AddComponent<UILabel>();
			menu.AddComponent<MenuPreLoginBehaviour>();
			menu.SetActive(true);
			return menu;
		}

		/// <summary>The scene's login menu under GUIRoot, shown, with the fields filled in.</summary>
		static MenuLoginBehaviour BuildLoginMenu(string userName, string password)
		{
			GameObject menu = Under("GUIRoot", "MenuLogin");
			Child(menu, "Username/dataIncorrect");
			Child(menu, "Password/dataIncorrect");
			Child(menu, "bFacebook/fbError/Label").AddComponent<UILabel>();
			UIInput user = menu.transform.Find("Username").gameObject.AddComponent<UIInput>();
			UIInput pass = menu.transform.Find("Password").gameObject.AddComponent<UIInput>();
			MenuLoginBehaviour login = menu.AddComponent<MenuLoginBehaviour>();
			menu.SetActive(true);
			user.text = userName;
			pass.text = password;
			return login;
		}
	}
}
