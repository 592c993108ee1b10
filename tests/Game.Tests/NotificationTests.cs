using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class NotificationTests
	{
		/// <summary>
		/// A guest recommends ana by mail; when ana logs in, the friendship request is shown, accepted,
		/// and marked notified on the server.
		/// </summary>
		[Fact]
		public void FriendRequestIsDealtAndMarkedNotified()
		{
			int guest = GameRun.StartAsGuest("recommender");
			bool sent = false;
			BackendMethods.RecommendMail(Account.instance.userid, Account.instance.UserName, Config.instance.COMMUNITY, "ana@example.com",
				Config.instance.CONCRETE_GAME_NAME, LanguageManager.instance.CurrentLanguage, delegate(bool ok, BackendResponse response) { sent = ok; });
			GameRun.Until(() => sent, 10f, "recommendation sent");
			StartGameManagerBehaviour.instance.Logout();
			GameRun.BuildMessagePopup();
			int ana = GameRun.LogIn("ana", "ana123");

			// Every request shown is accepted, as the player would, until the guest is ana's friend.
			Stopwatch watch = Stopwatch.StartNew();
			while (!Friends(ana).Contains(guest) && watch.Elapsed.TotalSeconds < 20)
			{
				GameRun.Until(() => MessagePopupBehaviour.instance.IsShown, 20f, "a notification popup");
				MessagePopupBehaviour.instance.Accept();
				EngineLoop.RunFrames(10);
			}
			Assert.Contains(guest, Friends(ana));

			List<BackendNotification> pending = null;
			BackendMethods.NotificationsGet(ana, Config.instance.COMMUNITY, 0L, "", delegate(bool ok, BackendResponse response, List<BackendNotification> notifications) {
				pending = notifications;
			});
			GameRun.Until(() => pending != null, 10f, "NotificationsGet");
			foreach (BackendNotification notification in pending)
				Assert.DoesNotContain("\"user1Id\":" + guest + ",", notification.Config);
		}

		/// <summary>
		/// A notification with a type the game does not know is not made; one with an unknown action,
		/// or with a context that is not a dictionary, is made with no action.
		/// </summary>
		[Fact]
		public void NotificationWithUnknownValuesParses()
		{
			Assert.Null(Notification.Parse(new Dictionary<string, object> { { "id", 1 }, { "type", "poll" } }));
			Notification unknownAction = Notification.Parse(new Dictionary<string, object> { { "id", 2 }, { "type", "action" },
				{ "context", new Dictionary<string, object> { { "action", "share" } } } });
			Assert.Equal(Notification.NotificationAction.none, unknownAction.Action);
			Notification listContext = Notification.Parse(new Dictionary<string, object> { { "id", 3 }, { "type", "message" }, { "context", new List<object>() } });
			Assert.Equal(Notification.NotificationAction.none, listContext.Action);
		}

		static List<int> Friends(int userId)
		{
			List<int> friends = null;
			BackendMethods3.GetUserInfo(userId, GameInfo.instance.GameObjects.GetId("friends").ToString(), string.Empty, Config.instance.CONCRETE_GAME_NAME, EldeZo.instance.AppId,
				delegate(bool ok, BackendResponse response) {
					friends = new List<int>();
					foreach (int id in (IList)response.Response["friends"])
						friends.Add(id);
				});
			GameRun.Until(() => friends != null, 10f, "GetUserInfo friends");
			return friends;
		}
	}
}
