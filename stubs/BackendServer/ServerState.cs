// Stand-in for the game's backend server: the state it keeps for one run and the actions that read and change it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BackendStandIn
{
	internal class ActionFailure : Exception
	{
		public int Code;
		public string Type;

		public ActionFailure(int code, string type, string message) : base(message)
		{
			Code = code;
			Type = type;
		}
	}

	internal class User
	{
		public int Id;
		public string UserName, Password, Email, Gender, Country, Language, Avatar, AvatarConfig, FbId, FbAccessToken;
		public bool Intern;
		public int Logins;
		public List<DateTime> LoginDates = new List<DateTime>();
		public int GamesPlayed;
		public int Wins;
		public List<int> Friends = new List<int>();
	}

	internal class Team
	{
		public int Id;
		public string Name, Description;
		public List<string> Properties = new List<string>();
		public int OwnerId;
		public List<int> Members = new List<int>();
	}

	internal class AmountRecord
	{
		public int EntityId;
		public string ProgId;
		public int Amount;
		public DateTime Time;
	}

	internal class Interaction
	{
		public int Id;
		public string Type, State;
		public int User1Id, User2Id, TeamId;
		public string User1Name, User2Name, Keys;
		public string NotificationType;
	}

	internal class Notification
	{
		public long Id;
		public int UserId;
		public string Type;
		public Dictionary<string, object> Config;
		public DateTime Date;
		public bool Notified;
	}

	internal class Transaction
	{
		public string Id;
		public int UserId;
		public int Amount;
		public int Status;
		public bool Notified;
	}

	internal class ServerState
	{
		const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
		const string CREDITS = "credits";
		static readonly string[] PERIODS = new string[] { "global", "monthly", "weekly", "daily" };

		// Catalogue
		List<Dictionary<string, object>> catalogue = new List<Dictionary<string, object>>();
		Dictionary<int, Dictionary<string, object>> objectsById = new Dictionary<int, Dictionary<string, object>>();
		Dictionary<string, Dictionary<string, object>> objectsByProgId = new Dictionary<string, Dictionary<string, object>>();
		// Objects named by progId only (competition points, rounds...), created on first use
		Dictionary<string, int> dynamicIds = new Dictionary<string, int>();
		int nextDynamicId = 900000;

		Dictionary<int, User> users = new Dictionary<int, User>();
		Dictionary<int, Team> teams = new Dictionary<int, Team>();
		// Users and teams share one id sequence, so an entity id names one of them only
		int nextEntityId = 1000;
		Dictionary<int, Dictionary<string, int>> amounts = new Dictionary<int, Dictionary<string, int>>();
		List<AmountRecord> records = new List<AmountRecord>();
		Dictionary<int, Interaction> interactions = new Dictionary<int, Interaction>();
		int nextInteractionId = 1;
		List<Notification> notifications = new List<Notification>();
		long nextNotificationId = 1;
		List<Transaction> transactions = new List<Transaction>();
		List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();
		int nextEventId = 1;
		List<Dictionary<string, object>> competitions = new List<Dictionary<string, object>>();
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		int nextDevice = 1;
		Random random = new Random();

		public ServerState(string gameObjectsPath, string usersPath)
		{
			var data = (Dictionary<string, object>)Json.Decode(File.ReadAllText(gameObjectsPath));
			foreach (object o in (List<object>)data["objects"])
			{
				var obj = (Dictionary<string, object>)o;
				catalogue.Add(obj);
				objectsById[(int)obj["id"]] = obj;
				objectsByProgId[(string)obj["progid"]] = obj;
			}

			var seed = (Dictionary<string, object>)Json.Decode(File.ReadAllText(usersPath));
			foreach (object o in (List<object>)seed["users"])
			{
				var u = (Dictionary<string, object>)o;
				User user = NewUser(Text(u, "username"), Text(u, "gender"), Text(u, "country"), Text(u, "language"));
				user.Password = Text(u, "password");
				user.Email = Text(u, "email");
				user.Intern = true;
				if (u.ContainsKey("objects"))
				{
					foreach (var entry in (Dictionary<string, object>)u["objects"])
						AddAmount(user.Id, entry.Key, Convert.ToInt32(entry.Value), true);
				}
			}
			if (seed.ContainsKey("competitions"))
			{
				foreach (object o in (List<object>)seed["competitions"])
					competitions.Add((Dictionary<string, object>)o);
			}
		}

		static string Text(IDictionary d, string key)
		{
			return d.Contains(key) && d[key] != null ? d[key].ToString() : "";
		}

		#region parameters

		static string Param(Dictionary<string, string> p, string name, string def = null)
		{
			string value;
			return p.TryGetValue(name, out value) ? value : def;
		}

		static int IntParam(Dictionary<string, string> p, string name, int def = 0)
		{
			int value;
			string text = Param(p, name);
			return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
		}

		static bool BoolParam(Dictionary<string, string> p, string name)
		{
			string text = Param(p, name, "");
			return text.Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		User UserParam(Dictionary<string, string> p, string name)
		{
			User user;
			if (!users.TryGetValue(IntParam(p, name, int.MinValue), out user))
				throw new ActionFailure(1, "UnknownUser", "Unknown user");
			return user;
		}

		Team TeamParam(Dictionary<string, string> p)
		{
			Team team;
			if (!teams.TryGetValue(IntParam(p, "teamId", int.MinValue), out team))
				throw new ActionFailure(4, "UnknownTeam", "Unknown team");
			return team;
		}

		/// <summary>
		/// A period parameter: a mask of 1 global, 2 monthly, 4 weekly, 8 daily. None gives global.
		/// </summary>
		static List<string> PeriodsParam(Dictionary<string, string> p, string name)
		{
			var result = new List<string>();
			string text = Param(p, name);
			if (string.IsNullOrEmpty(text))
				result.Add("global");
			else
			{
				int mask = int.Parse(text);
				for (int i = 0; i < PERIODS.Length; i++)
					if ((mask & (1 << i)) != 0)
						result.Add(PERIODS[i]);
			}
			return result;
		}

		#endregion

		#region objects and amounts

		Dictionary<string, object> ObjectByKey(string key)
		{
			int id;
			Dictionary<string, object> obj;
			return int.TryParse(key, out id) && objectsById.TryGetValue(id, out obj) ? obj : null;
		}

		string ProgIdOf(int id)
		{
			Dictionary<string, object> obj;
			if (objectsById.TryGetValue(id, out obj))
				return (string)obj["progid"];
			foreach (var entry in dynamicIds)
				if (entry.Value == id)
					return entry.Key;
			throw new ActionFailure(4, "UnknownObject", "Unknown object " + id);
		}

		int IdOf(string progId)
		{
			Dictionary<string, object> obj;
			if (objectsByProgId.TryGetValue(progId, out obj))
				return (int)obj["id"];
			int id;
			if (!dynamicIds.TryGetValue(progId, out id))
			{
				id = nextDynamicId++;
				dynamicIds[progId] = id;
			}
			return id;
		}

		string TypeOf(string progId)
		{
			Dictionary<string, object> obj;
			return objectsByProgId.TryGetValue(progId, out obj) ? (string)obj["type"] : "counter";
		}

		/// <summary>The progId named by "progId", or by the id in "objectId".</summary>
		string ObjectParam(Dictionary<string, string> p)
		{
			string progId = Param(p, "progId");
			if (!string.IsNullOrEmpty(progId))
				return progId;
			return ProgIdOf(IntParam(p, "objectId", int.MinValue));
		}

		int Amount(int entityId, string progId)
		{
			Dictionary<string, int> owned;
			int amount;
			return amounts.TryGetValue(entityId, out owned) && owned.TryGetValue(progId, out amount) ? amount : 0;
		}

		int SetAmount(int entityId, string progId, int amount)
		{
			Dictionary<string, int> owned;
			if (!amounts.TryGetValue(entityId, out owned))
			{
				owned = new Dictionary<string, int>();
				amounts[entityId] = owned;
			}
			owned[progId] = amount;
			return amount;
		}

		/// <summary>Adds to the entity's amount; a gain is also recorded for the rankings.</summary>
		int AddAmount(int entityId, string progId, int delta, bool ranked)
		{
			if (ranked && delta > 0)
				records.Add(new AmountRecord() { EntityId = entityId, ProgId = progId, Amount = delta, Time = DateTime.Now });
			return SetAmount(entityId, progId, Amount(entityId, progId) + delta);
		}

		/// <summary>Takes the amount, or fails (code 6) when the entity holds less.</summary>
		int Take(int entityId, string progId, int amount)
		{
			if (Amount(entityId, progId) < amount)
				throw new ActionFailure(6, "NotEnough", "Not enough " + progId);
			return AddAmount(entityId, progId, -amount, false);
		}

		Dictionary<string, object> EntityObject(int entityId, string progId)
		{
			return new Dictionary<string, object>() {
				{"id", IdOf(progId)},
				{"progId", progId},
				{"type", TypeOf(progId)},
				{"amount", Amount(entityId, progId)}
			};
		}

		#endregion

		#region rankings

		static bool InPeriod(DateTime time, string period)
		{
			DateTime now = DateTime.Now;
			switch (period)
			{
			case "daily":
				return time.Date == now.Date;
			case "weekly":
				int sinceMonday = ((int)now.DayOfWeek + 6) % 7;
				return time.Date >= now.Date.AddDays(-sinceMonday);
			case "monthly":
				return time.Year == now.Year && time.Month == now.Month;
			default:
				return true;
			}
		}

		/// <summary>The entities holding gains of progId in the period, highest first.</summary>
		List<KeyValuePair<int, int>> Ranking(string progId, string period)
		{
			var sums = new Dictionary<int, int>();
			foreach (AmountRecord record in records)
			{
				if (record.ProgId != progId || !InPeriod(record.Time, period))
					continue;
				int sum;
				sums.TryGetValue(record.EntityId, out sum);
				sums[record.EntityId] = sum + record.Amount;
			}
			var list = new List<KeyValuePair<int, int>>(sums);
			list.Sort(delegate (KeyValuePair<int, int> a, KeyValuePair<int, int> b) {
				int c = b.Value.CompareTo(a.Value);
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			return list;
		}

		/// <summary>{position, amount}; position -1 when the entity has nothing in the period.</summary>
		Dictionary<string, object> Position(string progId, string period, int entityId)
		{
			List<KeyValuePair<int, int>> ranking = Ranking(progId, period);
			for (int i = 0; i < ranking.Count; i++)
				if (ranking[i].Key == entityId)
					return new Dictionary<string, object>() { { "position", i + 1 }, { "amount", ranking[i].Value } };
			return new Dictionary<string, object>() { { "position", -1 }, { "amount", 0 } };
		}

		string EntityName(int entityId)
		{
			User user;
			Team team;
			if (users.TryGetValue(entityId, out user))
				return user.UserName;
			return teams.TryGetValue(entityId, out team) ? team.Name : "";
		}

		#endregion

		#region users

		User NewUser(string userName, string gender, string country, string language)
		{
			var user = new User();
			user.Id = nextEntityId++;
			user.UserName = userName;
			user.Gender = string.IsNullOrEmpty(gender) ? "m" : gender;
			user.Country = country ?? "";
			user.Language = language ?? "";
			user.Avatar = "";
			user.AvatarConfig = "";
			user.FbId = "";
			user.FbAccessToken = "";
			user.Email = "";
			users[user.Id] = user;
			return user;
		}

		/// <summary>The profile keys the client copies into its user profile.</summary>
		Dictionary<string, object> Profile(User user)
		{
			return new Dictionary<string, object>() {
				{"id", user.Id},
				{"userId", user.Id},
				{"username", user.UserName},
				{"userName", user.UserName},
				{"avatar", user.Avatar},
				{"avatarConfig", user.AvatarConfig},
				{"gender", user.Gender},
				{"country", user.Country},
				{"language", user.Language},
				{"email", user.Email},
				{"credits", Amount(user.Id, CREDITS)},
				{"isIntern", user.Intern},
				{"fbId", user.FbId},
				{"fbAccessToken", user.FbAccessToken},
				{"friends", new List<object>(user.Friends.ConvertAll(delegate (int f) { return (object)f; }))}
			};
		}

		void AddEvent(string header, string text, string title)
		{
			events.Insert(0, new Dictionary<string, object>() {
				{"id", (nextEventId++).ToString()},
				{"date", DateTime.Now.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)},
				{"header", header},
				{"text", text},
				{"img", ""},
				{"title", title},
				{"gameName", "TriviaFun"},
				{"url", ""}
			});
		}

		Notification Notify(int userId, string type, Dictionary<string, object> config)
		{
			var notification = new Notification() { Id = nextNotificationId++, UserId = userId, Type = type, Config = config, Date = DateTime.Now };
			notifications.Add(notification);
			return notification;
		}

		Dictionary<string, object> InteractionData(Interaction i)
		{
			return new Dictionary<string, object>() {
				{"id", i.Id},
				{"type", i.Type},
				{"state", i.State},
				{"user1Id", i.User1Id},
				{"user1Name", i.User1Name},
				{"user2Id", i.User2Id},
				{"user2Name", i.User2Name},
				{"recommendationKeys", i.Keys}
			};
		}

		void NotifyInteraction(int userId, Interaction i)
		{
			Notify(userId, i.NotificationType, new Dictionary<string, object>() { { "interaction", InteractionData(i) } });
		}

		Interaction NewInteraction(string type, string notificationType, User user1, int user2Id, string user2Name)
		{
			var i = new Interaction() {
				Id = nextInteractionId++, Type = type, NotificationType = notificationType, State = "requested",
				User1Id = user1.Id, User1Name = user1.UserName, User2Id = user2Id, User2Name = user2Name ?? "", Keys = ""
			};
			interactions[i.Id] = i;
			return i;
		}

		#endregion

		public object Upload(string name, byte[] data, string baseUrl)
		{
			if (data == null)
				return new Dictionary<string, object>() { { "result", false }, { "message", new Dictionary<string, object>() { { "code", 4 }, { "type", "NoFile" }, { "message", "No file" } } } };
			string stored = files.Count + "_" + Path.GetFileName(name ?? "file");
			files[stored] = data;
			return new Dictionary<string, object>() {
				{"result", true},
				{"message", new Dictionary<string, object>() { { "url", baseUrl + "/files/" + Uri.EscapeDataString(stored) } }}
			};
		}

		public byte[] GetFile(string name)
		{
			byte[] data;
			if (files.TryGetValue(name, out data))
				return data;
			// An image the catalogue names as "files/<name>" is drawn here: a square of one colour taken from its name.
			if (!CatalogueNames("files/" + name, catalogue))
				return null;
			int colour = 0;
			foreach (char c in name)
				colour = colour * 31 + c;
			return Png.Square(16, colour);
		}

		static bool CatalogueNames(string url, object value)
		{
			IDictionary map = value as IDictionary;
			if (map != null)
			{
				foreach (object item in map.Values)
					if (url.Equals(item) || CatalogueNames(url, item))
						return true;
				return false;
			}
			IList list = value as IList;
			if (list != null)
				foreach (object item in list)
					if (CatalogueNames(url, item))
						return true;
			return false;
		}

		// The catalogue's urls relative to this server ("files/...") are answered on its own address.
		static object WithAbsoluteUrls(object value, string baseUrl)
		{
			Dictionary<string, object> map = value as Dictionary<string, object>;
			if (map != null)
			{
				var copy = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> entry in map)
				{
					string text = entry.Value as string;
					copy[entry.Key] = entry.Key == "url" && text != null && text.StartsWith("files/") ? baseUrl + "/" + text : WithAbsoluteUrls(entry.Value, baseUrl);
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null && !(value is string))
			{
				var copy = new List<object>();
				foreach (object item in list)
					copy.Add(WithAbsoluteUrls(item, baseUrl));
				return copy;
			}
			return value;
		}

		public object Handle(string action, Dictionary<string, string> p, string baseUrl)
		{
			try
			{
				Dictionary<string, object> response = Run(action, p, baseUrl);
				return new Dictionary<string, object>() { { "result", true }, { "response", response } };
			}
			catch (ActionFailure failure)
			{
				return new Dictionary<string, object>() {
					{"result", false},
					{"message", new Dictionary<string, object>() { { "code", failure.Code }, { "type", failure.Type }, { "message", failure.Message } }}
				};
			}
		}

		Dictionary<string, object> Run(string action, Dictionary<string, string> p, string baseUrl)
		{
			var r = new Dictionary<string, object>();
			User user;
			Team team;
			switch (action)
			{
			case "hello":
			case "ping":
				r["timestamp"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				return r;

			// ---- catalogue ----
			case "GetLocalInfo":
				r["deviceId"] = "device" + (nextDevice++);
				return r;
			case "GetGameObjects":
			{
				var ids = new List<object>();
				foreach (var obj in catalogue)
					ids.Add(obj["id"]);
				r["objects"] = WithAbsoluteUrls(catalogue, baseUrl);
				r["ids"] = ids;
				return r;
			}
			case "GetObjectData":
			{
				var list = new List<object>();
				foreach (string key in Param(p, "objectKeys", "").Split(','))
				{
					var obj = ObjectByKey(key.Trim());
					if (obj != null)
						list.Add(WithAbsoluteUrls(obj, baseUrl));
				}
				r["objects"] = list;
				return r;
			}
			case "GetObjectDataFromId":
			{
				var obj = ObjectByKey(Param(p, "objectId"));
				if (obj == null)
					throw new ActionFailure(4, "UnknownObject", "Unknown object");
				r["object"] = WithAbsoluteUrls(obj, baseUrl);
				return r;
			}
			case "GetGameInfo":
				r["redirectURLStore"] = baseUrl + "/store/" + Uri.EscapeDataString(Param(p, "game", "")) + "/" + Uri.EscapeDataString(Param(p, "store", ""));
				return r;

			// ---- accounts ----
			case "CreateUserAnonymous":
				user = NewUser(Param(p, "userName", "Guest"), Param(p, "gender"), Param(p, "country"), Param(p, "language"));
				r["status"] = 0;
				r["userId"] = user.Id;
				AddEvent("new_player", user.UserName, "welcome");
				return r;
			case "DoLoginInn":
				foreach (User u in users.Values)
				{
					if (u.Intern && u.UserName == Param(p, "userName") && u.Password == Param(p, "password"))
					{
						r["userId"] = u.Id;
						return r;
					}
				}
				throw new ActionFailure(1, "UnknownUser", "Unknown user");
			case "ResetPass":
				foreach (User u in users.Values)
				{
					if (u.Intern && (u.UserName == Param(p, "userName") || u.Email == Param(p, "userName")))
						return r;
				}
				throw new ActionFailure(1, "Unknown", "Unknown");
			case "FacebookAction":
				return FacebookAction(p);
			case "NotifyLogin":
				user = UserParam(p, "userId");
				user.Logins++;
				user.LoginDates.Add(DateTime.Now);
				return r;
			case "NotifyLogout":
				UserParam(p, "userId");
				return r;
			case "GetUserInfo":
				user = UserParam(p, "userId");
				if (!p.ContainsKey("objectIds"))
				{
					// the older form: the profile under "datos"
					r["datos"] = new Dictionary<string, object>() {
						{"id", user.Id},
						{"userName", user.UserName},
						{"URLavatar", user.Avatar},
						{"country", user.Country},
						{"points", Amount(user.Id, "experience_TriviaFun")}
					};
					return r;
				}
				return UserInfo(user, p);
			case "SetUserInfo":
				user = UserParam(p, "userId");
				foreach (object o in (List<object>)Json.Decode(Param(p, "values", "[]")))
				{
					var value = (Dictionary<string, object>)o;
					string column = Text(value, "column");
					string text = Text(value, "value");
					if (column == "Idioma")
						user.Language = text;
					else if (column == "pais")
						user.Country = text;
					else
						throw new ActionFailure(4, "UnknownColumn", "Unknown user column");
				}
				return r;
			case "SetAvatarConfig":
				user = UserParam(p, "userId");
				user.AvatarConfig = Param(p, "avatarConfig", "");
				user.Avatar = Param(p, "avatarUrl", "");
				r["avatar"] = user.Avatar;
				return r;
			case "GetUserStats":
				user = UserParam(p, "userId");
				r["logins"] = user.Logins;
				int todayLogins = 0;
				foreach (DateTime date in user.LoginDates)
					if (date.Date == DateTime.Today)
						todayLogins++;
				r["todayLogins"] = todayLogins;
				r["gamesPlayed"] = user.GamesPlayed;
				r["classicWins"] = user.Wins;
				r["friends"] = user.Friends.Count;
				r["facebookLinked"] = string.IsNullOrEmpty(user.FbId) ? 0 : 1;
				return r;
			case "FindUsers":
			{
				string nick = Param(p, "nick", "");
				bool exact = BoolParam(p, "exact");
				var list = new List<object>();
				foreach (User u in users.Values)
				{
					if (exact ? u.UserName == nick : u.UserName.IndexOf(nick, StringComparison.OrdinalIgnoreCase) >= 0)
						list.Add(new Dictionary<string, object>() { { "id", u.Id }, { "username", u.UserName } });
				}
				// from and to are 1-based and inclusive, as the ranking's search pages them
				int from = IntParam(p, "from", 1), to = IntParam(p, "to", list.Count);
				r["users"] = Range(list, from - 1, to);
				return r;
			}
			case "GetOpponents":
			{
				var taken = new HashSet<string>(Param(p, "opponents", "").Split(','));
				var candidates = new List<object>();
				foreach (User u in users.Values)
					if (u.Intern && !taken.Contains(u.Id.ToString()))
						candidates.Insert(random.Next(candidates.Count + 1), u.Id);
				r["opponents"] = Range(candidates, 0, IntParam(p, "count", 1));
				return r;
			}
			case "OpponentQuit":
			case "Report":
				return r;

			// ---- credits and objects ----
			case "AddCredits":
				user = UserParam(p, "userId");
				r["credits"] = AddAmount(user.Id, CREDITS, IntParam(p, "amount"), false);
				return r;
			case "SubCredits":
				user = UserParam(p, "userId");
				r["credits"] = Take(user.Id, CREDITS, IntParam(p, "amount"));
				return r;
			case "GetEntityObjects":
			{
				int entityId = IntParam(p, "entityId", int.MinValue);
				var list = new List<object>();
				string progId = Param(p, "progId");
				if (progId != null)
					list.Add(EntityObject(entityId, progId));
				else if (amounts.ContainsKey(entityId))
				{
					foreach (var entry in amounts[entityId])
						list.Add(EntityObject(entityId, entry.Key));
				}
				r["objects"] = list;
				return r;
			}
			case "NotifyObjectConsecution3":
			{
				int entityId = IntParam(p, "entityId", int.MinValue);
				string progId = ObjectParam(p);
				int price = IntParam(p, "price", 0);
				if (price > 0)
					r["credits"] = Take(entityId, CREDITS, price);
				r["id"] = IdOf(progId);
				r["progId"] = progId;
				r["amount"] = IntParam(p, "amount", 1);
				r["total"] = AddAmount(entityId, progId, IntParam(p, "amount", 1), true);
				return r;
			}
			case "NotifyObjectsConsecution3":
			{
				int entityId = IntParam(p, "entityId", int.MinValue);
				string[] ids = Param(p, "objectIds", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				string[] counts = Param(p, "amounts", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				string[] prices = Param(p, "prices", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				int total = 0;
				foreach (string price in prices)
					total += int.Parse(price);
				r["credits"] = Take(entityId, CREDITS, total);
				var list = new List<object>();
				for (int i = 0; i < ids.Length; i++)
				{
					string progId = ProgIdOf(int.Parse(ids[i]));
					int amount = i < counts.Length ? int.Parse(counts[i]) : 1;
					list.Add(new Dictionary<string, object>() { { "id", IdOf(progId) }, { "progId", progId }, { "total", AddAmount(entityId, progId, amount, true) } });
				}
				r["objects"] = list;
				return r;
			}
			case "NotifyObjectUse3":
			{
				int entityId = IntParam(p, "entityId", int.MinValue);
				string progId = ObjectParam(p);
				r["id"] = IdOf(progId);
				r["progId"] = progId;
				r["total"] = Take(entityId, progId, IntParam(p, "amount", 1));
				return r;
			}
			case "NotifyObjectAction":
			{
				int entityId = IntParam(p, "entityId", int.MinValue);
				string progId = ObjectParam(p);
				int amount = IntParam(p, "amount", 0);
				if (Param(p, "objectAction", "add") == "set")
					r["total"] = SetAmount(entityId, progId, amount);
				else
					r["total"] = AddAmount(entityId, progId, amount, true);
				r["id"] = IdOf(progId);
				r["progId"] = progId;
				if (p.ContainsKey("rankingGame"))
				{
					var positions = new Dictionary<string, object>();
					foreach (string period in PeriodsParam(p, "rankingPeriods"))
						positions[period] = Position(progId, period, entityId)["position"];
					r[Param(p, "rankingGame")] = positions;
				}
				return r;
			}
			case "GetRewards":
				return Rewards(p);

			// ---- transactions ----
			case "RegisterTransactionCompleted":
				user = UserParam(p, "userId");
				foreach (Transaction t in transactions)
					if (t.Id == Param(p, "transactionId"))
						throw new ActionFailure(7, "TransactionRepeated", "Transaction already registered");
				transactions.Add(new Transaction() { Id = Param(p, "transactionId"), UserId = user.Id, Amount = IntParam(p, "amount"), Status = 1, Notified = false });
				r["credits"] = AddAmount(user.Id, CREDITS, IntParam(p, "amount"), false);
				return r;
			case "ConsultTransactions":
			{
				user = UserParam(p, "userId");
				var list = new List<object>();
				foreach (Transaction t in transactions)
					if (t.UserId == user.Id && !t.Notified)
						list.Add(new Dictionary<string, object>() { { "id", t.Id }, { "status", t.Status } });
				r["transactions"] = list;
				return r;
			}
			case "ConsultTransaction":
				foreach (Transaction t in transactions)
				{
					if (t.Id == Param(p, "transactionId") && t.UserId == IntParam(p, "userId"))
					{
						r["status"] = t.Status;
						r["amount"] = (float)t.Amount;
						return r;
					}
				}
				throw new ActionFailure(4, "UnknownTransaction", "Unknown transaction");
			case "NotifyTransaction":
				foreach (Transaction t in transactions)
					if (t.Id == Param(p, "transactionId") && t.UserId == IntParam(p, "userId"))
						t.Notified = true;
				return r;

			// ---- notifications and interactions ----
			case "NotificationsGet":
			{
				user = UserParam(p, "userId");
				long since;
				long.TryParse(Param(p, "sinceId", "0"), out since);
				var list = new List<object>();
				foreach (Notification n in notifications)
				{
					if (n.UserId == user.Id && n.Id > since && !n.Notified)
						list.Add(new Dictionary<string, object>() {
							{"id", n.Id}, {"type", n.Type}, {"config", Json.Encode(n.Config)},
							{"date", n.Date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)}
						});
				}
				r["notifications"] = list;
				return r;
			}
			case "NotificationNotified":
				foreach (Notification n in notifications)
					if (n.Id.ToString() == Param(p, "notificationId"))
						n.Notified = true;
				return r;
			case "InteractionUpdate":
				return InteractionUpdate(p);
			case "FriendshipRemove":
			{
				// Ends the friendship both ways and tells the friend with a removed friendship
				// interaction whose user1 is the one who removed it
				user = UserParam(p, "userId");
				User friend = UserParam(p, "friendId");
				user.Friends.Remove(friend.Id);
				friend.Friends.Remove(user.Id);
				Interaction removal = NewInteraction("friendship", "friendship", user, friend.Id, friend.UserName);
				removal.State = "removed";
				NotifyInteraction(friend.Id, removal);
				return InteractionData(removal);
			}
			case "RecommendMail":
			{
				user = UserParam(p, "userId");
				string email = Param(p, "email", "");
				if (email.IndexOf('@') <= 0)
				{
					r["status"] = 5;
					return r;
				}
				foreach (Interaction i in interactions.Values)
				{
					if (i.User1Id == user.Id && i.Keys == email)
					{
						r["status"] = 1;
						return r;
					}
				}
				User target = null;
				foreach (User u in users.Values)
					if (u.Email == email && u.Id != user.Id)
						target = u;
				Interaction recommendation = NewInteraction("recommendation_email", "friendship", user, target != null ? target.Id : 0, target != null ? target.UserName : "");
				recommendation.Keys = email;
				if (target != null)
					NotifyInteraction(target.Id, recommendation);
				r["status"] = 0;
				return r;
			}
			case "RecommendFb":
				user = UserParam(p, "userId");
				NewInteraction("recommendation_fb", "friendship", user, 0, "").Keys = Param(p, "requestId", "");
				r["status"] = 0;
				return r;
			case "GetLastEvents":
				r["events"] = events;
				return r;

			// ---- teams ----
			case "TeamCreate":
			{
				user = UserParam(p, "userId");
				string name = Param(p, "name", "").Trim();
				foreach (Team t in teams.Values)
					if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
						throw new ActionFailure(5, "TeamNameTaken", "Team name already in use");
				team = new Team() { Id = nextEntityId++, Name = name, Description = Param(p, "description", ""), OwnerId = user.Id };
				foreach (object o in (List<object>)Json.Decode(Param(p, "properties", "[]")))
					team.Properties.Add(o as string);
				team.Members.Add(user.Id);
				teams[team.Id] = team;
				AddEvent("new_team", team.Name, user.UserName);
				r["teamId"] = team.Id;
				return r;
			}
			case "TeamGetMyTeams":
			{
				user = UserParam(p, "userId");
				var list = new List<object>();
				foreach (Team t in teams.Values)
					if (t.Members.Contains(user.Id))
						list.Add(new Dictionary<string, object>() { { "id", t.Id }, { "name", t.Name } });
				r["teams"] = list;
				return r;
			}
			case "TeamGetInfo":
			{
				team = TeamParam(p);
				var members = new List<object>();
				foreach (int id in team.Members)
					members.Add(new Dictionary<string, object>() { { "id", id }, { "userName", EntityName(id) }, { "isOwner", id == team.OwnerId } });
				r["team"] = new Dictionary<string, object>() {
					{"id", team.Id}, {"name", team.Name}, {"description", team.Description},
					{"properties", team.Properties}, {"owner", team.OwnerId}, {"members", members}
				};
				return r;
			}
			case "FindTeams":
			{
				string name = Param(p, "name", "");
				var list = new List<object>();
				foreach (Team t in teams.Values)
					if (t.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
						list.Add(new Dictionary<string, object>() { { "id", t.Id }, { "name", t.Name } });
				r["teams"] = list;
				return r;
			}
			case "TeamJoinRequest":
			{
				user = UserParam(p, "userId");
				team = TeamParam(p);
				r["status"] = 0;
				foreach (Interaction i in interactions.Values)
				{
					if (i.Type == "teamrequest" && i.User1Id == user.Id && i.TeamId == team.Id && i.State == "requested")
					{
						r["status"] = 1;
						return r;
					}
				}
				Interaction request = NewInteraction("teamrequest", "teamrequest", user, team.OwnerId, EntityName(team.OwnerId));
				request.TeamId = team.Id;
				NotifyInteraction(team.OwnerId, request);
				return r;
			}
			case "TeamJoinInvitation":
			{
				user = UserParam(p, "userId");
				team = TeamParam(p);
				User target = UserParam(p, "targetId");
				r["status"] = 0;
				foreach (Interaction i in interactions.Values)
				{
					if (i.Type == "teaminvitation" && i.User2Id == target.Id && i.TeamId == team.Id && i.State == "requested")
					{
						r["status"] = 1;
						return r;
					}
				}
				Interaction invitation = NewInteraction("teaminvitation", "teaminvitation", user, target.Id, target.UserName);
				invitation.TeamId = team.Id;
				NotifyInteraction(target.Id, invitation);
				return r;
			}
			case "TeamLeave":
				user = UserParam(p, "userId");
				team = TeamParam(p);
				team.Members.Remove(user.Id);
				if (team.Members.Count == 0)
					teams.Remove(team.Id);
				else if (team.OwnerId == user.Id)
					team.OwnerId = team.Members[0];
				return r;
			case "TeamDelete":
				team = TeamParam(p);
				teams.Remove(team.Id);
				r["message"] = "Ok";
				return r;
			case "TeamUpdate":
			{
				// The client only hands the team to another member ("owner")
				team = TeamParam(p);
				if (Param(p, "field", "") != "owner")
					throw new ActionFailure(4, "UnknownField", "Unknown team field");
				int owner = IntParam(p, "value", int.MinValue);
				if (!team.Members.Contains(owner))
					throw new ActionFailure(4, "NotMember", "Not a member of the team");
				team.OwnerId = owner;
				return r;
			}

			// ---- rankings and competitions ----
			case "GetRanking":
			{
				string progId = Param(p, "progId", "");
				foreach (string period in PeriodsParam(p, "periods"))
				{
					List<KeyValuePair<int, int>> ranking = Ranking(progId, period);
					int from = IntParam(p, "from", 1), to = IntParam(p, "to", 50);
					var rows = new List<object>();
					for (int i = Math.Max(from, 1); i <= to && i <= ranking.Count; i++)
					{
						int entityId = ranking[i - 1].Key;
						rows.Add(new Dictionary<string, object>() {
							{"entityId", entityId}, {"entityType", teams.ContainsKey(entityId) ? "team" : "user"},
							{"name", EntityName(entityId)}, {"position", i}, {"amount", ranking[i - 1].Value}
						});
					}
					r[period] = rows;
				}
				return r;
			}
			case "GetRankingPosition":
			{
				string progId = Param(p, "progId", "");
				int entityId = IntParam(p, "entityId", int.MinValue);
				foreach (string period in PeriodsParam(p, "periods"))
					r[period] = Position(progId, period, entityId);
				return r;
			}
			case "EventGetCompetitions":
				return Competitions(p);
			}
			throw new ActionFailure(4, "UnknownAction", "Unknown action: " + action);
		}

		static List<object> Range(List<object> list, int from, int to)
		{
			var result = new List<object>();
			for (int i = Math.Max(from, 0); i < to && i < list.Count; i++)
				result.Add(list[i]);
			return result;
		}

		/// <summary>
		/// The profile, then for each asked object its amount and its place per period, the count of owned
		/// objects of each asked type, and the friends.
		/// </summary>
		Dictionary<string, object> UserInfo(User user, Dictionary<string, string> p)
		{
			Dictionary<string, object> r = Profile(user);
			foreach (string key in Param(p, "objectIds", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string progId = ProgIdOf(int.Parse(key));
				var info = new Dictionary<string, object>() { { "id", IdOf(progId) }, { "progId", progId }, { "amount", Amount(user.Id, progId) } };
				foreach (string period in PERIODS)
					info[period] = Position(progId, period, user.Id);
				r[key] = info;
			}
			var count = new Dictionary<string, object>();
			foreach (string type in Param(p, "types", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int n = 0;
				if (amounts.ContainsKey(user.Id))
					foreach (var entry in amounts[user.Id])
						if (entry.Value > 0 && TypeOf(entry.Key) == type)
							n++;
				count[type] = n;
			}
			r["count"] = count;
			return r;
		}

		Dictionary<string, object> FacebookAction(Dictionary<string, string> p)
		{
			var r = new Dictionary<string, object>();
			string fbId = Param(p, "fbId", "");
			if (fbId == "")
				throw new ActionFailure(3, "NoFacebookId", "No Facebook id");
			User linked = null;
			foreach (User u in users.Values)
				if (u.FbId == fbId)
					linked = u;
			switch (Param(p, "facebookAction", ""))
			{
			case "login_fb":
				if (linked == null)
					throw new ActionFailure(2, "UserNotFound", "Facebook user not found");
				linked.FbAccessToken = Param(p, "accessToken", "");
				r["status"] = 0;
				r["userId"] = linked.Id;
				return r;
			case "create_user":
				if (linked != null)
				{
					r["status"] = 1;
					r["userId"] = linked.Id;
					return r;
				}
				linked = NewUser("fb" + fbId, null, null, null);
				linked.FbId = fbId;
				linked.FbAccessToken = Param(p, "accessToken", "");
				r["status"] = 0;
				r["userId"] = linked.Id;
				return r;
			case "convert_user":
			{
				User user = UserParam(p, "userId");
				if (linked != null && linked != user)
				{
					r["status"] = 1;
					r["userId"] = linked.Id;
					return r;
				}
				user.FbId = fbId;
				user.FbAccessToken = Param(p, "accessToken", "");
				r["status"] = 0;
				r["userId"] = user.Id;
				return r;
			}
			}
			throw new ActionFailure(4, "UnknownAction", "Unknown Facebook action");
		}

		Dictionary<string, object> InteractionUpdate(Dictionary<string, string> p)
		{
			Interaction i;
			if (!interactions.TryGetValue(IntParam(p, "interactionId", int.MinValue), out i))
				throw new ActionFailure(4, "UnknownInteraction", "Unknown interaction");
			if (i.State != "requested")
				throw new ActionFailure(7, "InteractionAnswered", "Interaction already answered");
			i.State = Param(p, "state", i.State);
			User user1, user2;
			users.TryGetValue(i.User1Id, out user1);
			users.TryGetValue(i.User2Id, out user2);
			Team team;
			teams.TryGetValue(i.TeamId, out team);
			if (i.State == "accepted")
			{
				if (i.NotificationType == "friendship" && user1 != null && user2 != null)
				{
					if (!user1.Friends.Contains(user2.Id))
						user1.Friends.Add(user2.Id);
					if (!user2.Friends.Contains(user1.Id))
						user2.Friends.Add(user1.Id);
					NotifyInteraction(user1.Id, i);
				}
				else if (i.Type == "teamrequest" && team != null)
				{
					if (!team.Members.Contains(i.User1Id))
						team.Members.Add(i.User1Id);
					i.NotificationType = "teamjoin";
					NotifyInteraction(i.User1Id, i);
				}
				else if (i.Type == "teaminvitation" && team != null)
				{
					if (!team.Members.Contains(i.User2Id))
						team.Members.Add(i.User2Id);
					i.NotificationType = "teamjoin";
					NotifyInteraction(i.User1Id, i);
				}
			}
			else if (i.State == "rejected" && i.NotificationType == "friendship" && user1 != null)
			{
				NotifyInteraction(user1.Id, i);
			}
			return InteractionData(i);
		}

		/// <summary>
		/// Gives the catalogue's "reward" objects whose info.situation is the situation asked and whose
		/// info.when values all equal the context's. A reward gives info.amount of info.object, or the
		/// context's info.amountParam value of it; with info.objectType instead, that many random objects
		/// of the type (or of info.pack's list). A price is taken from the credits first.
		/// </summary>
		Dictionary<string, object> Rewards(Dictionary<string, string> p)
		{
			User user = UserParam(p, "userId");
			string situation = Param(p, "situation", "");
			var context = new Dictionary<string, string>();
			object decoded = Json.Decode(Param(p, "context", "{}"));
			if (decoded is Dictionary<string, object>)
				foreach (var entry in (Dictionary<string, object>)decoded)
					context[entry.Key] = entry.Value == null ? "" : entry.Value.ToString();

			int price = IntParam(p, "price", 0);
			if (price > 0)
				Take(user.Id, CREDITS, price);

			if (situation == "endgame")
			{
				user.GamesPlayed++;
				if (context.ContainsKey("player_position") && context["player_position"] == "1")
					user.Wins++;
			}

			var given = new Dictionary<string, int>();
			var order = new List<string>();
			foreach (var obj in catalogue)
			{
				if ((string)obj["type"] != "reward")
					continue;
				var info = (Dictionary<string, object>)obj["info"];
				if (Text(info, "situation") != situation || !Matches(info, context))
					continue;
				int amount = info.ContainsKey("amountParam")
					? (context.ContainsKey((string)info["amountParam"]) ? int.Parse(context[(string)info["amountParam"]]) : 0)
					: Convert.ToInt32(info["amount"]);
				if (amount <= 0)
					continue;
				if (info.ContainsKey("objectType"))
				{
					List<string> choices = Choices(info, context);
					for (int k = 0; k < amount && choices.Count > 0; k++)
						Give(given, order, choices[random.Next(choices.Count)], 1);
				}
				else
					Give(given, order, (string)info["object"], amount);
			}

			var rewards = new List<object>();
			foreach (string progId in order)
			{
				rewards.Add(new Dictionary<string, object>() {
					{"id", IdOf(progId)}, {"progId", progId}, {"amount", given[progId]},
					{"total", AddAmount(user.Id, progId, given[progId], true)}
				});
			}
			return new Dictionary<string, object>() { { "rewards", rewards } };
		}

		static void Give(Dictionary<string, int> given, List<string> order, string progId, int amount)
		{
			if (!given.ContainsKey(progId))
			{
				given[progId] = 0;
				order.Add(progId);
			}
			given[progId] += amount;
		}

		static bool Matches(Dictionary<string, object> info, Dictionary<string, string> context)
		{
			if (!info.ContainsKey("when"))
				return true;
			foreach (var condition in (Dictionary<string, object>)info["when"])
			{
				string value;
				if (!context.TryGetValue(condition.Key, out value) || value != condition.Value.ToString())
					return false;
			}
			return true;
		}

		/// <summary>The progIds a random reward picks from: the pack's list when the context names a pack that has one, else every object of the type.</summary>
		List<string> Choices(Dictionary<string, object> info, Dictionary<string, string> context)
		{
			var choices = new List<string>();
			string pack;
			if (context.TryGetValue("packId", out pack) && objectsByProgId.ContainsKey(pack))
			{
				var packInfo = objectsByProgId[pack]["info"] as Dictionary<string, object>;
				if (packInfo != null && packInfo.ContainsKey("objects"))
				{
					foreach (object o in (List<object>)packInfo["objects"])
						choices.Add((string)o);
					return choices;
				}
			}
			foreach (var obj in catalogue)
				if ((string)obj["type"] == (string)info["objectType"])
					choices.Add((string)obj["progid"]);
			return choices;
		}

		/// <summary>
		/// Competitions from the data file: dates are placed from now by startDaysAgo and lengthDays, so the
		/// situation (inprogress, expired, future) follows from them; page and rows cut the list.
		/// </summary>
		Dictionary<string, object> Competitions(Dictionary<string, string> p)
		{
			string situation = Param(p, "situation", "inprogress");
			DateTime now = DateTime.Now;
			var list = new List<object>();
			foreach (var c in competitions)
			{
				DateTime start = now.Date.AddDays(-Convert.ToInt32(c["startDaysAgo"]));
				DateTime end = start.AddDays(Convert.ToInt32(c["lengthDays"]));
				string current = now < start ? "future" : (now >= end ? "expired" : "inprogress");
				if (current != situation)
					continue;
				list.Add(new Dictionary<string, object>() {
					{"id", c["id"]}, {"name", c["name"]}, {"properties", c["properties"]}, {"integers", c["integers"]},
					{"dates", new List<object>() { start.ToString(DATE_FORMAT, CultureInfo.InvariantCulture), end.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) }}
				});
			}
			int rows = IntParam(p, "rows", list.Count), page = IntParam(p, "page", 1);
			return new Dictionary<string, object>() { { "competitions", Range(list, (page - 1) * rows, page * rows) } };
		}
	}
}
