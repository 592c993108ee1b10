using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;
using Xunit;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// SmartFox: connection and lobby, chat between players, quick rooms and their menu, host
	/// election. A second player is a second SFS component in the same process.
	/// </summary>
	public class SmartFoxTests
	{
		[Fact]
		public void LoadedPlayerConnectsLogsInAsItsIdAndJoinsTheLobby()
		{
			int id = GameRun.StartAsGuest();
			SFS sfs = MainSfs();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "lobby joined");

			Assert.Equal(sfs.lobbyName, sfs.room.Name);
			User me = Me(sfs);
			Assert.Equal(id.ToString(), me.Name);
			Assert.Equal(id.ToString(), me.GetVariable("id").GetStringValue());
		}

		[Fact]
		public void ChatLinesReachAnotherPlayersPublicAndTeamChat()
		{
			int id = GameRun.StartAsGuest();
			GameRun.Until(() => MainSfs().State == SFS.SFSState.JOINED, 15f, "lobby joined");
			int teamId = CreateTeam(id);
			int mateId = CreateUser("mate");
			SFS mate = SecondPlayer(mateId, "mate");

			RegisterTheirsEntry();
			Transform publicTable = BuildChat<PublicChatBehaviour>("PublicChatComponent", "ChatGridPanel");
			Transform teamTable = BuildChat<TeamChatBehaviour>("TeamChatComponent", "TeamChatGridPanel");
			EngineLoop.RunFrames(20);

			mate.SendPublicMessage("hello");
			GameRun.Until(() => publicTable.childCount > 0, 10f, "public line shown");
			SFSObject other = new SFSObject();
			other.PutUtfString("message", "not ours");
			other.PutInt("teamId", teamId + 1000);
			mate.Send(other);
			SFSObject line = new SFSObject();
			line.PutUtfString("message", "team hello");
			line.PutInt("teamId", teamId);
			mate.Send(line);
			GameRun.Until(() => teamTable.childCount > 0, 10f, "team line shown");
			EngineLoop.RunFrames(20);
			Assert.Equal(new List<string> { "mate: hello" }, Lines(publicTable));
			Assert.Equal(new List<string> { "mate: team hello" }, Lines(teamTable));

			// the lines of a player the backend cannot tell about are shown all the same
			SFS stranger = SecondPlayer(int.MaxValue, "stranger");
			stranger.SendPublicMessage("hi");
			SFSObject strangerLine = new SFSObject();
			strangerLine.PutUtfString("message", "team hi");
			strangerLine.PutInt("teamId", teamId);
			stranger.Send(strangerLine);
			GameRun.Until(() => publicTable.childCount == 2 && teamTable.childCount == 2, 10f, "the stranger's lines shown");
			Assert.Contains("stranger: hi", Lines(publicTable));
			Assert.Contains("stranger: team hi", Lines(teamTable));
		}

		/// <summary>The lines a chat table shows, as "name: message".</summary>
		private static List<string> Lines(Transform table)
		{
			List<string> lines = new List<string>();
			foreach (Transform entry in table)
				lines.Add(entry.Find("Title").GetComponent<UILabel>().text + ": " + entry.Find("Text").GetComponent<UILabel>().text);
			return lines;
		}

		[Fact]
		public void QuickRoundCreatesARoomAtTheLevelAndASecondPlayerJoinsIt()
		{
			GameRun.StartAsGuest("creator");
			SFS sfs = MainSfs();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "lobby joined");
			SFS second = SecondPlayer(CreateUser("joiner"), "joiner");

			BuildQuickRoundPopup(null).CreateOrJoin();
			GameRun.Until(() => sfs.room != null && sfs.room.IsGame, 10f, "quick room joined");
			Room created = sfs.room;
			Assert.Equal("Mesa rapida de creator", created.Name);
			Assert.Equal("questionlevel_medium_TriviaFun", ((UserVariable)created.GetVariable("level")).GetStringValue());

			BuildQuickRoundPopup(second).CreateOrJoin();
			GameRun.Until(() => second.room != null && second.room.IsGame, 10f, "second player in a quick room");
			Assert.Equal(created.Name, second.room.Name);
			Assert.Equal(2, second.room.UserCount);
			int quickRooms = 0;
			second.GetAvailableRooms((List<Room> rooms) => { quickRooms = rooms.Count; });
			Assert.Equal(1, quickRooms);

			// The room's menu, opened with the room already holding its minimum of players, shows
			// them and counts down from the full 20 seconds.
			GameObject menu = GameRun.Under("GUIRoot", "RoomMenu");
			Child(menu, "Players").AddComponent<UILabel>();
			Child(menu, "Timer").AddComponent<UILabel>();
			menu.AddComponent<RoomMenuBehaviour>();
			menu.SetActive(true);
			EngineLoop.RunFrames(2);
			Assert.Equal("2/2", menu.transform.Find("Players").GetComponent<UILabel>().text);
			Assert.Equal("20", menu.transform.Find("Timer").GetComponent<UILabel>().text);
		}

		[Fact]
		public void HostElectionSkipsBots()
		{
			GameRun.StartAsGuest();
			SFS sfs = MainSfs();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "lobby joined");
			// A bot as IABot names itself: it logs in before the player's reconnection, so its id is lower.
			SFS bot = SecondPlayer(CreateUser("robot"), "robot", Guid.NewGuid() + "_robot_BOT");
			sfs.Disconnect();
			Account.instance.ConnectToSFS();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "lobby joined again");
			bool created = false;
			bot.CreateGame("bots room " + Guid.NewGuid(), new Dictionary<string, object> { { "tipo_trivial", "TrivialQuickRoundOnline" }, { "level", "questionlevel_easy_TriviaFun" } }, (bool ok) => { created = ok; });
			GameRun.Until(() => created, 10f, "room created by the bot");
			sfs.JoinGame(bot.room.Name, null);
			GameRun.Until(() => sfs.room.Name == bot.room.Name, 10f, "player in the bot's room");

			// Awake elects the host first; the rest of the gameplay scene is not built here.
			SFSController controller = new GameObject("SFSTrivialManager").AddComponent<SFSController>();
			Assert.True(controller.AmIHost());
		}

		private static SFS MainSfs()
		{
			return PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
		}

		private static User Me(SFS sfs)
		{
			foreach (User user in sfs.room.UserList)
			{
				if (user.IsItMe)
					return user;
			}
			return null;
		}

		/// <summary>A backend user made as the pre-login menu makes a guest.</summary>
		internal static int CreateUser(string name)
		{
			int id = 0;
			BackendMethods.CreateUserAnonymous(name, Config.instance.ID_AFFILIATE, "ES", "English", "m",
				MenuCreateAccountBehaviour.POSTPRO_CREATE_ANONYMOUS, (bool ok, BackendResponse response) => {
					Assert.True(ok);
					id = int.Parse(response.Response["userId"].ToString());
				});
			GameRun.Until(() => id > 0, 10f, "user created");
			return id;
		}

		private static int CreateTeam(int ownerId)
		{
			int teamId = 0;
			BackendMethods3.TeamCreate(ownerId, "team " + Guid.NewGuid(), "", Config.instance.COMMUNITY, new List<string> { "" }, (bool ok, BackendResponse response) => {
				Assert.True(ok);
				teamId = (int)response.Response["teamId"];
			});
			GameRun.Until(() => teamId > 0, 10f, "team created");
			return teamId;
		}

		/// <summary>Another player's client in the lobby, as a bot's SFS is: its own component, the game's settings.</summary>
		internal static SFS SecondPlayer(int id, string name, string login = null)
		{
			GameObject go = new GameObject("Player" + id);
			GameObject.DontDestroyOnLoad(go);
			SFS sfs = go.AddComponent<SFS>();
			sfs.CopyConfig(MainSfs());
			sfs.localUserName = login ?? id.ToString();
			sfs.localUserProfile = new Dictionary<string, object> { { "id", id.ToString() }, { "userName", name } };
			sfs.Connect((bool ok) => { if (ok) sfs.JoinLobby(null); });
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 10f, name + " in the lobby");
			return sfs;
		}

		/// <summary>The entry prefab of another player's line, as the scene's assets hold it.</summary>
		internal static void RegisterTheirsEntry()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject theirs = Child(prefabs, "chatItemTheirs");
			foreach (string label in new string[] { "Time", "Level", "Text", "Title" })
				Child(theirs, label).AddComponent<UILabel>();
			Child(theirs, "Level").AddComponent<UILocalize>();
			Child(theirs, "Avatar").AddComponent<UITexture>();
			Child(theirs, "Flag").AddComponent<UITexture>();
			Child(theirs, "SeeButton").AddComponent<UIButtonMessage>();
			Child(theirs, "TextBody").AddComponent<UISprite>();
			theirs.AddComponent<SerializableColorDictionary>();
			theirs.AddComponent<ChatEntryTheirsBehaviour>();
			Resources.RegisterPrefab("Online/chatItemTheirs", theirs);
		}

		/// <summary>A chat view as the chat root holds it, beside its "UsersComponent", and its table of lines.</summary>
		internal static Transform BuildChat<T>(string name, string panel) where T : ChatBehaviour
		{
			GameObject root = GameObject.Find("ChatRoot");
			if (root == null)
			{
				root = new GameObject("ChatRoot");
				Child(root, "UsersComponent");
			}
			GameObject chat = Child(root, name);
			Child(Child(chat, panel), "ChatTable").AddComponent<UITablePositioned>();
			chat.transform.FindChild(panel).gameObject.AddComponent<UIDraggablePanel>();
			GameObject upper = Child(chat, "UpperPanel");
			Child(upper, "chatInput").AddComponent<UIInput>();
			GameObject info = Child(upper, "TeamInfo");
			Child(info, "Name").AddComponent<UILabel>();
			Child(info, "Flag").AddComponent<UITexture>();
			Child(chat, "TeamJoin");
			Child(chat, "MoreInfoPanel").AddComponent<MoreInfoBehaviour>();
			chat.AddComponent<T>();
			return chat.transform.Find(panel + "/ChatTable");
		}

		/// <summary>
		/// "QuickRoundPopup" beside the main menu with one tile per question level, "medium" checked.
		/// A second player's popup is bound to that player's SFS, as its own PerpetuousObject would give.
		/// </summary>
		private static QuickRoundPopup BuildQuickRoundPopup(SFS client)
		{
			GameObject popup = GameRun.Under("GUIRoot", "QuickRoundPopup");
			GameObject grid = Child(Child(popup, "DifficultGridPanel"), "DifficultGrid");
			foreach (string level in new string[] { "questionlevel_easy_TriviaFun", "questionlevel_medium_TriviaFun", "questionlevel_hard_TriviaFun" })
			{
				Child(grid, level).AddComponent<UICheckbox>().isChecked = level == "questionlevel_medium_TriviaFun";
			}
			QuickRoundPopup behaviour = popup.AddComponent<QuickRoundPopup>();
			if (client != null)
			{
				typeof(QuickRoundPopup).GetField("sfsClient", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(behaviour, client);
			}
			popup.SetActive(true);
			return behaviour;
		}
	}
}
