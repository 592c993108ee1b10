/*
 * Wraps a SmartFox client and turns its server events into C# events, completion callbacks and an
 * SFSState that listeners can follow. Awake creates the client and registers one handler per
 * server event, and Update pumps the client's queued events. Connect starts the connection; a
 * successful connection sends a login with localUserName, and a successful login publishes the
 * profile, sets LOGGED and answers the connect callback. Each join or room creation queues its
 * callback in joinHandlers, and each join or join error answers the oldest one. Every state change
 * is announced through onSFSStateChanged with the previous state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

//Componente que envuelve al cliente de SmartFox: conexion, login automatico, lobby, salas de juego y mensajes.
//Los eventos del servidor se lanzan en el hilo principal, desde Update.
public class SFS : MonoBehaviour
{
	//Ordenados: cada estado va despues del anterior en la conexion
	public enum SFSState
	{
		/// <summary>
		/// Connect, JoinRoom, CreateGame and OnConnectionLost compare states with &lt; and &gt;=,
		/// so both LOGGED and JOINED count as logged in.
		/// </summary>
		DISCONNECTED,
		CONNECTING,
		CONNECTED,
		LOGGING,
		LOGGED,
		JOINED
	}

	public event Action<object, SFSArgs> onConnectionError;
	public event Action<object, SFSArgs> onConnectionLost;
	public event Action<object, SFSArgs> onLogin;
	public event Action<object, SFSArgs> onLoginError;
	public event Action<object, SFSArgs> onEnteredRoom;
	public event Action<object, SFSArgs> onUserEntersRoom;
	public event Action<object, SFSArgs> onUserExitsRoom;
	public event Action<object, SFSArgs> onUserVariablesUpdated;
	public event Action<object, SFSArgs> onPublicMessage;
	public event Action<object, SFSArgs> onObjectReceived;
	public event Action<object, SFSArgs> onExtensionResponse;
	/// <summary>
	/// Listeners get the component and the previous state; the new one is read from State.
	/// </summary>
	public event Action<SFS, SFSState> onSFSStateChanged;

	//Direccion del servidor de juegos (la da SFSInit desde Config)
	public string serverName = string.Empty;
	/// <summary>
	/// SFSInit(host, debug) leaves this port as it is.
	/// </summary>
	public int serverPort = 9933;
	public string zone = "TriviaFun";
	public string lobbyName = "The Lobby";
	public bool debug = false;

	//Usuario con el que se hace login y perfil que se publica como variables de usuario
	public string localUserName;
	public Dictionary<string, object> localUserProfile;

	//Jugadores de las salas que se crean
	public int maxPlayers = 8;
	public int minPlayers = 2;
	public bool readyToPlay = false;

	private SmartFox smartFox;
	private SFSState state = SFSState.DISCONNECTED;
	/// <summary>
	/// Reset to 0 by a successful connection and raised by each failed one; Disconnect and a lost
	/// connection leave it unchanged.
	/// </summary>
	private int tryCount = 0;
	/// <summary>
	/// Callback of the pending Connect; Complete takes and clears it, so it runs at most once, and
	/// a second Connect before the answer replaces it.
	/// </summary>
	private Action<bool> connectHandler;
	//Una respuesta (entrar o error) por cada peticion de unirse o crear sala, en orden
	private Queue<Action<bool>> joinHandlers = new Queue<Action<bool>>();

	public string ServerName
	{
		get { return serverName; }
	}

	public int ServerPort
	{
		get { return serverPort; }
	}

	public string Zone
	{
		get { return zone; }
	}

	public SFSState State
	{
		get { return state; }
	}

	public bool IsConnected
	{
		get { return smartFox != null && smartFox.IsConnected; }
	}

	//Intentos de conexion fallidos desde la ultima conexion buena
	public int TryCount
	{
		get { return tryCount; }
	}

	//Sala en la que esta el usuario (lobby o partida), null si no esta en ninguna
	public Room room
	{
		// Follows LastJoinedRoom, so after joining a game this is the game, not the lobby.
		get { return smartFox != null ? smartFox.LastJoinedRoom : null; }
	}

	void Awake()
	{
		// The client only exists from Awake on; every method that sends, and Disconnect, reads it,
		// so they need Awake to have run.
		smartFox = new SmartFox();
		smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
		// A failed room creation goes to the join error handler because CreateGame queues a join
		// callback too, which this answers with false.
		smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomJoinError);
		smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
		smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		smartFox.AddEventListener(SFSEvent.OBJECT_MESSAGE, OnObjectMessage);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
	}

	void Update()
	{
		// Nothing reaches the handlers while the component is disabled, since Update does not run
		// then.
		smartFox.ProcessEvents();
	}

	void OnDestroy()
	{
		//El usuario sale de la zona al destruirse el componente (bots, cierre)
		if (smartFox != null && smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
	}

	#region Configuracion

	public void SFSInit(string host, int port, bool debug)
	{
		this.serverName = host;
		this.serverPort = port;
		this.debug = debug;
	}

	/// <summary>
	/// Keeps serverPort, for example the default 9933.
	/// </summary>
	public void SFSInit(string host, bool debug)
	{
		this.serverName = host;
		this.debug = debug;
	}

	/// <summary>
	/// Copies only the connection settings; user name, profile, player counts, state and listeners
	/// stay as they are.
	/// </summary>
	public void CopyConfig(SFS other)
	{
		serverName = other.serverName;
		serverPort = other.serverPort;
		zone = other.zone;
		lobbyName = other.lobbyName;
		debug = other.debug;
	}

	#endregion

	#region Conexion

	//Conecta y hace login con localUserName; el perfil se publica como variables de usuario
	public void Connect(Action<bool> completionHandler = null)
	{
		// Already connected: no new connection or login; the callback gets true only from LOGGED
		// on, so during LOGGING it gets false even if the login later succeeds.
		if (smartFox.IsConnected)
		{
			if (completionHandler != null)
				completionHandler(state >= SFSState.LOGGED);
			return;
		}

		connectHandler = completionHandler;
		// The answer comes later through OnConnection, during an Update.
		SetState(SFSState.CONNECTING);
		Log("Connecting to " + serverName + ":" + serverPort);
		smartFox.Connect(serverName, serverPort);
	}

	public void Disconnect()
	{
		// Pending join and connect callbacks are dropped without being called.
		joinHandlers.Clear();
		connectHandler = null;
		if (smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
		// Also runs when not connected; SetState announces nothing if the state already was
		// DISCONNECTED.
		SetState(SFSState.DISCONNECTED);
	}

	//Desconecta y suelta todos los oyentes
	public void DisconnectAndCleanUp()
	{
		// Listeners go first, so the change to DISCONNECTED made by Disconnect is not announced to
		// anyone.
		onConnectionError = null;
		onConnectionLost = null;
		onLogin = null;
		onLoginError = null;
		onEnteredRoom = null;
		onUserEntersRoom = null;
		onUserExitsRoom = null;
		onUserVariablesUpdated = null;
		onPublicMessage = null;
		onObjectReceived = null;
		onExtensionResponse = null;
		onSFSStateChanged = null;
		Disconnect();
	}

	#endregion

	#region Salas

	public void JoinLobby(Action<bool> completionHandler)
	{
		JoinRoom(lobbyName, completionHandler);
	}

	public void JoinGame(string roomName, Action<bool> completionHandler)
	{
		JoinRoom(roomName, completionHandler);
	}

	//Se sale de la sala actual al entrar en la nueva
	private void JoinRoom(string roomName, Action<bool> completionHandler)
	{
		// Before login the callback gets false at once and nothing is sent; from JOINED a new join
		// is allowed, which moves the user between rooms.
		if (state < SFSState.LOGGED)
		{
			if (completionHandler != null)
				completionHandler(false);
			return;
		}

		// Null callbacks are queued too, so each server answer still pairs with its own request;
		// CompleteJoin skips them.
		joinHandlers.Enqueue(completionHandler);
		smartFox.Send(new JoinRoomRequest(roomName));
	}

	//Crea una sala de juego de maxPlayers usuarios con esas variables y entra en ella
	public void CreateGame(string gameName, Dictionary<string, object> variables, Action<bool> completionHandler)
	{
		if (state < SFSState.LOGGED)
		{
			if (completionHandler != null)
				completionHandler(false);
			return;
		}

		RoomSettings settings = new RoomSettings(gameName);
		settings.IsGame = true;
		// The room holds at most maxPlayers users, 8 unless changed.
		settings.MaxUsers = maxPlayers;
		if (variables != null)
		{
			foreach (KeyValuePair<string, object> pair in variables)
			{
				settings.Variables.Add(new SFSRoomVariable(pair.Key, pair.Value));
			}
		}

		joinHandlers.Enqueue(completionHandler);
		// The true asks the server to join the new room at once, leaving the current one; that
		// join's ROOM_JOIN answers the queued callback.
		smartFox.Send(new CreateRoomRequest(settings, true, room));
	}

	public void CheckGameExists(string gameName, Action<bool> completionHandler)
	{
		// Looks only at the rooms the client already knows; no request is sent and the callback
		// runs before this returns.
		completionHandler(smartFox.GetRoomByName(gameName) != null);
	}

	//Salas de juego de la zona
	public void GetAvailableRooms(Action<List<Room>> completionHandler)
	{
		List<Room> games = new List<Room>();
		foreach (Room r in smartFox.RoomList)
		{
			if (r.IsGame)
				games.Add(r);
		}
		completionHandler(games);
	}

	public void LeaveRoom()
	{
		if (room != null)
		{
			// The state goes back to LOGGED only when the server reports this user's own exit and
			// no joined room is left.
			smartFox.Send(new LeaveRoomRequest(room));
		}
	}

	public void SetRoomVariables(IEnumerable<RoomVariable> variables)
	{
		if (room != null)
		{
			smartFox.Send(new SetRoomVariablesRequest(new List<RoomVariable>(variables), room));
		}
	}

	/// <summary>
	/// Sent without checking the state or the room.
	/// </summary>
	public void UpdateUserIntVariable(string name, int value)
	{
		List<UserVariable> variables = new List<UserVariable>();
		variables.Add(new SFSUserVariable(name, value));
		smartFox.Send(new SetUserVariablesRequest(variables));
	}

	#endregion

	#region Mensajes

	public void CallExtension(string cmd, SFSObject parameters, string roomName)
	{
		smartFox.Send(new ExtensionRequest(cmd, parameters, smartFox.GetRoomByName(roomName)));
	}

	public void CallRoomExtension(string cmd, string roomName)
	{
		SFSObject parameters = new SFSObject();
		// The room name goes both as the target room and inside the parameters under "roomName".
		parameters.PutUtfString("roomName", roomName);
		smartFox.Send(new ExtensionRequest(cmd, parameters, smartFox.GetRoomByName(roomName)));
	}

	//A todos los de la sala, uno mismo incluido
	public void Send(SFSObject obj)
	{
		if (room != null)
		{
			// Recipients are the room's whole user list, so the sender gets its own message.
			smartFox.Send(new ObjectMessageRequest(obj, room, room.UserList));
		}
	}

	public void Send(SFSObject obj, User user)
	{
		List<User> recipients = new List<User>();
		recipients.Add(user);
		Send(obj, recipients);
	}

	public void Send(SFSObject obj, List<User> users)
	{
		if (room != null)
		{
			smartFox.Send(new ObjectMessageRequest(obj, room, users));
		}
	}

	public void SendPublicMessage(string message)
	{
		if (room != null)
		{
			smartFox.Send(new PublicMessageRequest(message, null, room));
		}
	}

	#endregion

	#region Eventos del cliente

	private void OnConnection(BaseEvent evt)
	{
		if ((bool)evt.Params["success"])
		{
			tryCount = 0;
			// Passes through CONNECTED to LOGGING so listeners see each step; the login uses
			// localUserName, an empty password and the configured zone.
			SetState(SFSState.CONNECTED);
			SetState(SFSState.LOGGING);
			smartFox.Send(new LoginRequest(localUserName, string.Empty, zone));
		}
		else
		{
			// A failed connection raises onConnectionError and answers the connect callback with
			// false.
			tryCount++;
			Log("Connection error: " + evt.Params["errorMessage"]);
			SetState(SFSState.DISCONNECTED);
			Raise(onConnectionError, Args(evt));
			Complete(false);
		}
	}

	private void OnConnectionLost(BaseEvent evt)
	{
		// Read before the reset: onConnectionLost fires only for a user who was logged in, and a
		// loss during connecting or login leaves the connect callback uncalled and still stored.
		bool wasLogged = state >= SFSState.LOGGED;
		joinHandlers.Clear();
		SetState(SFSState.DISCONNECTED);
		if (wasLogged)
		{
			Raise(onConnectionLost, Args(evt));
		}
	}

	private void OnLogin(BaseEvent evt)
	{
		// The profile goes out first, and the state is LOGGED before onLogin and the callback run,
		// so both see a logged-in client.
		PublishProfile();
		SetState(SFSState.LOGGED);
		Raise(onLogin, Args(evt));
		Complete(true);
	}

	private void OnLoginError(BaseEvent evt)
	{
		Log("Login error: " + evt.Params["errorMessage"]);
		Raise(onLoginError, Args(evt));
		// Must come before Disconnect, which clears connectHandler; in the other order the
		// callback would never get its false.
		Complete(false);
		Disconnect();
	}

	private void OnRoomJoin(BaseEvent evt)
	{
		// JOINED is set before listeners and the join callback run, so both can already send to
		// the room.
		SetState(SFSState.JOINED);
		Raise(onEnteredRoom, Args(evt));
		CompleteJoin(true);
	}

	private void OnRoomJoinError(BaseEvent evt)
	{
		Log("Room error: " + evt.Params["errorMessage"]);
		// A failed join leaves the state unchanged.
		CompleteJoin(false);
	}

	private void OnUserEnterRoom(BaseEvent evt)
	{
		Raise(onUserEntersRoom, Args(evt));
	}

	//La salida propia solo cambia el estado; a los oyentes llegan las salidas de los demas
	private void OnUserExitRoom(BaseEvent evt)
	{
		User user = (User)evt.Params["user"];
		if (user.IsItMe)
		{
			// With a JOINED state and no rooms left, the client is only logged in again; leaving
			// one room of several keeps JOINED.
			if (smartFox.JoinedRooms.Count == 0 && state == SFSState.JOINED)
			{
				SetState(SFSState.LOGGED);
			}
		}
		else
		{
			Raise(onUserExitsRoom, Args(evt));
		}
	}

	private void OnUserVariablesUpdate(BaseEvent evt)
	{
		SFSArgs a = Args(evt);
		// Listeners find the user under "sender" as well as "user".
		a.args["sender"] = evt.Params["user"];
		Raise(onUserVariablesUpdated, a);
	}

	private void OnPublicMessage(BaseEvent evt)
	{
		SFSArgs a = Args(evt);
		// The text goes under "obj", the key object messages also use.
		a.args["obj"] = evt.Params["message"];
		Raise(onPublicMessage, a);
	}

	private void OnObjectMessage(BaseEvent evt)
	{
		SFSArgs a = Args(evt);
		a.args["obj"] = evt.Params["message"];
		Raise(onObjectReceived, a);
	}

	private void OnExtensionResponse(BaseEvent evt)
	{
		Raise(onExtensionResponse, Args(evt));
	}

	#endregion

	//Variables de usuario que los demas leen: id, userName, URLavatar, points (int) y country
	private void PublishProfile()
	{
		if (localUserProfile == null)
			return;

		List<UserVariable> variables = new List<UserVariable>();
		// Each of these becomes a string variable in invariant culture; missing or null values are
		// skipped.
		string[] stringKeys = new string[] { "id", "userName", "URLavatar", "country" };
		foreach (string key in stringKeys)
		{
			object value;
			if (localUserProfile.TryGetValue(key, out value) && value != null)
			{
				variables.Add(new SFSUserVariable(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
			}
		}
		object points;
		if (localUserProfile.TryGetValue("points", out points) && points != null)
		{
			// Convert.ToInt32 rounds, so a double 12.6 becomes 13.
			variables.Add(new SFSUserVariable("points", Convert.ToInt32(points, System.Globalization.CultureInfo.InvariantCulture)));
		}

		// With no profile values there is nothing to send.
		if (variables.Count > 0)
		{
			smartFox.Send(new SetUserVariablesRequest(variables));
		}
	}

	private void SetState(SFSState newState)
	{
		// Same-state calls announce nothing, so repeated DISCONNECTED calls stay quiet.
		if (newState == state)
			return;

		SFSState previous = state;
		state = newState;
		if (onSFSStateChanged != null)
		{
			// Each listener runs on its own; an exception is logged and the rest still run.
			foreach (Delegate d in onSFSStateChanged.GetInvocationList())
			{
				try
				{
					((Action<SFS, SFSState>)d)(this, previous);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	//Cada oyente por separado: el fallo de uno no deja sin el evento a los demas
	private void Raise(Action<object, SFSArgs> handler, SFSArgs a)
	{
		if (handler == null)
			return;

		foreach (Delegate d in handler.GetInvocationList())
		{
			try
			{
				((Action<object, SFSArgs>)d)(this, a);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	private void Complete(bool success)
	{
		// Taken and cleared before the call, so a callback that calls Connect again keeps its new
		// handler.
		Action<bool> handler = connectHandler;
		connectHandler = null;
		if (handler != null)
			handler(success);
	}

	private void CompleteJoin(bool success)
	{
		// Join events with no pending request, such as those after Disconnect cleared the queue,
		// are ignored.
		if (joinHandlers.Count == 0)
			return;

		Action<bool> handler = joinHandlers.Dequeue();
		if (handler != null)
			handler(success);
	}

	private static SFSArgs Args(BaseEvent evt)
	{
		// A copy, so keys added for listeners, such as "sender" or "obj", never change the event's
		// own parameters.
		return new SFSArgs(new Dictionary<string, object>(evt.Params));
	}

	private void Log(string message)
	{
		if (debug)
			Debug.Log("SFS: " + message);
	}
}
