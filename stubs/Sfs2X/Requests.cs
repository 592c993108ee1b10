// Stand-in for the SmartFox 2X client library (Sfs2X.Requests): requests the client sends; each is carried out at once by the in-process zone.
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
	}

	public abstract class BaseRequest : IRequest
	{
		internal abstract void Execute(SmartFox sfs);
	}

	public class LoginRequest : BaseRequest
	{
		private string userName;
		private string password;
		private string zoneName;

		public LoginRequest(string userName, string password = "", string zoneName = null)
		{
			this.userName = userName;
			this.password = password;
			this.zoneName = zoneName;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneServer.Login(sfs, userName, zoneName);
		}
	}

	public class RoomSettings
	{
		public string Name;
		public string GroupId = "default";
		public bool IsGame;
		public int MaxUsers = 10;
		public List<RoomVariable> Variables = new List<RoomVariable>();

		public RoomSettings(string name)
		{
			Name = name;
		}
	}

	/// roomIdToLeave: null leaves the last joined room, a negative id leaves none.
	public class JoinRoomRequest : BaseRequest
	{
		private object id;
		private int? roomIdToLeave;

		public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null)
		{
			this.id = id;
			this.roomIdToLeave = roomIdToLeave;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneServer.JoinRoom(sfs.zoneUser, id, ZoneServer.RoomToLeave(sfs, roomIdToLeave));
		}
	}

	public class CreateRoomRequest : BaseRequest
	{
		private RoomSettings settings;
		private bool autoJoin;
		private Room roomToLeave;

		public CreateRoomRequest(RoomSettings settings, bool autoJoin = false, Room roomToLeave = null)
		{
			this.settings = settings;
			this.autoJoin = autoJoin;
			this.roomToLeave = roomToLeave;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneRoom leave = roomToLeave != null ? ((SFSRoom)roomToLeave).zoneRoom : null;
			ZoneServer.CreateRoom(sfs.zoneUser, settings, autoJoin, leave);
		}
	}

	public class LeaveRoomRequest : BaseRequest
	{
		private Room room;

		public LeaveRoomRequest(Room room = null)
		{
			this.room = room;
		}

		internal override void Execute(SmartFox sfs)
		{
			Room target = room != null ? room : sfs.LastJoinedRoom;
			if (target != null)
				ZoneServer.LeaveRoom(sfs.zoneUser, ((SFSRoom)target).zoneRoom);
		}
	}

	public class PublicMessageRequest : BaseRequest
	{
		private string message;
		private ISFSObject parameters;
		private Room targetRoom;

		public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null)
		{
			this.message = message;
			this.parameters = parameters;
			this.targetRoom = targetRoom;
		}

		internal override void Execute(SmartFox sfs)
		{
			Room target = targetRoom != null ? targetRoom : sfs.LastJoinedRoom;
			if (target != null)
				ZoneServer.PublicMessage(sfs.zoneUser, ((SFSRoom)target).zoneRoom, message, parameters);
		}
	}

	/// With no recipients the object goes to everyone else in the room; otherwise to the listed users in the room.
	public class ObjectMessageRequest : BaseRequest
	{
		private ISFSObject obj;
		private Room targetRoom;
		private ICollection<User> recipients;

		public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null, ICollection<User> recipients = null)
		{
			this.obj = obj;
			this.targetRoom = targetRoom;
			this.recipients = recipients;
		}

		internal override void Execute(SmartFox sfs)
		{
			Room target = targetRoom != null ? targetRoom : sfs.LastJoinedRoom;
			if (target == null)
				return;

			List<int> ids = null;
			if (recipients != null)
			{
				ids = new List<int>();
				foreach (User u in recipients)
				{
					if (u != null)
						ids.Add(u.Id);
				}
			}
			ZoneServer.ObjectMessage(sfs.zoneUser, ((SFSRoom)target).zoneRoom, obj, ids);
		}
	}

	/// The room extension is the game's own server and is not part of the stand-in: the request is accepted and gets no answer.
	public class ExtensionRequest : BaseRequest
	{
		private string extCmd;
		private ISFSObject parameters;
		private Room room;

		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null)
		{
			this.extCmd = extCmd;
			this.parameters = parameters;
			this.room = room;
		}

		internal override void Execute(SmartFox sfs)
		{
			RoomExtension.Request(sfs, extCmd, parameters, room);
		}
	}

	public class SetRoomVariablesRequest : BaseRequest
	{
		private ICollection<RoomVariable> roomVariables;
		private Room room;

		public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room = null)
		{
			this.roomVariables = roomVariables;
			this.room = room;
		}

		internal override void Execute(SmartFox sfs)
		{
			Room target = room != null ? room : sfs.LastJoinedRoom;
			if (target != null)
				ZoneServer.SetRoomVariables(sfs.zoneUser, ((SFSRoom)target).zoneRoom, roomVariables);
		}
	}

	public class SetUserVariablesRequest : BaseRequest
	{
		private ICollection<UserVariable> userVariables;

		public SetUserVariablesRequest(ICollection<UserVariable> userVariables)
		{
			this.userVariables = userVariables;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneServer.SetUserVariables(sfs.zoneUser, userVariables);
		}
	}
}
