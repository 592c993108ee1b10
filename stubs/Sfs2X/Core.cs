// Stand-in for the SmartFox 2X client library (Sfs2X.Core): the events the client raises and their listener delegate.
using System.Collections.Generic;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		protected string type;
		protected Dictionary<string, object> arguments;

		public BaseEvent(string type, Dictionary<string, object> args)
		{
			this.type = type;
			this.arguments = args != null ? args : new Dictionary<string, object>();
		}

		public string Type
		{
			get { return type; }
		}

		public Dictionary<string, object> Params
		{
			get { return arguments; }
		}
	}

	/// <summary>
	/// Only thirteen event names are defined in this stub, while the library's SFSEvent has many
	/// more, such as ROOM_ADD.
	/// </summary>
	public class SFSEvent : BaseEvent
	{
		public static readonly string CONNECTION = "connection";
		public static readonly string CONNECTION_LOST = "connectionLost";
		public static readonly string LOGIN = "login";
		public static readonly string LOGIN_ERROR = "loginError";
		public static readonly string ROOM_CREATION_ERROR = "roomCreationError";
		public static readonly string ROOM_JOIN = "roomJoin";
		public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
		public static readonly string USER_ENTER_ROOM = "userEnterRoom";
		public static readonly string USER_EXIT_ROOM = "userExitRoom";
		public static readonly string PUBLIC_MESSAGE = "publicMessage";
		public static readonly string OBJECT_MESSAGE = "objectMessage";
		public static readonly string EXTENSION_RESPONSE = "extensionResponse";
		public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";

		public SFSEvent(string type, Dictionary<string, object> args) : base(type, args)
		{
		}
	}
}
