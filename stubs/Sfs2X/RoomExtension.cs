// Stand-in for the SmartFox 2X server's room extension (the game's own server code, not rebuilt): it answers nothing by itself; whoever plays the server's part sees each request and sends the responses.
using System;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X
{
	public static class RoomExtension
	{
		/// Each extension request as it reaches the server: sender name, command, parameters, room name (null without room).
		public static event Action<string, string, ISFSObject, string> onRequest;

		internal static void Request(SmartFox sfs, string cmd, ISFSObject parameters, Room room)
		{
			Action<string, string, ISFSObject, string> handler = onRequest;
			if (handler != null)
				handler(sfs.zoneUser.name, cmd, parameters, room != null ? room.Name : null);
		}

		/// An extension response to every user in the room, as the extension sends it.
		public static void Send(string cmd, ISFSObject parameters, string roomName)
		{
			lock (ZoneServer.sync)
			{
				ZoneRoom room = ZoneServer.FindRoom(roomName);
				if (room == null)
					return;
				foreach (ZoneUser u in room.users)
				{
					if (u.client != null)
						u.client.Enqueue(SFSEvent.EXTENSION_RESPONSE, new System.Collections.Generic.Dictionary<string, object> { { "cmd", cmd }, { "params", parameters }, { "room", room } });
				}
			}
		}
	}
}
