using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Teams, competitions, rankings, chat feed, friends and recommendations (issue [09]), through the
	/// menus' own methods, with the few scene objects they look up built here.
	/// </summary>
	public class SocialTests
	{
		// J18: bruno creates a team paying its price, ana asks to join, bruno accepts the request that
		// reaches him as a notification, promotes ana, ana expels bruno and deletes the team.
		[Fact]
		public void TeamIsCreatedJoinedPromotedExpelledAndDeleted()
		{
			string teamName = "Lions" + System.Environment.TickCount;
			int brunoId = StartAs("bruno", "bruno123");
			GameObject menu = BuildCompetitionsMenu();
			int credits = Account.instance.Credits;
			CreateTeamPopupBehaviour create = menu.transform.Find("CreateTeamPopup").GetComponent<CreateTeamPopupBehaviour>();
			// the no-team screen's create button
			menu.transform.Find("MyTeamContent").GetComponent<MyTeamBehaviour>().GoToCreate();
			CloseLevelNotice();
			create.transform.Find("Popup/Folder/InputCreateTeamPanel/CreateInput").GetComponent<UIInput>().text = teamName;
			create.Create();
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing, 15f, "creation popup");
			Assert.Equal(Localization.Localize("TeamCreationSuceed", teamName), MessagePopupBehaviour.instance.MessageId);
			Assert.Equal(credits - create.Price, Account.instance.Credits);
			MessagePopupBehaviour.instance.Accept();
			GameObject myPos = menu.transform.Find("TeamsContent/Teams/Inner/myPosButton").gameObject;
			GameRun.Until(() => myPos.activeSelf, 15f, "my-position button of a player with a team");

			// found by name, as the team list's search asks
			int teamId = 0;
			BackendMethods3.FindTeams(teamName, Config.instance.COMMUNITY, callback: (ok, r) => {
				teamId = (int)((r.Response["teams"] as List<object>)[0] as Dictionary<string, object>)["id"];
			});
			GameRun.Until(() => teamId != 0, 15f, "team found");

			int anaId = StartAs("ana", "ana123");
			menu = BuildCompetitionsMenu();
			menu.GetComponent<CompetitionsMenuBehaviour>().ShowTeams();
			CompetitionTeamListItem row = BuildTeamRow(menu);
			row.Init(1, 0, teamName, "", 0, teamId.ToString(), false, members: 1);
			row.ShowJoinPetition();
			Assert.True(MessagePopupBehaviour.instance.IsShowing);
			MessagePopupBehaviour.instance.Accept();
			GameRun.Until(() => MessagePopupBehaviour.instance.MessageId == Localization.Localize("GoodLuckRequestSent"), 15f, "request sent");

			// the owner gets the request on login and accepts it
			StartAs("bruno", "bruno123");
			menu = BuildCompetitionsMenu();
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShowing, 15f, "join request popup");
			Assert.Equal(Localization.Localize("accept_team_request", "ana"), MessagePopupBehaviour.instance.MessageId);
			MessagePopupBehaviour.instance.Accept();
			GameRun.Until(() => Members(teamId).Count == 2, 15f, "ana joined");
			// J19: my team's screen loads the competition in progress and the team
			UILabel competitionName = menu.transform.Find("MyTeamContent/CompetitionInfo/InfoContainer/CompetitionName").GetComponent<UILabel>();
			GameRun.Until(() => competitionName.text == Localization.Localize("competition_current"), 15f, "my team's competition");
			UILabel shownTeam = menu.transform.Find("MyTeamContent/TeamInfo/nameTeam").GetComponent<UILabel>();
			GameRun.Until(() => shownTeam.text == teamName, 15f, "my team's name");

			MyTeamPlayerInfo info = BuildPlayerInfo(menu);
			ShowPlayer(info, PlayerData(anaId, teamId, brunoId));
			info.gameObject.SendMessage("PromoteUser");
			GameRun.Until(() => (bool)Members(teamId)[1]["isOwner"], 15f, "ana promoted");

			StartAs("ana", "ana123");
			menu = BuildCompetitionsMenu();
			info = BuildPlayerInfo(menu);
			ShowPlayer(info, PlayerData(brunoId, teamId, anaId));
			info.gameObject.SendMessage("BanPlayer");
			MessagePopupBehaviour.instance.Cancel();
			GameRun.Until(() => Members(teamId).Count == 1, 15f, "bruno expelled");

			ShowPlayer(info, PlayerData(anaId, teamId, anaId));
			info.gameObject.SendMessage("BanPlayer");
			MessagePopupBehaviour.instance.Cancel();
			GameRun.Until(() => menu.transform.Find("TeamsContent").gameObject.activeSelf, 15f, "back to the team list");
			Assert.Null(Members(teamId));
		}

		// [12] The team list ranked on "ToroFunCompetition"+id while the game awards and reads team points
		// under "AlbeRixCompetition"+id (PointReward, MyTeamBehaviour): a team with points had no position.
		[Fact]
		public void TeamListFindsMyTeamWithTheCompetitionPointsItWasGiven()
		{
			int userId = StartAs("bruno", "bruno123");
			int teamId = 0;
			BackendMethods3.TeamCreate(userId, "Scorers" + System.Environment.TickCount, "", Config.instance.COMMUNITY, new List<string>() { "" }, (ok, r) => {
				teamId = (int)r.Response["teamId"];
			});
			GameRun.Until(() => teamId != 0, 15f, "team created");
			// the points a competition round gives the team, as PointReward sends them
			bool given = false;
			BackendMethods3.NotifyObjectConsecution3("AlbeRixCompetition1", Config.instance.COMMUNITY, ConsecutionMotiveV3.got, teamId,
				Config.instance.CONCRETE_GAME_NAME, 30, 1, Config.instance.COMMUNITY, (ok, r) => { given = ok; });
			GameRun.Until(() => given, 15f, "points given");

			GameObject list = new GameObject("TeamList");
			list.SetActive(false);
			list.transform.parent = GameObject.Find("GUIRoot").transform;
			Child(list, "TeamsTable").AddComponent<UIGrid>();
			list.AddComponent<UIDraggablePanel>();
			TeamListBehaviour teams = list.AddComponent<TeamListBehaviour>();
			list.SetActive(true);
			EngineLoop.Run(1f);
			teams.GoToMyPosition();
			EngineLoop.Run(1.5f);
			Assert.NotEqual(Localization.Localize("teams_has_no_points"), MessagePopupBehaviour.instance.MessageId);
			BackendMethods.TeamDelete(teamId, (ok, r) => { given = false; });
			GameRun.Until(() => !given, 15f, "team deleted");
		}

		// J22: a recommendation mail is sent and its status shown; the same address again is pending.
		[Fact]
		public void RecommendationMailShowsItsStatus()
		{
			GameRun.StartAsGuest("recommender");
			Transform popup = GameObject.Find("PopupsRoot").transform.Find("PopupRecommendation");
			UIInput input = popup.Find("Popup/FrontPanel/MailInput").gameObject.AddComponent<UIInput>();
			UILabel condition = popup.Find("Popup/FrontPanel/ConditionLabel").GetComponent<UILabel>();
			string mail = "friend" + System.Environment.TickCount + "@example.com";

			input.text = mail;
			PopupRecommendationBehaviour.instance.ActionMailSendButton();
			GameRun.Until(() => condition.text == Localization.Localize("recommendation_mail_continue"), 15f, "sent status");
			input.text = mail;
			PopupRecommendationBehaviour.instance.ActionMailSendButton();
			GameRun.Until(() => condition.text == Localization.Localize("recommendation_pending"), 15f, "pending status");
		}

		// J19: the competition teaser shows the competition in progress.
		[Fact]
		public void CompetitionTeaserShowsTheCompetitionInProgress()
		{
			GameRun.StartLoggedOut();
			GameObject module = new GameObject("CompetitionModule");
			module.SetActive(false);
			Child(module, "ActualCompetition/TitleCompetition").AddComponent<UILabel>();
			Child(module, "ActualCompetition/DescriptionCompetition").AddComponent<UILabel>();
			Child(module, "ComingCompetition");
			module.AddComponent<CompetitionModuleBehaviour>();
			module.SetActive(true);
			UILabel title = module.transform.Find("ActualCompetition/TitleCompetition").GetComponent<UILabel>();
			GameRun.Until(() => title.text == Localization.Localize("competition_current"), 15f, "competition title");
			Assert.Equal(Localization.Localize("competition_current_desc"), module.transform.Find("ActualCompetition/DescriptionCompetition").GetComponent<UILabel>().text);
		}

		static int StartAs(string userName, string password)
		{
			GameRun.StartLoggedOut();
			BuildMessagePopup();
			GameObject rewards = new GameObject("RewardsPopup");
			rewards.transform.parent = GameObject.Find("PopupsRoot").transform;
			Child(rewards, "Popup/Rewards/Grid").AddComponent<UITablePositioned>();
			Child(rewards, "Popup/LevelUp");
			Child(rewards, "Popup/Vip");
			rewards.AddComponent<RewardsBehaviour>();
			GameObject toroBar = new GameObject("ToroBarRoot");
			Child(toroBar, "ToroBar/ToroBarLeft/MiniProfile/AvatarImg").AddComponent<BoxCollider>();
			Child(toroBar, "ToroBar/ToroBarRight/ToroBarRight070/ToroBarButton");
			toroBar.AddComponent<ToroBarBehaviour>();
			// the scene holds the word list on the perpetuous object
			PerpetuousObjectBehaviour.Instance.gameObject.AddComponent<BlackListBehaviour>();
			bool answered = false;
			BackendMethods.DoLoginInn(userName, password, (bool result, BackendResponse response) => {
				Assert.True(result);
				Account.instance.userid = ((int)response.Response["userId"]).ToString();
				StartGameManagerBehaviour.instance.LoginSuccessful();
				answered = true;
			});
			GameRun.Until(() => answered, 15f, "login of " + userName);
			GameRun.Until(() => StartGameManagerBehaviour.instance.State == StartGameManagerBehaviour.AccountState.LOGGED_IN, 20f, "LOGGED_IN");
			return Account.instance.useridInt;
		}

		/// <summary>The members of the team as the backend holds them, or null once it is gone.</summary>
		static List<Dictionary<string, object>> Members(int teamId)
		{
			List<Dictionary<string, object>> members = null;
			bool answered = false;
			BackendMethods.TeamGetInfo(teamId, (ok, r) => {
				if (ok)
				{
					members = new List<Dictionary<string, object>>();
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
			info.SaveData(data);
			MenuControllerBehaviour.instance.ShowPopup(info.gameObject);
		}

		static Dictionary<string, string> PlayerData(int userId, int teamId, int captainId)
		{
			return new Dictionary<string, string>() {
				{"userId", userId.ToString()}, {"teamId", teamId.ToString()}, {"captainId", captainId.ToString()},
				{"userName", "player"}, {"icon", ""}, {"userFlag", ""}, {"playerPoints", "0"}
			};
		}

		/// <summary>The under-level notice that the create popup may show on open.</summary>
		static void CloseLevelNotice()
		{
			if (MessagePopupBehaviour.instance.IsShowing)
				MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
		}

		static GameObject Child(GameObject root, string path)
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

		static GameObject Textured(GameObject root, string path)
		{
			GameObject o = Child(root, path);
			o.AddComponent<UITexture>();
			o.AddComponent<Texture2DCached>();
			return o;
		}

		static void BuildMessagePopup()
		{
			GameObject root = new GameObject("MessagePopup");
			root.SetActive(false);
			root.transform.parent = GameObject.Find("PopupsRoot").transform;
			Child(root, "Popup/FrontPanel/Action Button/Label").AddComponent<UILabel>();
			Child(root, "Popup/FrontPanel/Cancel Button/Label").AddComponent<UILabel>();
			Child(root, "Popup/FrontPanel/Warning Label").AddComponent<UILabel>();
			Child(root, "Popup/FrontPanel/Stacktrace Label").AddComponent<UILabel>();
			Child(root, "Popup/FrontPanel/Icon").AddComponent<UITexture>();
			Child(root, "Popup/FrontPanel/UnlockedIcon").AddComponent<UISprite>();
			Child(root, "Popup/FrontPanel/Quit Button");
			Child(root, "Popup/FrontPanel/UnlockedIconBackground");
			Child(root, "Popup/BackPanel/Popup Background");
			MessagePopupBehaviour popup = root.AddComponent<MessagePopupBehaviour>();
			MessagePopup message = new MessagePopup();
			message.id = "default";
			message.sound = new SoundConfig();
			popup.popups = new List<MessagePopup>() { message };
			root.SetActive(true);
		}

		/// <summary>The competitions menu with its team list buttons, create popup and my-team content.</summary>
		static GameObject BuildCompetitionsMenu()
		{
			GameObject menu = new GameObject("CompetitionsMenu");
			menu.SetActive(false);
			menu.transform.parent = GameObject.Find("GUIRoot").transform;
			Child(menu, "BackPanel/Folder/Tabs/MyTeamButton").AddComponent<UICheckbox>();
			Child(menu, "BackPanel/Folder/Tabs/Teams").AddComponent<UICheckbox>();
			Child(menu, "InvitatePopup");
			Child(menu, "NoTeamScreen");

			GameObject teams = Child(menu, "TeamsContent/Teams");
			Child(teams, "Inner/NewTeamButton");
			Child(teams, "Inner/myPosButton");
			teams.AddComponent<TeamsBehaviour>();

			GameObject create = Child(menu, "CreateTeamPopup");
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
			menu.SetActive(true);
			return menu;
		}

		/// <summary>A row of the team list, as the list's prefab holds it.</summary>
		static CompetitionTeamListItem BuildTeamRow(GameObject menu)
		{
			GameObject row = new GameObject("Team0001");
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
			GameObject popup = new GameObject("PlayerInfoDetail");
			popup.SetActive(false);
			popup.transform.parent = GameObject.Find("PopupsRoot").transform;
			foreach (string label in new string[] { "playerName", "playerRounds", "playerPoints" })
				Child(popup, "infoFolder/" + label + "/Label").AddComponent<UILabel>();
			Textured(popup, "infoFolder/playerAvatar");
			Textured(popup, "infoFolder/playerFlag");
			Child(popup, "buttonsFolder/teamOptions").AddComponent<UITablePositioned>();
			Child(popup, "buttonsFolder/teamOptions/banButton/Button/Label").AddComponent<UILabel>();
			Child(popup, "buttonsFolder/teamOptions/banButton/Button/Icon").AddComponent<UISprite>();
			Child(popup, "buttonsFolder/teamOptions/promoteButton/Button/Label").AddComponent<UILabel>();
			MyTeamPlayerInfo info = popup.AddComponent<MyTeamPlayerInfo>();
			info.competitionsMenu = menu;
			return info;
		}
	}
}
