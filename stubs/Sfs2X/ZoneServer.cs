// Stand-in for the SmartFox 2X server's platform part: one zone for the whole process (users, a lobby, game rooms, variables, messages); no network, no room extension.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Sfs2X
{
	internal class ZoneUser
	{
		public int id;
		public string name;
		public SmartFox client;
		public Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();
		public List<ZoneRoom> rooms = new List<ZoneRoom>();
	}

	internal class ZoneRoom
	{
		public int id;
		public string name;
		public bool isGame;
		public int maxUsers;
		// Rooms made by users go away when the last user leaves; the lobby stays.
		public bool removeWhenEmpty;
		public Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
		public List<ZoneUser> users = new List<ZoneUser>();
	}

	/// Every SmartFox client object of the process talks to this one zone. Requests are carried out at once
	/// and their results are queued as events on each client concerned, which raises them in ProcessEvents.
	internal static class ZoneServer
	{
		public const string LOBBY_NAME = "The Lobby";
		public const int LOBBY_MAX_USERS = 10000;

		// SmartFox error codes used here.
		public const short LOGIN_ALREADY_LOGGED = 6;
		public const short ROOM_DUPLICATE_NAME = 12;
		public const short ROOM_NAME_BAD_SIZE = 14;
		public const short JOIN_ALREADY_JOINED = 19;
		public const short JOIN_ROOM_FULL = 20;
		public const short JOIN_ROOM_NOT_FOUND = 22;

		public static readonly object sync = new object();

		static List<ZoneUser> users = new List<ZoneUser>();
		static List<ZoneRoom> rooms = new List<ZoneRoom>();
		static int nextUserId = 1;
		static int nextRoomId = 1;

		static ZoneServer()
		{
			ZoneRoom lobby = new ZoneRoom();
			lobby.id = nextRoomId++;
			lobby.name = LOBBY_NAME;
			lobby.isGame = false;
			lobby.maxUsers = LOBBY_MAX_USERS;
			lobby.removeWhenEmpty = false;
			rooms.Add(lobby);
		}

		public static List<ZoneRoom> Rooms()
		{
			lock (sync)
			{
				return new List<ZoneRoom>(rooms);
			}
		}

		public static ZoneRoom FindRoom(string name)
		{
			lock (sync)
			{
				foreach (ZoneRoom r in rooms)
				{
					if (r.name == name)
						return r;
				}
				return null;
			}
		}

		static Dictionary<string, object> Args(params object[] pairs)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				args[(string)pairs[i]] = pairs[i + 1];
			}
			return args;
		}

		static void Post(ZoneUser to, string type, Dictionary<string, object> args)
		{
			if (to.client != null)
				to.client.Enqueue(type, args);
		}

		public static void Login(SmartFox client, string userName, string zoneName)
		{
			lock (sync)
			{
				if (client.zoneUser != null)
				{
					client.Enqueue(SFSEvent.LOGIN_ERROR, Args("errorCode", LOGIN_ALREADY_LOGGED, "errorMessage", "You are already logged in"));
					return;
				}

				string name = string.IsNullOrEmpty(userName) ? "Guest#" + nextUserId : userName;
				foreach (ZoneUser other in users)
				{
					if (other.name == name)
					{
						client.Enqueue(SFSEvent.LOGIN_ERROR, Args("errorCode", LOGIN_ALREADY_LOGGED, "errorMessage", "User already logged in: " + name));
						return;
					}
				}

				ZoneUser user = new ZoneUser();
				user.id = nextUserId++;
				user.name = name;
				user.client = client;
				users.Add(user);
				client.zoneUser = user;
				// zoneName is only passed back in the event: any name logs into this one zone,
				// whereas a SmartFox 2X server answers a zone it does not have with LOGIN_ERROR.
				client.Enqueue(SFSEvent.LOGIN, Args("user", user, "zone", zoneName));
			}
		}

		public static void Disconnect(ZoneUser user)
		{
			lock (sync)
			{
				foreach (ZoneRoom r in new List<ZoneRoom>(user.rooms))
				{
					LeaveRoom(user, r);
				}
				users.Remove(user);
				user.client = null;
			}
		}

		/// The new room is joined first and the old one left afterwards, so a failed join keeps the user where it was.
		public static void JoinRoom(ZoneUser user, string name, ZoneRoom leave)
		{
			lock (sync)
			{
				ZoneRoom room = FindRoom(name);
				if (room == null)
				{
					Post(user, SFSEvent.ROOM_JOIN_ERROR, Args("errorCode", JOIN_ROOM_NOT_FOUND, "errorMessage", "Room not found: " + name));
					return;
				}
				Join(user, room, leave);
			}
		}

		static void Join(ZoneUser user, ZoneRoom room, ZoneRoom leave)
		{
			if (room.users.Contains(user))
			{
				Post(user, SFSEvent.ROOM_JOIN_ERROR, Args("errorCode", JOIN_ALREADY_JOINED, "errorMessage", "Already joined: " + room.name));
				return;
			}
			if (room.users.Count >= room.maxUsers)
			{
				Post(user, SFSEvent.ROOM_JOIN_ERROR, Args("errorCode", JOIN_ROOM_FULL, "errorMessage", "Room is full: " + room.name));
				return;
			}

			room.users.Add(user);
			user.rooms.Add(room);
			Post(user, SFSEvent.ROOM_JOIN, Args("room", room));
			foreach (ZoneUser other in room.users)
			{
				if (other != user)
					Post(other, SFSEvent.USER_ENTER_ROOM, Args("user", user, "room", room));
			}

			if (leave != null && leave != room && leave.users.Contains(user))
				LeaveRoom(user, leave);
		}

		public static void CreateRoom(ZoneUser user, RoomSettings settings, bool autoJoin, ZoneRoom leave)
		{
			lock (sync)
			{
				if (string.IsNullOrEmpty(settings.Name))
				{
					Post(user, SFSEvent.ROOM_CREATION_ERROR, Args("errorCode", ROOM_NAME_BAD_SIZE, "errorMessage", "Room name is empty"));
					return;
				}
				foreach (ZoneRoom r in rooms)
				{
					if (r.name == settings.Name)
					{
						Post(user, SFSEvent.ROOM_CREATION_ERROR, Args("errorCode", ROOM_DUPLICATE_NAME, "errorMessage", "Room name already taken: " + settings.Name));
						return;
					}
				}

				ZoneRoom room = new ZoneRoom();
				room.id = nextRoomId++;
				room.name = settings.Name;
				room.isGame = settings.IsGame;
				room.maxUsers = settings.MaxUsers;
				room.removeWhenEmpty = true;
				if (settings.Variables != null)
				{
					foreach (RoomVariable v in settings.Variables)
					{
						if (!v.IsNull())
							room.variables[v.Name] = v;
					}
				}
				// No ROOM_ADD is posted for the new room, nor ROOM_REMOVE when LeaveRoom drops an
				// empty room; the SmartFox 2X server sends both to the users concerned.
				rooms.Add(room);

				if (autoJoin)
					Join(user, room, leave);
			}
		}

		public static void LeaveRoom(ZoneUser user, ZoneRoom room)
		{
			lock (sync)
			{
				if (!room.users.Contains(user))
					return;

				// Everyone in the room is told, the leaving user included.
				foreach (ZoneUser other in room.users)
				{
					Post(other, SFSEvent.USER_EXIT_ROOM, Args("user", user, "room", room));
				}
				room.users.Remove(user);
				user.rooms.Remove(room);

				if (room.removeWhenEmpty && room.users.Count == 0)
					rooms.Remove(room);
			}
		}

		/// A public message reaches everyone in the room, the sender included.
		public static void PublicMessage(ZoneUser sender, ZoneRoom room, string message, ISFSObject data)
		{
			lock (sync)
			{
				if (!room.users.Contains(sender))
					return;

				foreach (ZoneUser u in room.users)
				{
					Post(u, SFSEvent.PUBLIC_MESSAGE, Args("room", room, "sender", sender, "message", message, "data", data));
				}
			}
		}

		public static void ObjectMessage(ZoneUser sender, ZoneRoom room, ISFSObject obj, List<int> recipientIds)
		{
			lock (sync)
			{
				if (!room.users.Contains(sender))
					return;

				foreach (ZoneUser u in room.users)
				{
					if (recipientIds.Contains(u.id))
						Post(u, SFSEvent.OBJECT_MESSAGE, Args("room", room, "sender", sender, "message", obj));
				}
			}
		}

		/// A variable with a null value is removed.
		public static void SetRoomVariables(ZoneUser user, ZoneRoom room, ICollection<RoomVariable> vars)
		{
			lock (sync)
			{
				if (!room.users.Contains(user))
					return;

				// No ROOM_VARIABLES_UPDATE is posted, though the SmartFox 2X server sends one to
				// the room's users when its variables change.
				foreach (RoomVariable v in vars)
				{
					if (v.IsNull())
						room.variables.Remove(v.Name);
					else
						room.variables[v.Name] = v;
				}
			}
		}

		/// The user and everyone sharing a room with it are told.
		public static void SetUserVariables(ZoneUser user, ICollection<UserVariable> vars)
		{
			lock (sync)
			{
				List<string> changed = new List<string>();
				foreach (UserVariable v in vars)
				{
					if (v.IsNull())
						user.variables.Remove(v.Name);
					else
						user.variables[v.Name] = v;
					changed.Add(v.Name);
				}

				List<ZoneUser> told = new List<ZoneUser>();
				told.Add(user);
				foreach (ZoneRoom r in user.rooms)
				{
					foreach (ZoneUser u in r.users)
					{
						if (!told.Contains(u))
							told.Add(u);
					}
				}
				foreach (ZoneUser u in told)
				{
					Post(u, SFSEvent.USER_VARIABLES_UPDATE, Args("user", user, "changedVars", new List<string>(changed)));
				}
			}
		}
	}
}
