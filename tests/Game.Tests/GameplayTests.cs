using System;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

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

		// J11/J13: StartGame draws a question of the room's level, each answer is counted and
		// reported with game_status (time of right answers summed), and the server's endRound
		// reaches FinalRound with the results and the XP.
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
				GameObject playing = BuildQuickScene();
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
				Answer(playing, responses.GetActualQuestion().GetCorrectPos() % 4 + 1);
				Assert.Equal(1, Sum(responses.counterFailed));
				Assert.Equal(1, Sum(((SFSObject)calls[calls.Count - 1].Value).GetIntArray("_failed")));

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

		// [12] Decode changed the stored question in place: the same question sent again by the
		// server was permuted twice and showed the wrong answer in the right slot.
		[Fact]
		public void SameQuestionFromTheServerTwiceKeepsTheRightAnswer()
		{
			string room = JoinQuickRoom("decodeplayer");
			GameObject playing = BuildQuickScene();
			Dictionary<string, object> texts = ResponseTexts();
			SFSObject set = new SFSObject();
			set.PutUtfString("question", "{\"name\":\"q_geo_easy_1\",\"answers\":\"1|0|2|3\",\"valid_response\":\"2\",\"category\":\"questioncategory_geography_TriviaFun\",\"level\":\"" + EASY + "\"}");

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

		// J11: a player without tickets stays on the buying screen; with a ticket EnterToWait
		// shows the waiting screen and asks the room extension for the countdown (readyRequest wait).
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
				BuildQuickScene();
				GameObject waiting = BuildWaitingScreen();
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
			}
			finally
			{
				RoomExtension.onRequest -= watch;
			}
		}

		static int Sum(int[] values)
		{
			int total = 0;
			foreach (int v in values)
				total += v;
			return total;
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
		/// The quick-round part of the gameplay scene, under GUIRoot; it is switched on at once so
		/// the manager wakes first and the others find it, as in the scene.
		/// </summary>
		static GameObject BuildQuickScene()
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

			guiRoot.SetActive(true);
			EngineLoop.RunFrames(2);
			return playing;
		}

		/// <summary>The waiting screen under GUIRoot, with what WaitingScreenController finds on Awake.</summary>
		static GameObject BuildWaitingScreen()
		{
			GameObject guiRoot = GameObject.Find("GUIRoot");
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

		/// <summary>The ticket buying screen under GUIRoot, as MenuBuyingController finds it.</summary>
		static GameObject BuildBuyTicketsMenu()
		{
			GameObject guiRoot = GameObject.Find("GUIRoot");
			Child(guiRoot, "LabelTime").AddComponent<UILabel>();
			GameObject menu = Child(guiRoot, "MenuBuyBoletos");
			menu.SetActive(false);
			MenuBuyingController buying = menu.AddComponent<MenuBuyingController>();
			buying.sfsController = GameObject.Find("SFSTrivialManager");
			buying.torosLabel = Child(menu, "Toros");
			buying.torosLabel.AddComponent<UILabel>();
			buying.ticketsAmountLabel = Child(menu, "Tickets");
			buying.ticketsAmountLabel.AddComponent<MultiLabel>();
			Child(menu, "playButton").AddComponent<UIButton>();
			foreach (string progId in GameInfo.instance.GameObjects.GetProgIdsByType("cardstoplay"))
				Child(menu, progId + "/Label").AddComponent<UILabel>();
			menu.SetActive(true);
			EngineLoop.RunFrames(2);
			return menu;
		}

		/// <summary>Finds or makes the object at a slash path under parent.</summary>
		static GameObject Child(GameObject parent, string path)
		{
			Transform current = parent.transform;
			foreach (string name in path.Split('/'))
			{
				Transform next = current.Find(name);
				if (next == null)
				{
					GameObject go = new GameObject(name);
					go.transform.parent = current;
					next = go.transform;
				}
				current = next;
			}
			return current.gameObject;
		}
	}
}
