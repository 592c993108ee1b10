// Stand-in for the SmartFox 2X client library (Sfs2X.Entities): users and rooms as one client sees them, read from the in-process zone.
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface User
	{
		int Id { get; }
		string Name { get; }
		bool IsItMe { get; }
		UserVariable GetVariable(string name);
		bool ContainsVariable(string name);
	}

	public interface Room
	{
		string Name { get; }
		bool IsGame { get; }
		int MaxUsers { get; }
		int UserCount { get; }
		List<User> UserList { get; }
		RoomVariable GetVariable(string name);
		bool ContainsVariable(string name);
	}

	/// <summary>
	/// This stub reads the shared in-process zone directly, under ZoneServer.sync, so a variable
	/// set by another client shows at once, without the update event the library's client-side
	/// copies wait for.
	/// </summary>
	public class SFSUser : User
	{
		internal ZoneUser zoneUser;
		private SmartFox client;

		internal SFSUser(ZoneUser zoneUser, SmartFox client)
		{
			this.zoneUser = zoneUser;
			this.client = client;
		}

		public int Id
		{
			get { return zoneUser.id; }
		}

		public string Name
		{
			get { return zoneUser.name; }
		}

		public bool IsItMe
		{
			get { return client.zoneUser == zoneUser; }
		}

		public UserVariable GetVariable(string name)
		{
			lock (ZoneServer.sync)
			{
				UserVariable variable;
				zoneUser.variables.TryGetValue(name, out variable);
				return variable;
			}
		}

		public bool ContainsVariable(string name)
		{
			lock (ZoneServer.sync)
			{
				return zoneUser.variables.ContainsKey(name);
			}
		}
	}

	public class SFSRoom : Room
	{
		internal ZoneRoom zoneRoom;
		private SmartFox client;

		internal SFSRoom(ZoneRoom zoneRoom, SmartFox client)
		{
			this.zoneRoom = zoneRoom;
			this.client = client;
		}

		public string Name
		{
			get { return zoneRoom.name; }
		}

		public bool IsGame
		{
			get { return zoneRoom.isGame; }
		}

		public int MaxUsers
		{
			get { return zoneRoom.maxUsers; }
		}

		public int UserCount
		{
			get
			{
				lock (ZoneServer.sync)
				{
					return zoneRoom.users.Count;
				}
			}
		}

		public List<User> UserList
		{
			get
			{
				List<User> list = new List<User>();
				lock (ZoneServer.sync)
				{
					foreach (ZoneUser u in zoneRoom.users)
					{
						list.Add(client.UserView(u));
					}
				}
				return list;
			}
		}

		public RoomVariable GetVariable(string name)
		{
			lock (ZoneServer.sync)
			{
				RoomVariable variable;
				zoneRoom.variables.TryGetValue(name, out variable);
				return variable;
			}
		}

		public bool ContainsVariable(string name)
		{
			lock (ZoneServer.sync)
			{
				return zoneRoom.variables.ContainsKey(name);
			}
		}
	}
}
