using System;
using System.Collections.Generic;
using System.Globalization;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// The gameplay scene: a quick round played through TrivialQuickRoundController, ResponsesManager
	/// and SFSController in a room of the SmartFox stand-in, with the test playing the room
	/// extension's part (it sees every extension call and sends the server's responses).
	/// </summary>
	public class GameplayTests
	{
		const string EASY = "questionlevel_easy_TriviaFun";

		// StartGame draws a question of the room's level, each answer is counted and
		// reported with game_status (time of right answers summed), the easter egg failed counts a
		// miss on the question shown, and the server's endRound reaches FinalRound with the results
		// and the XP.
		[Fact]
		public void QuickRoundIsPlayedAndEndRoundReachesTheResults()
		{
			List<KeyValuePair<string, ISFSObject>> calls = new List<KeyValuePair<string, ISFSObject>>();
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				calls.Add(new KeyValuePair<string, ISFSObject>(cmd, p));
			};
			RoomExtension.onRequest += watch;
			try
			{
				string room = JoinQuickRoom("quickplayer");
				GameObject playing = BuildGameplayScene(false);
				ResponsesManager responses = playing.GetComponent<ResponsesManager>();
				TrivialQuickRoundController quick = playing.GetComponent<TrivialQuickRoundController>();

				quick.enabled = true;
				quick.StartGame();
				Question first = responses.GetActualQuestion();
				Assert.Equal(1, first.GetBitLevel());
				Assert.Equal("game_status", calls[calls.Count - 1].Key);

				EngineLoop.RunUntil(() => false, 0.3f);
				Answer(playing, first.GetCorrectPos());
				Assert.Equal(1, Sum(responses.counterSuceed));
				Assert.True(quick.timeUsedForSuceeds >= 0.3f);
				SFSObject status = (SFSObject)calls[calls.Count - 1].Value;
				Assert.Equal("game_status", calls[calls.Count - 1].Key);
				Assert.Equal(quick.timeUsedForSuceeds, status.GetFloat("time_response"));
				Assert.Equal(1, Sum(status.GetIntArray("_suceed")));

				GameRun.Until(() => responses.GetActualQuestion() != first, 5f, "next question");
				Question second = responses.GetActualQuestion();
				Answer(playing, second.GetCorrectPos() % 4 + 1);
				Assert.Equal(1, Sum(responses.counterFailed));
				Assert.Equal(1, Sum(((SFSObject)calls[calls.Count - 1].Value).GetIntArray("_failed")));

				GameRun.Until(() => responses.GetActualQuestion() != second, 5f, "third question");
				GameObject egg = Child(playing, "EasterEgg");
				egg.AddComponent<EasterEgg>();
				egg.SetActive(true);
				egg.SendMessage("Fail");
				Assert.Equal(2, Sum(responses.counterFailed));

				SFSObject end = new SFSObject();
				end.PutUtfStringArray("nicks", new string[] { "quickplayer", "other" });
				end.PutIntArray("rights", new int[] { 1, 0 });
				end.PutIntArray("fails", new int[] { 1, 2 });
				RoomExtension.Send("endRound", end, room);
				GameRun.Until(() => GameObject.Find("labelPlayer1") != null, 5f, "results shown");
				Assert.Equal("1 - quickplayer", GameObject.Find("labelPlayer1").GetComponent<UILabel>().text);
				Assert.Equal("1", GameObject.Find("labelSuceed1").GetComponent<UILabel>().text);
				Assert.Equal("2", GameObject.Find("labelFail2").GetComponent<UILabel>().text);
				// 5 for the easy right answer, 25 for first place in an easy room.
				Assert.Equal(30, GameObject.Find("SFSTrivialManager").GetComponent<PointReward>().GetXP());
				// SaveXP asks the endgame rewards with that XP plus the bonus of the right answer (1).
				GameRun.Until(() => Account.instance.GetUserObjectAmount("experience_TriviaFun", 0) == 31, 10f, "endgame XP dealt");
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		// The classic game's menu, opened from a competition by a player with no team, makes a
		// classic room (level, skin, 4 players) that a second player's menu joins; the skin dresses
		// the players' panels; in it the player rolls (the question comes back through the room),
		// two right answers each finish the turn (turn finishturn) and unlock the clue, the clue
		// hides a wrong answer and is reported to the backend (NotifyObjectUse3), a wrong answer
		// passes the turn (turn turnpass), the server's endRound reaches FinalRound's results and
		// rewards, and leaving the game goes back to the lobby.
		[Fact]
		public void ClassicTurnWithClueEndsInTheRewardsAndLeavesToTheLobby()
		{
			List<KeyValuePair<string, ISFSObject>> calls = new List<KeyValuePair<string, ISFSObject>>();
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				calls.Add(new KeyValuePair<string, ISFSObject>(cmd, p));
			};
			RoomExtension.onRequest += watch;
			Config.instance.configureGamePlay["competition"] = "true";
			try
			{
				string room = ClassicRoomFromTheMenu("classicplayer");
				SFS rival = SmartFoxTests.SecondPlayer(SmartFoxTests.CreateUser("rival"), "rival");
				BuildOnlineMenu(rival.gameObject, rival).CreateOrJoin();
				GameRun.Until(() => rival.room != null && rival.room.Name == room, 10f, "rival in the room the menu made");
				Assert.Equal(2, rival.room.UserCount);
				Assert.Equal(8, rival.room.MaxUsers);
				Assert.Equal("Skin1_TriviaFun", ((Sfs2X.Entities.Variables.UserVariable)rival.room.GetVariable("skin")).GetStringValue());
				Assert.Contains(calls, c => c.Key == "setVaraiblesToGlobalRequest");
				UntilInTheGameScene();
				Account.instance.SetUserObjectAmount(50, AddOnBackend(50, 3));
				GameObject playing = BuildGameplayScene(true);
				ResponsesManager responses = playing.GetComponent<ResponsesManager>();
				ClassicTrivial classic = playing.GetComponent<ClassicTrivial>();
				// The skin's texture for the panel at the top is the third player's.
				Assert.Same(GameObject.Find("Skin1").GetComponent<SerializableTextureDictionary>().Dictionary["TopPanelPlayerOver"],
					GameObject.Find("panelPlayer3/backGroundClassicTexture").GetComponent<UITexture>().mainTexture);

				UntilMyFirstRoll(classic, room, "classicplayer");
				EngineLoop.RunFrames(2);

				for (int i = 0; i < 3; i++)
				{
					Question before = responses.GetActualQuestion();
					playing.SendMessage("TiraDado");
					GameRun.Until(() => responses.GetActualQuestion() != before, 5f, "rolled question back from the room");
					Assert.Equal(1, responses.GetActualQuestion().GetBitLevel());
					if (i < 2)
					{
						Answer(playing, responses.GetActualQuestion().GetCorrectPos());
						Assert.Equal(responses.GetActualQuestion().GetCorrectPos(), ((SFSObject)calls.FindLast(c => c.Key == "turn").Value).GetInt("finishturn"));
						Assert.Equal(ClassicTrivial.status.dicing, classic.state);
					}
				}
				playing.SendMessage("Clue");
				int correct = responses.GetActualQuestion().GetCorrectPos();
				int hidden = 0;
				for (int slot = 1; slot <= 4; slot++)
				{
					if (GameObject.Find("response" + slot) == null)
						hidden = slot;
				}
				Assert.NotEqual(0, hidden);
				Assert.NotEqual(correct, hidden);
				GameRun.Until(() => Account.instance.GetUserObjectAmount(50) == 2, 10f, "clue use reported");
				int wrong = 1;
				while (wrong == correct || wrong == hidden)
					wrong++;
				Answer(playing, wrong);
				Assert.True(((SFSObject)calls.FindLast(c => c.Key == "turn").Value).ContainsKey("turnpass"));
				Assert.Equal(ClassicTrivial.status.waitingTurn, classic.state);

				SFSObject end = new SFSObject();
				end.PutUtfStringArray("nicks", new string[] { "classicplayer", "rival" });
				end.PutIntArray("rights", new int[] { 2, 1 });
				end.PutIntArray("fails", new int[] { 1, 2 });
				end.PutIntArray("statues", new int[] { 0, 0 });
				RoomExtension.Send("endRound", end, room);
				GameRun.Until(() => GameObject.Find("labelFigure1") != null, 5f, "classic results shown");
				Assert.Equal("1 - classicplayer", GameObject.Find("labelPlayer1").GetComponent<UILabel>().text);
				Assert.Equal("2", GameObject.Find("labelSuceed1").GetComponent<UILabel>().text);
				// 5 for each easy right answer, 150 for first place in an easy classic room.
				PointReward reward = GameObject.Find("SFSTrivialManager").GetComponent<PointReward>();
				Assert.Equal(160, reward.GetXP());
				// The endgame rewards add the speed bonus of the right answers (1 each under 5 s).
				GameRun.Until(() => Account.instance.GetUserObjectAmount("experience_TriviaFun", 0) == 160 + reward.GetBonusA(), 10f, "endgame XP dealt");
				GameRun.Until(() => GameObject.Find("MenuEndGameClassic/ForegroundPanel/Rewards").transform.childCount > 0, 5f, "rewards shown");

				BuildMessagePopup();
				new GameObject("HUDGameplay").AddComponent<HUDGameplayBehaviour>().GoBack();
				MessagePopupBehaviour.instance.Cancel();
				SFS sfs = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
				GameRun.Until(() => sfs.State == SFS.SFSState.JOINED && sfs.room.Name == sfs.lobbyName, 10f, "back in the lobby");
			}
			finally
			{
				RoomExtension.onRequest -= watch;
				Config.instance.configureGamePlay.Remove("competition");
			}
		}

		// The same question sent twice by the server shows its right answer in the right slot
		// both times: decoding leaves the stored question as it was.
		[Fact]
		public void SameQuestionFromTheServerTwiceKeepsTheRightAnswer()
		{
			string room = JoinQuickRoom("decodeplayer");
			GameObject playing = BuildGameplayScene(false);
			Dictionary<string, object> texts = ResponseTexts();
			SFSObject set = GeographyQuestionSet();

			for (int i = 0; i < 2; i++)
			{
				RoomExtension.Send("questionSet", set, room);
				EngineLoop.RunFrames(3);
				Question q = playing.GetComponent<ResponsesManager>().GetActualQuestion();
				Assert.Equal("q_geo_easy_1", q.GetName());
				Assert.Equal(texts["q_geo_easy_1_r1"], q.GetAnswers()[q.GetCorrectPos() - 1]);
				Assert.Equal(texts["q_geo_easy_1_r1"], GameObject.Find("response2").transform.Find("Label").GetComponent<UILabel>().text);
			}
		}

		// A player without tickets stays on the buying screen; with a ticket EnterToWait
		// shows the waiting screen and asks the room extension for the countdown (readyRequest wait);
		// leaving the waiting screen goes back to the buying screen and tells the room extension.
		[Fact]
		public void TicketEntersTheWaitingScreenAndAsksTheCountdown()
		{
			List<KeyValuePair<string, ISFSObject>> calls = new List<KeyValuePair<string, ISFSObject>>();
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				calls.Add(new KeyValuePair<string, ISFSObject>(cmd, p));
			};
			RoomExtension.onRequest += watch;
			try
			{
				JoinQuickRoom("ticketplayer");
				BuildGameplayScene(false);
				GameObject waiting = GameObject.Find("GUIRoot/MenuWaitingScreen");
				GameObject menu = BuildBuyTicketsMenu();
				waiting.SetActive(false);
				MenuBuyingController buying = menu.GetComponent<MenuBuyingController>();

				// The signed-in reward's tickets, all used up first (as UseTicket leaves the account).
				int tickets = buying.Tickets;
				Assert.True(tickets > 0);
				Account.instance.SetUserObjectAmount("trivial_tickets_TriviaFun", 0);
				Assert.Equal(-1, buying.EnterToWait(null));
				Assert.False(waiting.activeSelf);
				Assert.DoesNotContain(calls, c => c.Key == "readyRequest");

				Account.instance.SetUserObjectAmount("trivial_tickets_TriviaFun", tickets);
				Assert.Equal(0, buying.EnterToWait(null));
				Assert.True(waiting.activeSelf);
				Assert.False(menu.activeSelf);
				Assert.True(waiting.GetComponent<WaitingScreenController>().GetInWaitingScreen());
				KeyValuePair<string, ISFSObject> ready = calls.Find(c => c.Key == "readyRequest");
				Assert.NotNull(ready.Value);
				Assert.True(((SFSObject)ready.Value).GetBool("wait"));

				// The buying screen it goes back to, as the scene sets it.
				waiting.GetComponent<WaitingScreenController>().menuBuy = menu;
				waiting.GetComponent<WaitingScreenController>().ExitScreen(null);
				EngineLoop.RunFrames(2);
				Assert.False(waiting.activeSelf);
				Assert.True(menu.activeSelf);
				Assert.False(((SFSObject)calls.FindLast(c => c.Key == "readyRequest").Value).GetBool("wait"));
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		// The server starts a quick round of five (participants with turns 0 to 4) and the game
		// starts with no error; a bot of the room, tuned to answer right every time, reports its
		// first answer to its own question as right, whatever the player's question is (here one
		// the server sets, whose right answer is the second).
		[Fact]
		public void QuickRoundOfFiveStartsAndItsBotAnswersItsOwnQuestionRight()
		{
			List<SFSObject> botStatus = new List<SFSObject>();
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				if (cmd == "game_status" && user.EndsWith("_BOT"))
					botStatus.Add((SFSObject)p);
			};
			RoomExtension.onRequest += watch;
			try
			{
				string room = JoinQuickRoom("fiveplayer");
				GameObject playing = BuildGameplayScene(false);
				ResponsesManager responses = playing.GetComponent<ResponsesManager>();
				TrivialQuickRoundController quick = playing.GetComponent<TrivialQuickRoundController>();
				RegisterBot();
				List<string> errors = new List<string>();
				Application.RegisterLogCallback((string message, string stackTrace, LogType type) => {
					if (type == LogType.Exception)
						errors.Add(message);
				});

				// The host makes a bot of a backend player, as the waiting room does.
				int botId = SmartFoxTests.CreateUser("quickbot");
				Dictionary<string, object> data = null;
				BackendMethods.GetUserInfo(botId.ToString(), Config.instance.CONCRETE_GAME_NAME, EldeZo.instance.AppId, (bool ok, BackendResponse r) => { data = r.Response["datos"] as Dictionary<string, object>; });
				GameRun.Until(() => data != null, 10f, "the bot's player");
				GameObject.Find("SFSTrivialManager").GetComponent<SFSController>().CreateBot(botId.ToString(), data);
				Sfs2X.Entities.Room quickRoom = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().room;
				GameRun.Until(() => quickRoom.UserCount == 2 && botStatus.Count > 0, 10f, "bot in the room");
				// Tuned to answer right every time, whichever way of drawing its accuracy it took.
				IABot bot = GameObject.Find("quickbot_BOT").GetComponent<IABot>();
				bot.staticRatio = 100f;
				bot.desviation = 1f;

				SFSObject start = new SFSObject();
				start.PutUtfString("startgame", Guid.NewGuid().ToString());
				RoomExtension.Send("startgame", start, room);
				SFSObject participants = new SFSObject();
				participants.PutIntArray("turns", new int[] { 0, 1, 2, 3, 4 });
				participants.PutUtfStringArray("nicks", new string[] { "fiveplayer", "quickbot", "third", "fourth", "fifth" });
				participants.PutUtfStringArray("avatars", new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
				RoomExtension.Send("participants", participants, room);
				GameRun.Until(() => quick.state == TrivialQuickRoundController.status.answering, 5f, "quick round started");
				EngineLoop.RunFrames(2);
				Assert.Empty(errors);

				Question drawn = responses.GetActualQuestion();
				RoomExtension.Send("questionSet", GeographyQuestionSet(), room);
				GameRun.Until(() => responses.GetActualQuestion() != drawn, 5f, "the server's question");
				Predicate<SFSObject> answered = s => Sum(s.GetIntArray("_suceed")) + Sum(s.GetIntArray("_failed")) > 0;
				GameRun.Until(() => botStatus.Exists(answered), 15f, "the bot's first answer");
				Assert.Equal(1, Sum(botStatus.Find(answered).GetIntArray("_suceed")));
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		// In a classic room's waiting screen each player the server lists shows its nick; when a
		// player listed before the local one leaves, clicking the local player's row still asks for
		// the local player's own colour.
		[Fact]
		public void ClassicWaitingRoomNamesThePlayersAndKeepsMyColourWhenOneBeforeMeLeaves()
		{
			List<KeyValuePair<string, ISFSObject>> calls = new List<KeyValuePair<string, ISFSObject>>();
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				calls.Add(new KeyValuePair<string, ISFSObject>(cmd, p));
			};
			RoomExtension.onRequest += watch;
			try
			{
				string room = ClassicRoomFromTheMenu("colourplayer");
				UntilInTheGameScene();
				BuildGameplayScene(true);
				RegisterPlayerRow();
				Assert.Equal(0, BuildBuyTicketsMenu().GetComponent<MenuBuyingController>().EnterToWait(null));

				string[] nicks = { "first", "colourplayer", "third" };
				string[] colours = { "FFFF0000", "FF00FF00", "FF0000FF" };
				for (int i = 0; i < nicks.Length; i++)
				{
					SFSObject ready = new SFSObject();
					ready.PutBool("waitStatus", true);
					ready.PutUtfString("nickName", nicks[i]);
					ready.PutUtfString("color", colours[i]);
					ready.PutUtfString("avatar", string.Empty);
					ready.PutInt("turn", i);
					ready.PutUtfString("country", "ES");
					ready.PutInt("userXP", 0);
					RoomExtension.Send("addPlayer", ready, room);
				}
				Transform table = GameObject.Find("MenuWaitingScreen/tablePlayers").transform;
				GameRun.Until(() => table.childCount == 3, 5f, "three players listed");
				for (int i = 0; i < nicks.Length; i++)
					Assert.Equal(nicks[i], table.GetChild(i).Find("nickLabel").GetComponent<UILabel>().text);

				SFSObject leaves = new SFSObject();
				leaves.PutBool("waitStatus", false);
				leaves.PutUtfString("nickName", "first");
				RoomExtension.Send("addPlayer", leaves, room);
				GameRun.Until(() => table.childCount == 2, 5f, "first player gone");
				GameObject.Find("MenuWaitingScreen").SendMessage("ClickOnMyColor");
				Assert.Equal("FF00FF00", ((SFSObject)calls.FindLast(c => c.Key == "colors" && ((SFSObject)c.Value).ContainsKey("changeColor")).Value).GetUtfString("changeColor"));
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		// A player who opens the rainbow while waiting for the turn and lets the category choice
		// run out once the turn has come gets the dice rolled: a question comes as the choice closes.
		[Fact]
		public void RainbowLeftToRunOutRollsTheDice()
		{
			string room = ClassicRoomFromTheMenu("rainbowplayer");
			UntilInTheGameScene();
			// The experience of the rainbow's level, and one rainbow.
			Account.instance.SetUserObjectAmount("experience_TriviaFun", AddOnBackend(2, 600));
			Account.instance.SetUserObjectAmount(53, AddOnBackend(53, 1));
			GameObject playing = BuildGameplayScene(true);
			ResponsesManager responses = playing.GetComponent<ResponsesManager>();
			ClassicTrivial classic = playing.GetComponent<ClassicTrivial>();
			UntilMyFirstRoll(classic, room, "rainbowplayer");
			EngineLoop.RunFrames(2);

			// Two right answers unlock the power-ups, a wrong one passes the turn.
			for (int i = 0; i < 3; i++)
			{
				Question before = responses.GetActualQuestion();
				playing.SendMessage("TiraDado");
				GameRun.Until(() => responses.GetActualQuestion() != before, 5f, "rolled question");
				int correct = responses.GetActualQuestion().GetCorrectPos();
				Answer(playing, i < 2 ? correct : correct % 4 + 1);
			}
			// The category choice opened during the other player's turn, which comes back a second
			// later.
			Assert.Equal(ClassicTrivial.status.waitingTurn, classic.state);
			playing.SendMessage("OpenRainbow");
			GameObject rainbow = GameObject.Find("PopUpRainbow");
			Assert.NotNull(rainbow);
			EngineLoop.RunUntil(() => false, 1f);
			Question waited = responses.GetActualQuestion();
			SFSObject myTurn = new SFSObject();
			myTurn.PutInt("turn", 0);
			RoomExtension.Send("newTurn", myTurn, room);
			GameRun.Until(() => classic.state == ClassicTrivial.status.dicing, 5f, "my turn");
			GameRun.Until(() => !rainbow.activeSelf, 8f, "category choice run out");
			GameRun.Until(() => responses.GetActualQuestion() != waited, 2f, "rolled question");
			Assert.Equal(ClassicTrivial.status.answering, classic.state);
		}

		// On a device whose culture writes decimals with a comma, the end of a registered player's
		// game can still show the recommendation popup (it shows on a random share of the games).
		[Fact]
		public void EndOfGameRecommendationShowsOnACommaDecimalDevice()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("es-ES");
			try
			{
				GameRun.StartLoggedOut();
				GameRun.LogIn("bruno", "bruno123");
				GameObject popup = GameObject.Find("PopupsRoot/PopupRecommendation").transform.Find("Popup").gameObject;
				// Hidden until shown, as the scene holds it.
				popup.SetActive(false);
				for (int i = 0; i < 20 && !popup.activeSelf; i++)
				{
					PopupRecommendationBehaviour.instance.CheckRecommendationEndGame();
					EngineLoop.RunFrames(2);
				}
				Assert.True(popup.activeSelf);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		static int Sum(int[] values)
		{
			int total = 0;
			foreach (int v in values)
				total += v;
			return total;
		}

		/// <summary>Adds an amount of an object to the player on the backend, as a purchase does; returns the new total.</summary>
		static int AddOnBackend(int objectId, int amount)
		{
			int total = -1;
			BackendMethods3.NotifyObjectAction(new BackendObjectDefinition(objectId), ConsecutionMotiveV3.buy, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, amount, ObjectAction3.add, (bool ok, BackendResponse r) => { total = (int)r.Response["total"]; });
			GameRun.Until(() => total >= 0, 10f, "object added on the backend");
			return total;
		}

		/// <summary>The bot prefab the host loads, as the scene's assets hold it.</summary>
		static void RegisterBot()
		{
			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			Child(prefabs, "TrivialBot").AddComponent<IABot>();
			Resources.RegisterPrefab("GamePlay/TrivialBot", prefabs.transform.Find("TrivialBot").gameObject);
		}

		/// <summary>The waiting screen's player row prefab, as the scene's assets hold it.</summary>
		static void RegisterPlayerRow()
		{
			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			GameObject row = Child(prefabs, "playerWaitingScreen");
			Child(row, "backGroundAvatar").AddComponent<UISprite>();
			Child(row, "nickLabel").AddComponent<UILabel>();
			Child(row, "avatar").AddComponent<UITexture>().gameObject.AddComponent<Texture2DCached>();
			row.AddComponent<UIButtonMessage>();
			row.AddComponent<BoxCollider>();
			row.AddComponent<PlayerWaitingScreenBehaviour>();
			Resources.RegisterPrefab("playerWaitingScreen", row);
		}

		/// <summary>The server's questionSet of an easy geography question whose right answer is the second.</summary>
		static SFSObject GeographyQuestionSet()
		{
			SFSObject set = new SFSObject();
			set.PutUtfString("question", "{\"name\":\"q_geo_easy_1\",\"answers\":\"1|0|2|3\",\"valid_response\":\"2\",\"category\":\"questioncategory_geography_TriviaFun\",\"level\":\"" + EASY + "\"}");
			return set;
		}

		static Dictionary<string, object> ResponseTexts()
		{
			TextAsset txt = Resources.Load(LanguageManager.instance.CurrentLanguage + "QuestionsAndResponses", typeof(TextAsset)) as TextAsset;
			List<object> all = MiniJSON.JsonDecode(txt.text) as List<object>;
			Dictionary<string, object> texts = new Dictionary<string, object>();
			foreach (object o in (List<object>)all[1])
			{
				Dictionary<string, object> r = (Dictionary<string, object>)o;
				texts[(string)r["progid"]] = r["description"];
			}
			return texts;
		}

		/// <summary>An answer button as the scene holds it, clicked through its SendMessage.</summary>
		static void Answer(GameObject playing, int slot)
		{
			GameObject button = new GameObject("answerButton" + slot);
			SerializableDictionary dictionary = button.AddComponent<SerializableDictionary>();
			dictionary.dictionaryConfig.Add(new SerializableDictionary.KeyValuePair("response", slot.ToString()));
			EngineLoop.RunFrames(2);
			playing.SendMessage("GetResponse", button);
		}

		/// <summary>A guest logged in to SmartFox creates a quick room as QuickRoundPopup.Create does.</summary>
		static string JoinQuickRoom(string userName)
		{
			GameRun.StartAsGuest(userName);
			SFS sfs = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "SmartFox lobby");
			string name = "Mesa rapida de " + userName;
			Dictionary<string, object> vars = new Dictionary<string, object>();
			vars.Add("level", EASY);
			vars.Add("tipo_trivial", "TrivialQuickRoundOnline");
			vars.Add("owner", Account.instance.userid);
			vars.Add("isActive", true);
			vars.Add("guid", string.Empty);
			vars.Add("disconnectedPlayers", string.Empty);
			sfs.maxPlayers = 16;
			bool joined = false;
			sfs.CreateGame(name, vars, ok => { joined = ok; });
			GameRun.Until(() => joined && sfs.room.Name == name, 10f, "quick room joined");
			return name;
		}

		/// <summary>
		/// The gameplay scene under GUIRoot (the quick-round part, the dice popup and the waiting
		/// screen, plus the classic panels, dice, skin and end screen when classic); it is switched on
		/// at once so the manager wakes first and the others find it, as in the scene.
		/// </summary>
		static GameObject BuildGameplayScene(bool classicMode)
		{
			GameObject guiRoot = GameObject.Find("GUIRoot");
			guiRoot.SetActive(false);

			GameObject manager = Child(guiRoot, "SFSTrivialManager");
			GameObject playing = Child(guiRoot, "MenuPlayingScreen");
			GameObject endClassic = Child(guiRoot, "MenuEndGameClassic");
			endClassic.SetActive(false);
			GameObject endQuick = Child(guiRoot, "MenuEndGameQuick");
			endQuick.SetActive(false);

			SFSController controller = manager.AddComponent<SFSController>();
			controller.endGameClassic = endClassic;
			controller.endGameQuick = endQuick;
			controller.responseManager = playing;
			manager.AddComponent<PointReward>();

			Child(playing, "score");
			Child(playing, "nPosLabel").AddComponent<UILabel>();
			Child(playing, "messageInGame/messageBorder").AddComponent<UISprite>();
			Child(playing, "question/borderQuestion").AddComponent<UISprite>();
			Child(playing, "textQuestion").AddComponent<UILabel>();
			Child(playing, "titleQuestion").AddComponent<UILabel>().gameObject.AddComponent<MultiLabel>();
			for (int i = 1; i <= 4; i++)
			{
				Child(playing, "response" + i + "/Label").AddComponent<UILabel>();
				Child(playing, "response" + i + "/Background").AddComponent<UISprite>();
				Child(playing, "response" + i + "/BackgroundLetter").AddComponent<UISprite>();
			}
			GameObject category = Child(playing, "categoryImage");
			Child(category, "sprite").AddComponent<UISprite>();
			Child(category, "texture").AddComponent<UITexture>().gameObject.AddComponent<Texture2DCached>();
			category.AddComponent<SpriteOrTexture>();
			foreach (string slot in new string[] { "clueButton", "doubleClueButton", "spyPowerUp", "activateRainbow", "buttonClue", "buttonDoubleClue", "buttonSpy", "rainbowInfo" })
			{
				GameObject s = Child(playing, slot);
				Child(s, "counterNumber").AddComponent<UILabel>();
				Child(s, "Background").AddComponent<UISprite>();
				Child(s, "Locker");
				s.AddComponent<PowerUpElementInfo>();
			}
			playing.AddComponent<GamePlayAudio>();
			playing.AddComponent<RandomQuestion>();
			ClassicTrivial classic = playing.AddComponent<ClassicTrivial>();
			classic.sfsController = manager;
			classic.enabled = false;
			TrivialQuickRoundController quick = playing.AddComponent<TrivialQuickRoundController>();
			quick.sfsController = manager;
			quick.gameEndScreen = endQuick;
			quick.enabled = false;
			playing.AddComponent<ResponsesManager>().sfsController = manager;

			for (int i = 1; i <= 8; i++)
			{
				Child(endQuick, "labelsFail/labelFail" + i).AddComponent<UILabel>();
				Child(endQuick, "labelsNames/labelPlayer" + i).AddComponent<UILabel>();
				Child(endQuick, "labelsSuceed/labelSuceed" + i).AddComponent<UILabel>();
			}
			foreach (string label in new string[] { "labelTimeRemain", "labelTextTimeRemain", "labelFails2", "labelSuceed2" })
				Child(endQuick, "labelsOthers/" + label).AddComponent<UILabel>();
			Child(endQuick, "ForegroundPanel/Rewards").AddComponent<UITablePositioned>();
			FinalRound final = endQuick.AddComponent<FinalRound>();
			final.gameplayController = playing;
			final.endSound = new SoundConfig();
			if (classicMode)
			{
				BuildClassicParts(guiRoot, playing, endClassic);
			}
			else
			{
				Child(guiRoot, "PopUpDicingScreen").AddComponent<popupDicingBehaviour>();
				BuildWaitingScreen(guiRoot);
			}

			guiRoot.SetActive(true);
			EngineLoop.RunFrames(2);
			return playing;
		}

		/// <summary>
		/// What ClassicTrivial, SkinLoader and SFSController find in a classic scene: the four player
		/// panels, the dice popup, spy and rainbow popups, the skin and its prefab, the end-game
		/// animations and the classic results screen, and the ad root the first scene
		/// lacks; the prefabs the code loads (figures, rainbow tiles, skin, reward row) are registered.
		/// </summary>
		static void BuildClassicParts(GameObject guiRoot, GameObject playing, GameObject endClassic)
		{
			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			GameObject picture = Child(prefabs, "SpriteOrTexture");
			Child(picture, "sprite").AddComponent<UISprite>();
			Child(picture, "texture").AddComponent<UITexture>().gameObject.AddComponent<Texture2DCached>();
			picture.AddComponent<SpriteOrTexture>();
			Resources.RegisterPrefab("SpriteOrTexture", picture);
			GameObject rainbow = Child(prefabs, "RainwbowCategory");
			Child(rainbow, "spriteCat").AddComponent<UISprite>();
			Child(rainbow, "textureCat").AddComponent<UITexture>().gameObject.AddComponent<Texture2DCached>();
			Child(rainbow, "labelCat").AddComponent<UILabel>();
			Child(rainbow, "backgroundCat").AddComponent<UISprite>();
			rainbow.AddComponent<SerializableDictionary>();
			rainbow.AddComponent<UIButtonMessage>();
			rainbow.AddComponent<RainbowCategory>();
			Resources.RegisterPrefab("RainwbowCategory", rainbow);
			Resources.RegisterPrefab("GamePlay/Skin1", Child(prefabs, "Skin1"));
			RegisterRewardRow();
			BuildAdRoot();

			Child(guiRoot, "SkinLoader").AddComponent<SkinLoader>();
			Child(guiRoot, "Skin1").AddComponent<SerializableTextureDictionary>().dictionaryConfig = new List<SerializableTextureDictionary.KeyValuePair> {
				new SerializableTextureDictionary.KeyValuePair("TopPanelPlayerOver", new Texture2D(4, 4))
			};
			Child(playing, "backgroundTexture");
			string[] clocks = { "clockTurn", "clockTurnTwo", "clockTurnThree", "clockTurnFour" };
			for (int i = 1; i <= 4; i++)
			{
				GameObject panel = Child(playing, "panelPlayer" + i);
				Child(panel, "labelBonus" + i).AddComponent<UILabel>();
				Child(panel, clocks[i - 1] + "/textClock").AddComponent<UILabel>();
				Child(panel, clocks[i - 1] + "/SpriteTimer").AddComponent<UISprite>();
				Child(panel, "figures").AddComponent<UITablePositioned>();
				Child(panel, "lastAction" + i + "/lastActionLabel").AddComponent<UILabel>();
				Child(panel, "Avatar/AvatarImg" + i).AddComponent<UITexture>().gameObject.AddComponent<Texture2DCached>();
				Child(panel, "Avatar/AvatarFlag").AddComponent<Texture2DCached>();
				Child(panel, "Avatar/AvatarLevel").AddComponent<UILabel>();
				Child(panel, "nicknameLabel" + i).AddComponent<UILabel>();
				Child(panel, "backGroundClassicTexture").AddComponent<UITexture>();
				Child(panel, "borderColorPanel").AddComponent<UITexture>();
			}
			Child(playing, "panelPlayer1/quickMode");
			Child(playing, "messageInGame/messageText").AddComponent<UILabel>();
			Child(playing, "clockRound/textClock").AddComponent<UILabel>();
			Child(guiRoot, "PopUpSpy");
			Child(guiRoot, "PopUpRainbow");
			GameObject dice = Child(guiRoot, "PopUpDicingScreen");
			dice.AddComponent<popupDicingBehaviour>();
			Child(dice, "SubTitle").AddComponent<UILabel>();
			GameObject dado = Child(dice, "dado");
			Child(dado, "Background");
			dado.AddComponent<BoxCollider>();
			dado.AddComponent<UIButton>();
			dado.AddComponent<SlotAnimation>();

			ClassicTrivial classic = playing.GetComponent<ClassicTrivial>();
			classic.popupDice = dice;
			classic.gameEndScreen = endClassic;
			classic.gameoverAnim = Child(playing, "gameoverAnim");
			classic.gameoverAnim.AddComponent<Animation>().clip = new AnimationClip { length = 0.1f };
			classic.gameoverAnim.SetActive(false);
			classic.winnerAnim = Child(playing, "winnerAnim");
			classic.winnerAnim.SetActive(false);
			classic.endingSound = new SoundConfig();

			for (int i = 1; i <= 4; i++)
			{
				Child(endClassic, "labelsFail/labelFail" + i).AddComponent<UILabel>();
				Child(endClassic, "labelsNames/labelPlayer" + i).AddComponent<UILabel>();
				Child(endClassic, "labelsSuceed/labelSuceed" + i).AddComponent<UILabel>();
				Child(endClassic, "labelsFigures/labelFigure" + i).AddComponent<UILabel>();
			}
			foreach (string label in new string[] { "labelTimeRemain", "labelTextTimeRemain" })
				Child(endClassic, "labelsOthers/" + label).AddComponent<UILabel>();
			Child(endClassic, "ForegroundPanel/Rewards").AddComponent<UITablePositioned>();
			FinalRound final = endClassic.AddComponent<FinalRound>();
			final.gameplayController = playing;
			final.endSound = new SoundConfig();
			BuildWaitingScreen(guiRoot);
		}

		/// <summary>The waiting screen under GUIRoot, with what WaitingScreenController finds on Awake.</summary>
		static GameObject BuildWaitingScreen(GameObject guiRoot)
		{
			Child(guiRoot, "PopUpDicingScreen");
			GameObject waiting = Child(guiRoot, "MenuWaitingScreen");
			waiting.SetActive(false);
			Child(waiting, "tablePlayers").AddComponent<UITablePositioned>();
			Child(waiting, "labelSelectColor");
			WaitingScreenController controller = waiting.AddComponent<WaitingScreenController>();
			controller.coundDownText = Child(waiting, "countDown");
			controller.coundDownText.AddComponent<MultiLabel>();
			waiting.SetActive(true);
			return waiting;
		}

		// A classic game asks more questions than its level holds: once a category's questions at
		// the level have all been asked they are asked again, so every roll still gets a question.
		[Fact]
		public void ClassicGameAsksMoreQuestionsThanItsLevelHolds()
		{
			string room = ClassicRoomFromTheMenu("longplayer");
			UntilInTheGameScene();
			GameObject playing = BuildGameplayScene(true);
			ResponsesManager responses = playing.GetComponent<ResponsesManager>();
			ClassicTrivial classic = playing.GetComponent<ClassicTrivial>();
			UntilMyFirstRoll(classic, room, "longplayer");
			SFSObject myTurn = new SFSObject();
			myTurn.PutInt("turn", 0);

			// A wrong answer passes the turn, and the server gives it back.
			int rolls = 2 * playing.GetComponent<RandomQuestion>().GetRemainingQuestions();
			for (int i = 1; i <= rolls; i++)
			{
				Question before = responses.GetActualQuestion();
				playing.SendMessage("TiraDado");
				GameRun.Until(() => responses.GetActualQuestion() != before, 2f, "the question of roll " + i);
				Answer(playing, responses.GetActualQuestion().GetCorrectPos() % 4 + 1);
				RoomExtension.Send("newTurn", myTurn, room);
				GameRun.Until(() => classic.state == ClassicTrivial.status.dicing, 5f, "my roll again");
			}
		}

		// A lone player's classic room: the host fills the three free seats with bots, each one a
		// different opponent from the backend, and once the room is full the countdown runs out and
		// the game start is notified to the room's server.
		[Fact]
		public void LonePlayersClassicRoomFillsWithThreeBotsAndStarts()
		{
			bool started = false;
			Action<string, string, ISFSObject, string> watch = delegate(string user, string cmd, ISFSObject p, string room) {
				started |= cmd == "notifyGameStart";
			};
			RoomExtension.onRequest += watch;
			try
			{
				ClassicRoomFromTheMenu("lonehost");
				UntilInTheGameScene();
				BuildGameplayScene(true);
				RegisterBot();
				Assert.Equal(0, BuildBuyTicketsMenu().GetComponent<MenuBuyingController>().EnterToWait(null));

				Sfs2X.Entities.Room room = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().room;
				// the waiting room asks for a bot at most every 5 seconds
				GameRun.Until(() => room.UserCount == 4, 30f, "three bots");
				HashSet<string> opponents = new HashSet<string>();
				foreach (Sfs2X.Entities.User user in room.UserList)
				{
					if (user.Name.EndsWith("_BOT"))
						opponents.Add(user.GetVariable("id").GetStringValue());
				}
				Assert.Equal(3, opponents.Count);
				GameRun.Until(() => started, 10f, "game start notified");
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		/// <summary>
		/// The room's server starts a two-player game: "init" with the first turn, then "participants"
		/// with the player first and "rival" second. Waits until it is the player's roll.
		/// </summary>
		static void UntilMyFirstRoll(ClassicTrivial classic, string room, string userName)
		{
			SFSObject init = new SFSObject();
			init.PutInt("user_turn", 0);
			init.PutInt("maxPlayers", 2);
			RoomExtension.Send("init", init, room);
			SFSObject participants = new SFSObject();
			participants.PutIntArray("turns", new int[] { 0, 1 });
			participants.PutUtfStringArray("nicks", new string[] { userName, "rival" });
			participants.PutUtfStringArray("avatars", new string[] { string.Empty, string.Empty });
			RoomExtension.Send("participants", participants, room);
			GameRun.Until(() => classic.state == ClassicTrivial.status.dicing, 5f, "my roll");
		}

		/// <summary>
		/// A new guest, who owns only the skin Skin1 its sign-in gave it, opens the classic game's menu
		/// as the team screen does and plays at the easy level: the menu makes a classic room and goes
		/// to the game scene.
		/// Returns the room's name.
		/// </summary>
		static string ClassicRoomFromTheMenu(string userName)
		{
			GameRun.StartAsGuest(userName);
			SFS sfs = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "SmartFox lobby");
			// The popups the scene change closes through their own Hide, as the first scene holds them.
			BuildMessagePopup();
			BuildRewardsPopup();
			OnlineMenuBehaviour menu = BuildOnlineMenu(GameObject.Find("GUIRoot"), null);
			MenuControllerBehaviour.instance.AvanceToMenu("OnlineMenu");
			EngineLoop.RunFrames(2);
			menu.CreateOrJoin();
			GameRun.Until(() => sfs.room != null && sfs.room.IsGame, 10f, "classic room made");
			return sfs.room.Name;
		}

		/// <summary>
		/// "OnlineMenu" below root as the scene holds it: the level tiles (easy checked) and the skins
		/// grid, which lists the "Online/SkinItem" prefab. A second player's menu is switched on and
		/// bound to that player's SFS, as its own PerpetuousObject would give.
		/// </summary>
		static OnlineMenuBehaviour BuildOnlineMenu(GameObject root, SFS client)
		{
			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			GameObject item = Child(prefabs, "SkinItem");
			Child(item, "Background").AddComponent<UISprite>();
			Child(item, "Checkmark").AddComponent<UISprite>();
			Child(item, "Locked/FontBorder/Label").AddComponent<UILabel>();
			item.AddComponent<UICheckbox>().isChecked = false;
			item.AddComponent<BoxCollider>();
			item.AddComponent<SkinItemBehaviour>();
			Resources.RegisterPrefab("Online/SkinItem", item);

			GameObject menu = Child(root, "OnlineMenu");
			menu.SetActive(false);
			foreach (string level in GameInfo.instance.GameObjects.GetProgIdsByType("questionlevel"))
				Child(menu, "DifficultGridPanel/DifficultGrid/" + level).AddComponent<UICheckbox>().isChecked = level == EASY;
			GameObject skins = Child(menu, "SkinsGridPanel/SkinsGrid");
			skins.AddComponent<UITablePositioned>();
			skins.AddComponent<SkinsGridBehaviour>();
			OnlineMenuBehaviour behaviour = menu.AddComponent<OnlineMenuBehaviour>();
			if (client != null)
			{
				menu.SetActive(true);
				typeof(OnlineMenuBehaviour).GetField("sfsClient", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(behaviour, client);
			}
			return behaviour;
		}

		/// <summary>The menu's room made or joined, the game scene is loaded and its loading message gone.</summary>
		static void UntilInTheGameScene()
		{
			GameRun.Until(() => Application.loadedLevelName == "TrivialGamePlay" && !Application.isLoadingLevel && !ProgressHUD.instance.IsVisible, 10f, "game scene loaded");
		}
	}
}
