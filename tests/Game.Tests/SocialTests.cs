/*
 * Drives teams, team and player rankings, recommendation mails, friendships, the competition
 * teaser and the news chat against the game's backend, through the menus' own methods. Each test
 * opens a session with StartAs, ResumeAs or a GameRun start, builds by hand the scene objects and
 * row prefabs the menu looks up, then waits with GameRun.Until until the backend's answer shows in
 * a label, a popup or a fresh backend query. Helpers such as Members, Pending and ShownTeams read
 * state back, so assertions check what was kept or shown rather than what was asked. The team and
 * friends tests log in as several players in turn and rebuild their menus after each login.
 */
using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// Teams, competitions, rankings, chat feed, friends and recommendations, through the
	/// menus' own methods, with the few scene objects they look up built here.
	/// </summary>
	public class SocialTests
	{
		// Bruno creates a team paying its price, ana asks to join, bruno accepts the request that
		// reaches him as a notification, promotes ana, ana expels bruno and deletes the team.
		[Fact]
		public void TeamIsCreatedJoinedPromotedExpelledAndDeleted()
		{
			// The tick count makes the name differ between runs, so the FindTeams search and the
			// shown-name check below pick this run's team and not one a previous run left behind.
			string teamName = "Lions" + System.Environment.TickCount;
			int brunoId = StartAs("bruno", "bruno123");
			GameObject menu = BuildCompetitionsMenu();
			// Read before creating, so the check after the creation popup can compare against it:
			// with 500 credits and a Price of 100, 400 must remain.
			int credits = Account.instance.Credits;
			CreateTeamPopupBehaviour create = menu.transform.Find("CreateTeamPopup").GetComponent<CreateTeamPopupBehaviour>();
			// the no-team screen's create button
			menu.transform.Find("MyTeamContent").GetComponent<MyTeamBehaviour>().GoToCreate();
			// The create popup may open an under-level notice; hiding it first keeps the wait
			// below from taking that notice for the creation popup.
			CloseLevelNotice();
			create.transform.Find("Popup/Folder/InputCreateTeamPanel/CreateInput").GetComponent<UIInput>().text = teamName;
			create.Create();
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing, 15f, "creation popup");
			// The popup's id must be the localized success text with the team name filled in, not
			// just any message.
			Assert.Equal(Localization.Localize("TeamCreationSuceed", teamName), MessagePopupBehaviour.instance.MessageId);
			// The charge is checked against the popup's own Price rather than a fixed figure, so
			// the test follows whatever price the popup holds.
			Assert.Equal(credits - create.Price, Account.instance.Credits);
			MessagePopupBehaviour.instance.Accept();
			// This button is looked up now, after the create flow, and is expected to turn active
			// only once the player has a team.
			GameObject myPos = menu.transform.Find("TeamsContent/Teams/Inner/myPosButton").gameObject;
			GameRun.Until(() => myPos.activeSelf, 15f, "my-position button of a player with a team");

			// found by name, as the team list's search asks
			int teamId = 0;
			// The search result is read as a list of dictionaries and only its first entry's id is
			// taken; the run-unique name is what makes that first entry this team.
			BackendMethods3.FindTeams(teamName, Config.instance.COMMUNITY, callback: (ok, r) => {
				teamId = (int)((r.Response["teams"] as List<object>)[0] as Dictionary<string, object>)["id"];
			});
			// A team id of 0 means the callback has not run yet, so it doubles as the "answered"
			// flag.
			GameRun.Until(() => teamId != 0, 15f, "team found");

			int anaId = StartAs("ana", "ana123");
			// A fresh session gets a fresh menu; the previous one belonged to bruno's session.
			menu = BuildCompetitionsMenu();
			menu.GetComponent<CompetitionsMenuBehaviour>().ShowTeams();
			CompetitionTeamListItem row = BuildTeamRow(menu);
			// The row is filled with the team found above, its id in string form, so the join
			// request it sends goes to that team.
			row.Init(1, 0, teamName, "", 0, teamId.ToString(), false, members: 1);
			// The petition first asks for confirmation in the message popup, which the next lines
			// check and accept.
			row.ShowJoinPetition();
			Assert.True(MessagePopupBehaviour.instance.IsShowing);
			MessagePopupBehaviour.instance.Accept();
			// The request counts as sent only once the popup switches to the good-luck text.
			GameRun.Until(() => MessagePopupBehaviour.instance.MessageId == Localization.Localize("GoodLuckRequestSent"), 15f, "request sent");

			// the owner gets the request on login and accepts it
			StartAs("bruno", "bruno123");
			// Building the menu on bruno's new login is what brings up the pending join request as
			// a popup.
			menu = BuildCompetitionsMenu();
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing, 15f, "join request popup");
			// The popup text names the requesting player, so "ana" in it shows the request came
			// from her.
			Assert.Equal(Localization.Localize("accept_team_request", "ana"), MessagePopupBehaviour.instance.MessageId);
			MessagePopupBehaviour.instance.Accept();
			// Membership is checked on the backend, not in the menu: the owner plus ana gives a
			// count of 2.
			GameRun.Until(() => Members(teamId).Count == 2, 15f, "ana joined");
			// My team's screen loads the competition in progress and the team
			UILabel competitionName = menu.transform.Find("MyTeamContent/CompetitionInfo/InfoContainer/CompetitionName").GetComponent<UILabel>();
			// The my-team screen fills its competition block asynchronously, hence a wait rather
			// than an immediate assertion.
			GameRun.Until(() => competitionName.text == Localization.Localize("competition_current"), 15f, "my team's competition");
			UILabel shownTeam = menu.transform.Find("MyTeamContent/TeamInfo/nameTeam").GetComponent<UILabel>();
			GameRun.Until(() => shownTeam.text == teamName, 15f, "my team's name");

			// The detail popup is rebuilt per session and pointed at the current menu.
			MyTeamPlayerInfo info = BuildPlayerInfo(menu);
			// Ana is the shown player and bruno the captain, so the popup acts as the owner
			// looking at a member.
			ShowPlayer(info, PlayerData(anaId, teamId, brunoId));
			info.gameObject.SendMessage("PromoteUser");
			// Index 1 is taken as ana's entry, the member who joined after the owner; her isOwner
			// flag turning true is the promotion.
			GameRun.Until(() => (bool)Members(teamId)[1]["isOwner"], 15f, "ana promoted");

			StartAs("ana", "ana123");
			menu = BuildCompetitionsMenu();
			info = BuildPlayerInfo(menu);
			// Now ana is captain and bruno the shown player, the reverse of the promotion step.
			ShowPlayer(info, PlayerData(brunoId, teamId, anaId));
			info.gameObject.SendMessage("BanPlayer");
			// The popup BanPlayer opens is answered with Cancel; the backend count going from 2 to
			// 1 is what shows bruno was expelled.
			MessagePopupBehaviour.instance.Cancel();
			GameRun.Until(() => Members(teamId).Count == 1, 15f, "bruno expelled");

			// Ana is both the shown player and the captain, so banning herself as the last member
			// ends with the team gone.
			ShowPlayer(info, PlayerData(anaId, teamId, anaId));
			info.gameObject.SendMessage("BanPlayer");
			MessagePopupBehaviour.instance.Cancel();
			// The menu returning to the team list is the sign the deletion went through on the
			// menu side.
			GameRun.Until(() => menu.transform.Find("TeamsContent").gameObject.activeSelf, 15f, "back to the team list");
			// Members gives null only when TeamGetInfo answers not ok, which is how a deleted team
			// is told apart from an empty one.
			Assert.Null(Members(teamId));
		}

		// The team list ranks teams on the competition points the game gives them ("AlbeRixCompetition"+id,
		// as PointReward sends them and MyTeamBehaviour reads them), and finds my team's position.
		[Fact]
		public void TeamListFindsMyTeamWithTheCompetitionPointsItWasGiven()
		{
			int userId = StartAs("bruno", "bruno123");
			int teamId = 0;
			string teamName = "Scorers" + System.Environment.TickCount;
			// The team is made straight through the backend here, since this test is about the
			// list and not the create popup.
			BackendMethods3.TeamCreate(userId, teamName, "", Config.instance.COMMUNITY, new List<string>() { "" }, (ok, r) => {
				teamId = (int)r.Response["teamId"];
			});
			GameRun.Until(() => teamId != 0, 15f, "team created");
			// the points a competition round gives the team, as PointReward sends them
			bool given = false;
			// These competition points are keyed "AlbeRixCompetition" plus the competition id; the
			// leader gets 60 below against this team's 30, which is what puts it higher in the
			// ranking.
			BackendMethods3.NotifyObjectConsecution3("AlbeRixCompetition1", Config.instance.COMMUNITY, ConsecutionMotiveV3.got, teamId,
				Config.instance.CONCRETE_GAME_NAME, 30, 1, Config.instance.COMMUNITY, (ok, r) => { given = ok; });
			GameRun.Until(() => given, 15f, "points given");
			// and two competitions won
			given = false;
			// The value given here is what the row's trophy label must later show, "2".
			BackendMethods3.NotifyObjectConsecution3("CompetitionWonCount", Config.instance.COMMUNITY, ConsecutionMotiveV3.got, teamId,
				Config.instance.CONCRETE_GAME_NAME, 2, 1, Config.instance.COMMUNITY, (ok, r) => { given = ok; });
			GameRun.Until(() => given, 15f, "competitions won given");
			// another player's team with more points, above mine
			int leaderId = 0;
			string leaderName = "Leaders" + System.Environment.TickCount;
			// The leader's team is created inside the new user's callback, so leaderId turns
			// non-zero only once both calls have answered.
			BackendMethods.CreateUserAnonymous("leader", Config.instance.ID_AFFILIATE, "ES", LanguageManager.instance.CurrentLanguage, "m",
				MenuCreateAccountBehaviour.POSTPRO_CREATE_ANONYMOUS, (ok, r) => {
					BackendMethods3.TeamCreate((int)r.Response["userId"], leaderName, "", Config.instance.COMMUNITY, new List<string>() { "" }, (ok2, r2) => {
						leaderId = (int)r2.Response["teamId"];
					});
				});
			GameRun.Until(() => leaderId != 0, 15f, "leading team created");
			given = false;
			// Given twice the points of this team, the leader must rank above it.
			BackendMethods3.NotifyObjectConsecution3("AlbeRixCompetition1", Config.instance.COMMUNITY, ConsecutionMotiveV3.got, leaderId,
				Config.instance.CONCRETE_GAME_NAME, 60, 1, Config.instance.COMMUNITY, (ok, r) => { given = ok; });
			GameRun.Until(() => given, 15f, "leader's points given");

			// With the Prefabs root inactive the template row stays out of the active hierarchy,
			// so its component does not run as a live row.
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			// BuildTeamRow parents the row under a "TeamsContent" child of the object it gets, so
			// that child must exist first.
			Child(prefabs, "TeamsContent");
			Resources.RegisterPrefab("CompetitionMenu/Team", BuildTeamRow(prefabs).gameObject);
			GameObject list = Under("GUIRoot", "TeamList");
			Transform table = Child(list, "TeamsTable").transform;
			table.gameObject.AddComponent<UIGrid>();
			list.AddComponent<UIDraggablePanel>();
			TeamListBehaviour teams = list.AddComponent<TeamListBehaviour>();
			// The search input is assigned before the list is switched on, so the behaviour has it
			// when it starts.
			teams.lookForInput = Child(list, "LookFor").AddComponent<UIInput>();
			list.SetActive(true);
			// the list opens on the top of the ranking, the leading team above mine, with my team's trophies
			GameRun.Until(() => ShownTeams(table).Contains(leaderName) && ShownTeams(table).Contains(teamName), 15f, "ranking shown");
			// ShownTeams gives rows in ranking order, so a smaller index means a higher position.
			Assert.True(ShownTeams(table).IndexOf(leaderName) < ShownTeams(table).IndexOf(teamName));
			GameRun.Until(() => Trophies(table, teamName) == "2", 15f, "competitions won in the ranking");
			// then from my team's position on
			teams.GoToMyPosition();
			// After jumping to my position, the first shown row must be this run's team.
			GameRun.Until(() => ShownTeams(table).Count > 0 && ShownTeams(table)[0] == teamName, 15f, "ranking from my team's position");
			// and found by name, trophies too
			teams.lookForInput.text = teamName;
			teams.Search();
			// A search result row has a name starting "TeamSearched", which tells it apart from
			// the ranking rows that were there before.
			GameRun.Until(() => ShownTeams(table).Count == 1 && table.GetChild(0).name.StartsWith("TeamSearched") && Trophies(table, teamName) == "2", 15f, "my team found with its trophies");
			// Each callback counts regardless of its ok flag, so the wait ends once both deletions
			// have answered.
			int deleted = 0;
			BackendMethods.TeamDelete(teamId, (ok, r) => { deleted++; });
			BackendMethods.TeamDelete(leaderId, (ok, r) => { deleted++; });
			GameRun.Until(() => deleted == 2, 15f, "teams deleted");
		}

		/// <summary>The trophies the row of that team shows, or null with no such row.</summary>
		static string Trophies(Transform table, string teamName)
		{
			// Linear scan over the table's rows; the first row whose TeamName label matches gives
			// its trophy text.
			for (int i = 0; i < table.childCount; i++)
				if (table.GetChild(i).Find("TeamName").GetComponent<UILabel>().text == teamName)
					return table.GetChild(i).Find("trophyAmount").GetComponent<UILabel>().text;
			return null;
		}

		/// <summary>The names on the team rows the list shows, by ranking position.</summary>
		static List<string> ShownTeams(Transform table)
		{
			// Rows are collected and sorted by object name instead of being read in child order.
			List<Transform> rows = new List<Transform>();
			for (int i = 0; i < table.childCount; i++)
				rows.Add(table.GetChild(i));
			// With names in the zero-padded form of "Team0001", an ordinal compare is position
			// order, e.g. "Team0002" before "Team0010".
			rows.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
			return rows.ConvertAll(row => row.Find("TeamName").GetComponent<UILabel>().text);
		}

		// A recommendation mail is sent and its status shown; the same address again is pending.
		[Fact]
		public void RecommendationMailShowsItsStatus()
		{
			GameRun.StartAsGuest("recommender");
			Transform popup = GameObject.Find("PopupsRoot").transform.Find("PopupRecommendation");
			// The mail input gets its UIInput here; the popup's send action reads the address from
			// it.
			UIInput input = popup.Find("Popup/FrontPanel/MailInput").gameObject.AddComponent<UIInput>();
			UILabel condition = popup.Find("Popup/FrontPanel/ConditionLabel").GetComponent<UILabel>();
			// A new address each run keeps the first send from being already pending from an
			// earlier run.
			string mail = "friend" + System.Environment.TickCount + "@example.com";

			input.text = mail;
			PopupRecommendationBehaviour.instance.ActionMailSendButton();
			// The first send of an address is expected to give the continue status.
			GameRun.Until(() => condition.text == Localization.Localize("recommendation_mail_continue"), 15f, "sent status");
			input.text = mail;
			PopupRecommendationBehaviour.instance.ActionMailSendButton();
			// The same address sent a second time is expected to give the pending status instead.
			GameRun.Until(() => condition.text == Localization.Localize("recommendation_pending"), 15f, "pending status");
		}

		// Friends recommended through the web page: each answer the page sends back reaches the
		// request that is waiting for it, and only that one.
		[Fact]
		public void WebRecommendationAnswerReachesItsOwnRequest()
		{
			GameRun.Start();
			LoginFacebookFromWeb web = new GameObject("LoginFacebookFromWeb").AddComponent<LoginFacebookFromWeb>();
			List<string> first = new List<string>();
			List<string> second = new List<string>();
			// Each request is answered before the next is made, so the check is that an answer
			// goes to the callback waiting at that moment only.
			web.RecommendationFriends("message", "title", first.Add);
			// SendMessage calls the response handler by name, the way the page's answer would
			// reach the component.
			web.SendMessage("FacebookRecommendationResponse", "request1");
			web.RecommendationFriends("message", "title", second.Add);
			web.SendMessage("FacebookRecommendationResponse", "request2");
			// Each list holding exactly its own answer shows the first callback was not called
			// again for the second answer.
			Assert.Equal(new List<string> { "request1" }, first);
			Assert.Equal(new List<string> { "request2" }, second);
		}

		// The competition teaser shows the competition in progress.
		[Fact]
		public void CompetitionTeaserShowsTheCompetitionInProgress()
		{
			GameRun.StartLoggedOut();
			GameObject module = new GameObject("CompetitionModule");
			// The module is built inactive and switched on only after its labels exist, so its
			// behaviour finds them when it starts.
			module.SetActive(false);
			Child(module, "ActualCompetition/TitleCompetition").AddComponent<UILabel>();
			Child(module, "ActualCompetition/DescriptionCompetition").AddComponent<UILabel>();
			// An empty "ComingCompetition" child, present only because the module looks it up.
			Child(module, "ComingCompetition");
			module.AddComponent<CompetitionModuleBehaviour>();
			module.SetActive(true);
			UILabel title = module.transform.Find("ActualCompetition/TitleCompetition").GetComponent<UILabel>();
			// The title is filled from the backend, hence the wait, and must be the
			// current-competition text.
			GameRun.Until(() => title.text == Localization.Localize("competition_current"), 15f, "competition title");
			Assert.Equal(Localization.Localize("competition_current_desc"), module.transform.Find("ActualCompetition/DescriptionCompetition").GetComponent<UILabel>().text);
		}

		// The ranking lists players by points a page at a time, finds my position and a searched nick.
		[Fact]
		public void RankingListsByPointsPagesAndFindsMeAndANick()
		{
			StartAs("bruno", "bruno123");
			GameObject ranking = BuildRanking();
			RankingBehaviour behaviour = ranking.GetComponent<RankingBehaviour>();
			getRanking page = ranking.transform.Find("Clipped Panel/Users Grid").GetComponent<getRanking>();
			// With one entry per page, the first page holds exactly one row once loading ends.
			GameRun.Until(() => !page.Loading && RowNicks(page.transform).Count == 1, 15f, "first page");
			// Positions are counted from 1, so the first page's only row is at position 1.
			Assert.Equal("1", page.transform.GetChild(0).Find("Position").GetComponent<MultiLabel>().text);
			int firstPoints = RowPoints(page.transform);

			behaviour.NextPage();
			// InitialEntry moving to 2 shows the page advanced by one entry, its row being
			// position 2.
			GameRun.Until(() => !page.Loading && behaviour.InitialEntry == 2 && RowNicks(page.transform).Count == 1, 15f, "second page");
			Assert.Equal("2", page.transform.GetChild(0).Find("Position").GetComponent<MultiLabel>().text);
			// Points must not rise from one page to the next: the ranking is by points, highest
			// first.
			Assert.True(RowPoints(page.transform) <= firstPoints, "ranked by points");

			ranking.SendMessage("MyPosition");
			GameRun.Until(() => !page.Loading && RowNicks(page.transform).Contains("bruno"), 15f, "my position");

			UIInput lookFor = ranking.transform.Find("Ranking Panel/Center Anchor/Look For").GetComponent<UIInput>();
			// The spaces around the nick are part of the case: the search is still expected to
			// find "ana".
			lookFor.text = " ana ";
			ranking.SendMessage("LookFor");
			GameRun.Until(() => RowNicks(page.transform).Contains("ana"), 15f, "searched nick");
			// No message popup means the search found the nick without an error message.
			Assert.False(MessagePopupBehaviour.instance.IsShowing);

			// a search cancelled on its waiting popup gives back the ranking, and its late reply leaves it there
			string late = "late" + System.Environment.TickCount;
			// A fresh user with a run-unique nick gives a search that would return a row if it
			// were shown.
			SmartFoxTests.CreateUser(late);
			lookFor.text = late;
			ranking.SendMessage("LookFor");
			// Cancelling on the waiting popup right after starting the search is meant to drop the
			// search before its reply arrives.
			WaitingPopUpBehaviour.instance.SendMessage("Cancel");
			GameRun.Until(() => !page.Loading && RowNicks(page.transform).Count == 1, 15f, "ranking back");
			Assert.Equal("1", page.transform.GetChild(0).Find("Position").GetComponent<MultiLabel>().text);
			// RunUntil returning false over 3 seconds means the late reply never put the searched
			// nick on the page.
			Assert.False(EngineLoop.RunUntil(() => RowNicks(page.transform).Contains(late), 3f), "the cancelled search's reply shown");
		}

		static int RowPoints(Transform rows)
		{
			// Only the text before the first space is the number; the rest of the label is
			// dropped.
			string text = rows.GetChild(0).Find("Points").GetComponent<UILabel>().text.Split(' ')[0];
			// Thousands separators of the current culture are allowed, so "1,234" under a culture
			// grouping with commas parses to 1234.
			return int.Parse(text, System.Globalization.NumberStyles.AllowThousands, Localization.instance.CurrentCultureInfo);
		}

		/// <summary>The nicks the ranking rows show, in grid order; rows still loading are left out.</summary>
		static List<string> RowNicks(Transform rows)
		{
			List<string> nicks = new List<string>();
			for (int i = 0; i < rows.childCount; i++)
			{
				// A row still loading has an empty nick label and is skipped, so counts cover
				// filled rows only.
				string nick = rows.GetChild(i).Find("Nick").GetComponent<UILabel>().text;
				if (!string.IsNullOrEmpty(nick))
					nicks.Add(nick);
			}
			return nicks;
		}

		/// <summary>The ranking screen with its period buttons, search input and grid of one row a page, and the row prefab.</summary>
		static GameObject BuildRanking()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject user = Child(prefabs, "User");
			Child(user, "Avatar/Icon").AddComponent<UITexture>();
			Child(user, "Avatar/Bandera").AddComponent<UITexture>();
			Child(user, "Position").AddComponent<MultiLabel>();
			foreach (string label in new string[] { "Nick", "Points", "Avatar/Level/Label", "Achivements/Label" })
				Child(user, label).AddComponent<UILabel>();
			user.AddComponent<RankingUserBehaviour>();
			// Registered under the resource path the grid loads its row prefab from.
			Resources.RegisterPrefab("Ranking/User", user);

			GameObject ranking = Under("GUIRoot", "Ranking");
			Child(ranking, "Ranking Panel/Center Anchor/Week/Label").AddComponent<UILabel>();
			Child(ranking, "Ranking Panel/Center Anchor/Global").AddComponent<MultiLabel>();
			Child(ranking, "Ranking Panel/Center Anchor/Month/Label").AddComponent<UILabel>();
			Child(ranking, "Ranking Panel/Center Anchor/Look For").AddComponent<UIInput>();
			GameObject clipped = Child(ranking, "Clipped Panel");
			clipped.AddComponent<UIPanel>();
			clipped.AddComponent<UIDraggablePanel>();
			GameObject grid = Child(clipped, "Users Grid");
			grid.AddComponent<UIGrid>();
			// One entry per page keeps paging checks exact: each page shows a single row.
			grid.AddComponent<getRanking>().numEntries = 1;
			ranking.AddComponent<RankingBehaviour>();
			// Switched on only after all children and components are in place, so RankingBehaviour
			// starts with the full layout.
			ranking.SetActive(true);
			return ranking;
		}

		// The news feed polls the backend's last events into the public chat, and a bot of the
		// chatter answers the news there.
		[Fact]
		public void NewsAndBotChatterReachThePublicChat()
		{
			GameRun.StartAsGuest("newcomer");
			Transform table = BuildPublicChat().transform.Find("ChatGridPanel/ChatTable");
			// The news of a newly created player carries the nick in its Text label.
			GameRun.Until(() => Entries<ChatEntryEventBehaviour>(table).Exists(e => e.transform.Find("Text").GetComponent<UILabel>().text == "newcomer"), 15f, "news of the new player");
			// the first news came before the bot had joined; the next news it answers
			GameRun.Until(() => Object.FindObjectOfType<ChatBotBehaviour>() != null && Object.FindObjectOfType<ChatBotBehaviour>().Id != 0, 15f, "a bot in the chat");
			// No answer yet, since the first news came before the bot joined.
			Assert.Empty(Entries<ChatEntryTheirsBehaviour>(table));
			// Creating another player makes fresh news for the bot to answer; the callback is left
			// empty since only the bot's answer is awaited.
			BackendMethods.CreateUserAnonymous("latecomer", Config.instance.ID_AFFILIATE, "ES", LanguageManager.instance.CurrentLanguage, "m",
				MenuCreateAccountBehaviour.POSTPRO_CREATE_ANONYMOUS, (ok, r) => { });
			GameRun.Until(() => Entries<ChatEntryTheirsBehaviour>(table).Count > 0, 15f, "a bot's answer");
			ChatEntryTheirsBehaviour bot = Entries<ChatEntryTheirsBehaviour>(table)[0];
			// An answer must carry both a sender name and some text.
			Assert.False(string.IsNullOrEmpty(bot.Name));
			Assert.False(string.IsNullOrEmpty(bot.transform.Find("Text").GetComponent<UILabel>().text));
		}

		static List<T> Entries<T>(Transform table) where T : Component
		{
			List<T> entries = new List<T>();
			for (int i = 0; i < table.childCount; i++)
			{
				// Only rows carrying a T component are kept, so event rows and message rows in the
				// same table are told apart by type.
				T entry = table.GetChild(i).GetComponent<T>();
				if (entry != null)
					entries.Add(entry);
			}
			return entries;
		}

		/// <summary>The public chat with its news feed, and the event and their-message entry prefabs.</summary>
		static GameObject BuildPublicChat()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject news = Child(prefabs, "chatItemEvent");
			foreach (string label in new string[] { "Name", "Time", "Text", "Title" })
				Child(news, label).AddComponent<UILabel>();
			Child(news, "Icon").AddComponent<UITexture>();
			Child(news, "buttonToGame").AddComponent<GameItem>();
			news.AddComponent<ChatEntryEventBehaviour>();
			Resources.RegisterPrefab("Online/chatItemEvent", news);
			// Bot answers appear as other players' lines, so that entry prefab is registered too.
			SmartFoxTests.RegisterTheirsEntry();

			// The chat is built inside an inactive root, so its behaviours start together when the
			// root is switched on.
			GameObject online = new GameObject("Online");
			online.SetActive(false);
			online.transform.parent = GameObject.Find("GUIRoot").transform;
			Child(online, "UsersComponent");
			GameObject chat = Child(online, "PublicChat");
			Child(chat, "ChatGridPanel").AddComponent<UIDraggablePanel>();
			Child(chat, "ChatGridPanel/ChatTable").AddComponent<UITablePositioned>();
			Child(chat, "UpperPanel/chatInput").AddComponent<UIInput>();
			Child(chat, "MoreInfoPanel").AddComponent<MoreInfoBehaviour>();
			chat.AddComponent<PublicChatBehaviour>();
			// The events feed's frequency is set to 1 so news shows within the tests' waits.
			chat.AddComponent<ChatEventsBehaviour>().LastEventsFrequency = 1f;
			online.SetActive(true);
			return chat;
		}

		// A new player recommends the game to ana's mail, ana accepts the friendship, and her
		// friends' achievements list the player with the achievement earned on the first login.
		// Then ana removes the friend from the profile popup, and the player's next session deals
		// the removal and lists no friends.
		[Fact]
		public void FriendsAndTheirAchievementsLoad()
		{
			string nick = "pal" + System.Environment.TickCount;
			// A run-unique nick keeps this player's notifications apart from earlier runs'.
			int palId = GameRun.StartAsGuest(nick);
			Transform popup = GameObject.Find("PopupsRoot").transform.Find("PopupRecommendation");
			UIInput input = popup.Find("Popup/FrontPanel/MailInput").gameObject.AddComponent<UIInput>();
			UILabel condition = popup.Find("Popup/FrontPanel/ConditionLabel").GetComponent<UILabel>();
			input.text = "ana@example.com";
			PopupRecommendationBehaviour.instance.ActionMailSendButton();
			// Any non-empty status means the send answered; which status is not the point here.
			GameRun.Until(() => !string.IsNullOrEmpty(condition.text), 15f, "recommendation sent");

			StartAs("ana", "ana123");
			// The friend request reaches ana as a popup naming the new player.
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing && MessagePopupBehaviour.instance.MessageId == Localization.Localize("accept_friend_request", nick), 15f, "friend request");
			Assert.Contains(nick, MessagePopupBehaviour.instance.transform.Find("Popup/FrontPanel/Warning Label").GetComponent<UILabel>().text);
			MessagePopupBehaviour.instance.Accept();
			// IsFriend is the local view; the backend's record is checked next.
			GameRun.Until(() => Account.instance.IsFriend(palId), 15f, "a new friend");
			// the friend list below is the backend's, which holds the friendship once the acceptance is in
			GameRun.Until(() => Pending(palId, "accepted") == 1, 15f, "the acceptance kept");

			GameObject screen = BuildAchievements();
			// SendMessage opens the friends tab by name, as its tab button would.
			screen.SendMessage("FriendsAchivements");
			Transform friends = screen.transform.Find("FriendsRoot/FriendsClippingPanel/Grid");
			GameRun.Until(() => FriendRow(friends, nick) != null, 15f, "the friend's row");
			Transform row = FriendRow(friends, nick);
			Assert.False(screen.transform.Find("FriendsRoot/No Friends").gameObject.activeSelf);
			Transform earned = row.Find("Friend Achivements/Achivements Clipping Panel/Achivements Grid");
			// The friend's first earned achievement is the one given on a first login.
			Assert.Equal(Localization.Localize("achievement_firstgame"), earned.GetChild(0).Find("Title/Label").GetComponent<UILabel>().text);

			// Ana's id is kept now, as her session ends when the player resumes below.
			int anaId = Account.instance.useridInt;
			GameObject profile = GameObject.Find("PopupsRoot").transform.Find("FriendProfile").gameObject;
			row.gameObject.SendMessage("ShowFriendProfile");
			GameRun.Until(() => profile.activeSelf, 15f, "the friend's profile");
			// Removing from the profile must also drop the row from the open friends tab.
			profile.SendMessage("RemoveFriend");
			GameRun.Until(() => FriendRow(friends, nick) == null, 15f, "the friend's row gone");
			// and gone from the list the backend keeps
			bool reloaded = false;
			// Reloading from the backend checks that the removal was stored and not only shown.
			Account.instance.GetFriends((ids, ok) => { reloaded = ok; });
			GameRun.Until(() => reloaded, 15f, "friends reloaded");
			Assert.False(Account.instance.IsFriend(palId));
			// The player has one "removed" notification waiting, dealt on their next session.
			Assert.Equal(1, Pending(palId, "removed"));

			ResumeAs(palId);
			// Resuming as the player deals the removal, so no "removed" notification is left.
			GameRun.Until(() => Pending(palId, "removed") == 0, 15f, "the removal dealt");
			screen = BuildAchievements();
			GameObject noFriends = screen.transform.Find("FriendsRoot/No Friends").gameObject;
			// hidden until the friend list answers
			noFriends.SetActive(false);
			screen.SendMessage("FriendsAchivements");
			GameRun.Until(() => noFriends.activeSelf, 15f, "no friends");
			Assert.False(Account.instance.IsFriend(anaId));
		}

		// A friend request dealt a second time, as another session of ana would show it, and accepted
		// again: the player who asked is told once and counts one friend.
		[Fact]
		public void FriendRequestAcceptedTwiceMakesOneFriendship()
		{
			string nick = "twice" + System.Environment.TickCount;
			int palId = GameRun.StartAsGuest(nick);
			bool sent = false;
			// The recommendation is sent through the backend directly, without the popup, under
			// this guest's user id.
			BackendMethods.RecommendMail(Account.instance.userid, nick, Config.instance.COMMUNITY, "ana@example.com",
				Config.instance.CONCRETE_GAME_NAME, LanguageManager.instance.CurrentLanguage, (ok, r) => { sent = ok; });
			GameRun.Until(() => sent, 15f, "recommendation sent");

			int anaId = StartAs("ana", "ana123");
			string asked = Localization.Localize("accept_friend_request", nick);
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing && MessagePopupBehaviour.instance.MessageId == asked, 15f, "friend request");
			BackendNotification request = null;
			BackendMethods.NotificationsGet(anaId, Config.instance.COMMUNITY, 0, "", (ok, r, notifications) => {
				// The request is the notification whose Config holds the player's nick in quotes.
				request = notifications.Find(n => n.Config.Contains("\"" + nick + "\""));
			});
			GameRun.Until(() => request != null, 15f, "the request");
			MessagePopupBehaviour.instance.Accept();
			// Dealing the same notification again brings up the same request, as another session
			// of ana would.
			new NotificationDealer().DealWithNotification(request);
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing && MessagePopupBehaviour.instance.MessageId == asked, 15f, "the request again");
			MessagePopupBehaviour.instance.Accept();

			ResumeAs(palId);
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing, 15f, "request accepted");
			// The player is told once, with ana's name, however many times she accepted.
			Assert.Equal(Localization.Localize("recommendation_union_succesful", "ana"), MessagePopupBehaviour.instance.MessageId);
			MessagePopupBehaviour.instance.Accept();
			GameRun.Until(() => Pending(palId, "accepted") == 0, 15f, "the acceptance dealt");
			// The player's friend count on the backend stays 1 after the double acceptance.
			Assert.Equal(1, AccountTests.ServerAmount(palId, "friends"));
		}

		static Transform FriendRow(Transform friends, string nick)
		{
			// Rows are matched by the nick label of each FriendRootBehaviour, the first match
			// being returned.
			foreach (FriendRootBehaviour f in friends.GetComponentsInChildren<FriendRootBehaviour>())
				if (f.transform.Find("Friend/Nick/Label").GetComponent<UILabel>().text == nick)
					return f.transform;
			return null;
		}

		/// <summary>The notifications of interactions in that state the user has not been dealt yet.</summary>
		static int Pending(int userId, string state)
		{
			// -1 marks "not answered"; any count, 0 included, ends the wait.
			int pending = -1;
			BackendMethods.NotificationsGet(userId, Config.instance.COMMUNITY, 0, "", (ok, r, notifications) => {
				// A notification's state is matched as a quoted word in its Config text, e.g.
				// "\"accepted\"".
				pending = notifications.FindAll(n => n.Config.Contains("\"" + state + "\"")).Count;
			});
			GameRun.Until(() => pending != -1, 15f, "notifications");
			return pending;
		}

		/// <summary>The achievements screen with its two tabs, the friend profile popup, and the row prefabs.</summary>
		static GameObject BuildAchievements()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject own = Child(prefabs, "Achivement");
			Child(own, "Icon").AddComponent<UISprite>();
			Child(own, "IconBackground").AddComponent<UISprite>();
			Child(own, "Info/Background").AddComponent<UISprite>();
			Child(own, "Info/Description").AddComponent<UILabel>();
			Child(own, "Info/Title").AddComponent<UILabel>();
			Resources.RegisterPrefab("Achieve/Achivement", own);
			GameObject friend = Child(prefabs, "FriendRoot");
			Textured(friend, "Friend/Avatar/Icon");
			Child(friend, "Friend/Avatar/Bandera").AddComponent<UITexture>();
			Child(friend, "Friend/Level/Label").AddComponent<UILabel>();
			Child(friend, "Friend/Nick/Label").AddComponent<UILabel>();
			Child(friend, "Friend Achivements/Achivements Clipping Panel/Achivements Grid").AddComponent<UIGrid>();
			friend.AddComponent<FriendRootBehaviour>();
			Resources.RegisterPrefab("Achieve/FriendRoot", friend);
			GameObject earned = Child(prefabs, "FriendAchivement");
			Child(earned, "Title/Label").AddComponent<UILabel>();
			Child(earned, "Title/Foreground").AddComponent<UISprite>();
			Child(earned, "Icon").AddComponent<UISprite>();
			Resources.RegisterPrefab("Achieve/FriendAchivement", earned);

			GameObject profile = Under("PopupsRoot", "FriendProfile");
			Child(profile, "Nick").AddComponent<UILabel>();
			profile.AddComponent<FriendProfileBehaviour>();

			GameObject screen = Under("GUIRoot", "Achivements");
			Child(screen, "Own Root/OwnClippingPanel/Grid").AddComponent<UIGrid>();
			Child(screen, "FriendsRoot/FriendsClippingPanel/Grid").AddComponent<UIGrid>();
			Child(screen, "FriendsRoot/No Friends");
			foreach (string tab in new string[] { "My Achivements", "Friends Achivements" })
			{
				Child(screen, "FramePanel/Left Options/" + tab + "/BackgroundOn");
				Child(screen, "FramePanel/Left Options/" + tab + "/BackgroundOff");
			}
			screen.AddComponent<AchivementsBehaviour>();
			screen.SetActive(true);
			// Switched on and off again so the profile's start-up runs once while the popup stays
			// hidden until a friend's profile is shown.
			profile.SetActive(true);
			profile.SetActive(false);
			return screen;
		}

		static int StartAs(string userName, string password)
		{
			StartLoginScene();
			// LogIn gives the player's id, which StartAs passes back.
			return LogIn(userName, password);
		}

		/// <summary>A later session of a player the game has kept, as a guest's is.</summary>
		static void ResumeAs(int userId)
		{
			StartLoginScene();
			// No password: the stored user id plus LoginSuccessful resumes the session the way a
			// kept guest's is.
			Account.instance.userid = userId.ToString();
			StartGameManagerBehaviour.instance.LoginSuccessful();
			// Waits up to 20 seconds for the game manager to reach LOGGED_IN.
			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
		}

		/// <summary>Logged out, with the popups and bars a login reaches.</summary>
		static void StartLoginScene()
		{
			GameRun.StartLoggedOut();
			// Each login in these tests reaches the message popup, rewards popup and bar, so they
			// are built before it.
			BuildMessagePopup();
			BuildRewardsPopup();
			BuildToroBar();
		}

		/// <summary>The members of the team as the backend holds them, or null once it is gone.</summary>
		static List<Dictionary<string, object>> Members(int teamId)
		{
			List<Dictionary<string, object>> members = null;
			// A separate flag is needed because null is itself an answer: the team is gone.
			bool answered = false;
			BackendMethods.TeamGetInfo(teamId, (ok, r) => {
				if (ok)
				{
					members = new List<Dictionary<string, object>>();
					// Members come nested under "team" then "members" in the response, each as a
					// dictionary.
					foreach (object m in (r.Response["team"] as Dictionary<string, object>)["members"] as List<object>)
						members.Add(m as Dictionary<string, object>);
				}
				answered = true;
			});
			GameRun.Until(() => answered, 15f, "team info");
			return members;
		}

		/// <summary>As MyTeamBehaviour.ShowPlayerDetails does: the row's data, then the popup.</summary>
		static void ShowPlayer(MyTeamPlayerInfo info, Dictionary<string, string> data)
		{
			// The data is saved on the popup before it is shown, the same order MyTeamBehaviour
			// uses.
			info.SaveData(data);
			MenuControllerBehaviour.instance.ShowPopup(info.gameObject);
		}

		static Dictionary<string, string> PlayerData(int userId, int teamId, int captainId)
		{
			// Only user, team and captain vary between calls; the other fields are the same for
			// every player.
			return new Dictionary<string, string>() {
				{"userId", userId.ToString()}, {"teamId", teamId.ToString()}, {"captainId", captainId.ToString()},
				{"userName", "player"}, {"icon", ""}, {"userFlag", ""}, {"playerPoints", "0"}
			};
		}

		/// <summary>The under-level notice that the create popup may show on open.</summary>
		static void CloseLevelNotice()
		{
			// Hidden with no action, so closing the notice triggers nothing else.
			if (MessagePopupBehaviour.instance.IsShowing)
				MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
		}

		static GameObject Textured(GameObject root, string path)
		{
			GameObject o = Child(root, path);
			o.AddComponent<UITexture>();
			// Both a UITexture and a Texture2DCached, as the menus' icon objects hold.
			o.AddComponent<Texture2DCached>();
			return o;
		}

		/// <summary>The competitions menu with its team list buttons, create popup and my-team content.</summary>
		static GameObject BuildCompetitionsMenu()
		{
			GameObject menu = Under("GUIRoot", "CompetitionsMenu");
			Child(menu, "BackPanel/Folder/Tabs/MyTeamButton").AddComponent<UICheckbox>();
			Child(menu, "BackPanel/Folder/Tabs/Teams").AddComponent<UICheckbox>();
			Child(menu, "InvitatePopup");
			Child(menu, "NoTeamScreen");

			GameObject teams = Child(menu, "TeamsContent/Teams");
			Child(teams, "Inner/NewTeamButton");
			Child(teams, "Inner/myPosButton");
			teams.AddComponent<TeamsBehaviour>();

			GameObject create = Child(menu, "CreateTeamPopup");
			// The create popup stays inactive until the no-team screen's create button opens it.
			create.SetActive(false);
			Child(create, "Popup/Folder/InputCreateTeamPanel/CreateInput").AddComponent<UIInput>();
			Child(create, "Popup/Folder/InputCreateTeamPanel/CreateInput/Label").AddComponent<UILabel>();
			// the flag picker as a first open leaves it
			Child(create, "Popup/BanderaRoot/BanderaPanel/BanderaGrid/Bandera1");
			Child(create, "Popup/BanderaRoot/Background").AddComponent<UIGameObjectStrech>();
			Textured(create, "Popup/Bandera/Texture");
			Textured(create, "Popup/Folder/avatarPlayer");
			Child(create, "Popup/Folder/createamButton/Label").AddComponent<UILabel>();
			Child(create, "Popup/Folder/titlePopup").AddComponent<UILabel>();
			create.AddComponent<CreateTeamPopupBehaviour>();

			GameObject myTeam = Child(menu, "MyTeamContent");
			// Inactive at first; the menu switches to it once the player has a team.
			myTeam.SetActive(false);
			Textured(myTeam, "TeamInfo/iconTeam");
			Child(myTeam, "TeamInfo/nameTeam").AddComponent<UILabel>();
			Child(myTeam, "TeamInfo/posTeam").AddComponent<UILabel>();
			myTeam.transform.Find("TeamInfo").gameObject.AddComponent<MyTeamInfoBehaviour>();
			Child(myTeam, "ListPlayers").AddComponent<UITablePositioned>();
			myTeam.transform.Find("ListPlayers").gameObject.AddComponent<MyTeamPlayerList>();
			GameObject competition = Child(myTeam, "CompetitionInfo");
			foreach (string label in new string[] { "CompetitionName", "CompetitionDescription", "CompetitionAmountText", "CompetitionPoints", "CompetitionAwardText" })
				Child(competition, "InfoContainer/" + label).AddComponent<UILabel>();
			Child(competition, "InfoContainer/ComingCompetition/Progressbar/Progress").AddComponent<UISprite>();
			Child(competition, "InfoContainer/ComingCompetition/DescriptionCompetition").AddComponent<UILabel>();
			competition.transform.Find("InfoContainer/ComingCompetition").gameObject.AddComponent<CompetitionProgressBarBehaviour>();
			Child(competition, "InfoContainer/ButtonCompite");
			competition.AddComponent<MyTeamInfoCompetition>();
			myTeam.AddComponent<MyTeamBehaviour>();

			menu.AddComponent<CompetitionsMenuBehaviour>();
			// Switched on last, so every behaviour starts with the whole layout built.
			menu.SetActive(true);
			return menu;
		}

		/// <summary>A row of the team list, as the list's prefab holds it.</summary>
		static CompetitionTeamListItem BuildTeamRow(GameObject menu)
		{
			GameObject row = new GameObject("Team0001");
			// Built inactive and activated once its labels exist, so its component starts with
			// them in place.
			row.SetActive(false);
			row.transform.parent = menu.transform.Find("TeamsContent");
			Child(row, "TeamStatus/InfoText").AddComponent<UILabel>();
			Child(row, "TeamStatus/ButtonJoin/Button/Label").AddComponent<UILabel>();
			Textured(row, "teamIcon");
			Child(row, "TeamPos").AddComponent<MultiLabel>();
			foreach (string label in new string[] { "trophyAmount", "TeamName", "TeamPoints" })
				Child(row, label).AddComponent<UILabel>();
			CompetitionTeamListItem item = row.AddComponent<CompetitionTeamListItem>();
			row.SetActive(true);
			return item;
		}

		/// <summary>The member detail popup, pointed at the competitions menu as in the inspector.</summary>
		static MyTeamPlayerInfo BuildPlayerInfo(GameObject menu)
		{
			GameObject popup = Under("PopupsRoot", "PlayerInfoDetail");
			foreach (string label in new string[] { "playerName", "playerRounds", "playerPoints" })
				Child(popup, "infoFolder/" + label + "/Label").AddComponent<UILabel>();
			Textured(popup, "infoFolder/playerAvatar");
			Textured(popup, "infoFolder/playerFlag");
			Child(popup, "buttonsFolder/teamOptions").AddComponent<UITablePositioned>();
			Child(popup, "buttonsFolder/teamOptions/banButton/Button/Label").AddComponent<UILabel>();
			Child(popup, "buttonsFolder/teamOptions/banButton/Button/Icon").AddComponent<UISprite>();
			Child(popup, "buttonsFolder/teamOptions/promoteButton/Button/Label").AddComponent<UILabel>();
			MyTeamPlayerInfo info = popup.AddComponent<MyTeamPlayerInfo>();
			// Set as the inspector would set it, so the popup's actions reach this session's menu.
			info.competitionsMenu = menu;
			return info;
		}
	}
}
