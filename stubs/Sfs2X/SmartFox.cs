// Stand-in for the SmartFox 2X client library (Sfs2X.SmartFox): the client object; it "connects" to the in-process zone for any host and port and queues its events until ProcessEvents.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;

namespace Sfs2X
{
	public class SmartFox
	{
		private object queueLock = new object();
		private Queue<BaseEvent> events = new Queue<BaseEvent>();
		private Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();

		// This client's own view objects, one per zone user and room, so references stay the same between events.
		private Dictionary<int, SFSUser> userViews = new Dictionary<int, SFSUser>();
		private Dictionary<int, SFSRoom> roomViews = new Dictionary<int, SFSRoom>();

		private List<Room> joinedRooms = new List<Room>();
		private Room lastJoinedRoom;
		private bool connected;

		internal ZoneUser zoneUser;

		public bool IsConnected
		{
			get { return connected; }
		}

		public Room LastJoinedRoom
		{
			get { return lastJoinedRoom; }
		}

		public List<Room> JoinedRooms
		{
			get { return new List<Room>(joinedRooms); }
		}

		public List<Room> RoomList
		{
			get
			{
				List<Room> list = new List<Room>();
				foreach (ZoneRoom r in ZoneServer.Rooms())
				{
					list.Add(RoomView(r));
				}
				return list;
			}
		}

		public Room GetRoomByName(string name)
		{
			ZoneRoom r = ZoneServer.FindRoom(name);
			return r != null ? RoomView(r) : null;
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate current;
			listeners.TryGetValue(eventType, out current);
			listeners[eventType] = current + listener;
		}

		/// Nothing listens on the network: any host and port reach the process's zone; only a missing host fails.
		public void Connect(string host, int port)
		{
			if (connected)
				return;

			if (string.IsNullOrEmpty(host))
			{
				Enqueue(SFSEvent.CONNECTION, Args("success", false, "errorMessage", "No host given"));
				return;
			}
			connected = true;
			Enqueue(SFSEvent.CONNECTION, Args("success", true));
		}

		public void Disconnect()
		{
			if (!connected)
				return;

			connected = false;
			if (zoneUser != null)
			{
				ZoneServer.Disconnect(zoneUser);
				zoneUser = null;
			}
			joinedRooms.Clear();
			lastJoinedRoom = null;
			lock (queueLock)
			{
				events.Clear();
			}
			Enqueue(SFSEvent.CONNECTION_LOST, Args("reason", "manual"));
		}

		public void Send(IRequest request)
		{
			if (!connected)
				return;

			LoginRequest login = request as LoginRequest;
			if (zoneUser == null && login == null)
				return;

			((BaseRequest)request).Execute(this);
		}

		/// Raises the events queued until now; events queued meanwhile wait for the next call.
		public void ProcessEvents()
		{
			int count;
			lock (queueLock)
			{
				count = events.Count;
			}
			while (count > 0)
			{
				BaseEvent evt;
				lock (queueLock)
				{
					if (events.Count == 0)
						return;
					evt = events.Dequeue();
				}
				count--;
				Dispatch(evt);
			}
		}

		private void Dispatch(BaseEvent evt)
		{
			// The client's own room bookkeeping runs before the listeners see the event.
			if (evt.Type == SFSEvent.ROOM_JOIN)
			{
				Room room = (Room)evt.Params["room"];
				if (!joinedRooms.Contains(room))
					joinedRooms.Add(room);
				lastJoinedRoom = room;
			}
			else if (evt.Type == SFSEvent.USER_EXIT_ROOM)
			{
				User user = (User)evt.Params["user"];
				Room room = (Room)evt.Params["room"];
				if (user.IsItMe)
				{
					joinedRooms.Remove(room);
					if (lastJoinedRoom == room)
						lastJoinedRoom = joinedRooms.Count > 0 ? joinedRooms[joinedRooms.Count - 1] : null;
				}
			}

			EventListenerDelegate listener;
			if (listeners.TryGetValue(evt.Type, out listener) && listener != null)
				listener(evt);
		}

		/// Called by the zone: zone users and rooms become this client's views.
		internal void Enqueue(string type, Dictionary<string, object> args)
		{
			Dictionary<string, object> converted = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> pair in args)
			{
				object value = pair.Value;
				if (value is ZoneUser)
					value = UserView((ZoneUser)value);
				else if (value is ZoneRoom)
					value = RoomView((ZoneRoom)value);
				converted[pair.Key] = value;
			}
			lock (queueLock)
			{
				events.Enqueue(new SFSEvent(type, converted));
			}
		}

		internal SFSUser UserView(ZoneUser u)
		{
			lock (queueLock)
			{
				SFSUser view;
				if (!userViews.TryGetValue(u.id, out view))
				{
					view = new SFSUser(u, this);
					userViews[u.id] = view;
				}
				return view;
			}
		}

		internal SFSRoom RoomView(ZoneRoom r)
		{
			lock (queueLock)
			{
				SFSRoom view;
				if (!roomViews.TryGetValue(r.id, out view))
				{
					view = new SFSRoom(r, this);
					roomViews[r.id] = view;
				}
				return view;
			}
		}

		private static Dictionary<string, object> Args(params object[] pairs)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				args[(string)pairs[i]] = pairs[i + 1];
			}
			return args;
		}
	}
}
