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
		private string zoneName;

		// No password is checked here.
		public LoginRequest(string userName, string password, string zoneName)
		{
			this.userName = userName;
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
		public bool IsGame;
		public int MaxUsers = 10;
		public List<RoomVariable> Variables = new List<RoomVariable>();

		public RoomSettings(string name)
		{
			Name = name;
		}
	}

	/// The last joined room is left once the new one is joined.
	public class JoinRoomRequest : BaseRequest
	{
		private string name;

		public JoinRoomRequest(string name)
		{
			this.name = name;
		}

		internal override void Execute(SmartFox sfs)
		{
			Room last = sfs.LastJoinedRoom;
			ZoneServer.JoinRoom(sfs.zoneUser, name, last != null ? ((SFSRoom)last).zoneRoom : null);
		}
	}

	public class CreateRoomRequest : BaseRequest
	{
		private RoomSettings settings;
		private bool autoJoin;
		private Room roomToLeave;

		public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave)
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

		public LeaveRoomRequest(Room room)
		{
			this.room = room;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneServer.LeaveRoom(sfs.zoneUser, ((SFSRoom)room).zoneRoom);
		}
	}

	public class PublicMessageRequest : BaseRequest
	{
		private string message;
		private ISFSObject parameters;
		private Room targetRoom;

		public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom)
		{
			this.message = message;
			this.parameters = parameters;
			this.targetRoom = targetRoom;
		}

		internal override void Execute(SmartFox sfs)
		{
			// A null targetRoom throws here, while the SmartFox 2X client sends the message to the
			// last joined room in that case.
			ZoneServer.PublicMessage(sfs.zoneUser, ((SFSRoom)targetRoom).zoneRoom, message, parameters);
		}
	}

	/// The object goes to the listed users that are in the room.
	public class ObjectMessageRequest : BaseRequest
	{
		private ISFSObject obj;
		private Room targetRoom;
		private ICollection<User> recipients;

		public ObjectMessageRequest(ISFSObject obj, Room targetRoom, ICollection<User> recipients)
		{
			this.obj = obj;
			this.targetRoom = targetRoom;
			this.recipients = recipients;
		}

		internal override void Execute(SmartFox sfs)
		{
			List<int> ids = new List<int>();
			// A null recipient list throws here, while the SmartFox 2X client then sends the
			// object to everyone else in the target room.
			foreach (User u in recipients)
			{
				if (u != null)
					ids.Add(u.Id);
			}
			ZoneServer.ObjectMessage(sfs.zoneUser, ((SFSRoom)targetRoom).zoneRoom, obj, ids);
		}
	}

	/// The room extension is the game's own server and is not part of the stand-in: the request is accepted and gets no answer.
	public class ExtensionRequest : BaseRequest
	{
		private string extCmd;
		private ISFSObject parameters;
		private Room room;

		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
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

		public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room)
		{
			this.roomVariables = roomVariables;
			this.room = room;
		}

		internal override void Execute(SmartFox sfs)
		{
			ZoneServer.SetRoomVariables(sfs.zoneUser, ((SFSRoom)room).zoneRoom, roomVariables);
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
