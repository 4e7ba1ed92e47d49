// Stand-in for Photon PUN 1.x's PhotonNetwork, Room, RoomOptions, TypedLobby and their enums (the Photon cloud is
// not rebuilt): a room on this machine alone, as PUN's offline mode. Connecting reaches the lobby at once; creating a
// room puts the local player in it as master client; rooms made by this process can be joined by name. Leaving a room
// or disconnecting closes it (it is empty then), as the server closes an empty room.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ConnectionState { Disconnected, Connected, Disconnecting }

public enum PeerState { Disconnected, JoinedLobby, Joined }

public enum LobbyType { SqlLobby }

public enum MatchmakingMode { FillRoom }

public class TypedLobby
{
	public TypedLobby(string name, LobbyType type) { }
}

public class RoomOptions
{
	public int maxPlayers;
	public bool isVisible = true;
	public bool isOpen = true;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}

public class Room
{
	public string name;
	public int maxPlayers;
	public bool visible;
	public int playerCount;
	public Hashtable customProperties = new Hashtable();
}

public class NetworkingPeer
{
	public bool insideLobby;
	/// <summary>
	/// Never set, so it stays 0, while PUN fills it with the measured round trip to the server.
	/// </summary>
	public int RoundTripTime;
}

public static class PhotonNetwork
{
	public static HashSet<GameObject> SendMonoMessageTargets;
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static readonly PhotonPlayer player = new PhotonPlayer();
	public static bool connected { get; private set; }
	public static Room room { get; private set; }
	static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

	public static string playerName { get { return player.name; } set { player.name = value; } }
	public static bool connectedAndReady { get { return connected; } }
	public static bool inRoom { get { return room != null; } }
	public static bool isMasterClient { get { return room != null; } }
	public static ConnectionState connectionState { get { return connected ? ConnectionState.Connected : ConnectionState.Disconnected; } }
	public static PeerState connectionStateDetailed
	{
		get { return !connected ? PeerState.Disconnected : room != null ? PeerState.Joined : PeerState.JoinedLobby; }
	}
	public static PhotonPlayer[] playerList { get { return room != null ? new[] { player } : new PhotonPlayer[0]; } }

	/// <summary>
	/// The stub is in the lobby before this returns and sends no callback such as OnJoinedLobby,
	/// whereas PUN connects over later frames and reports each step by a message.
	/// </summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		connected = true;
		networkingPeer.insideLobby = true;
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions options, TypedLobby typedLobby)
	{
		if (!connected || room != null) return false;
		options = options ?? new RoomOptions();
		Room r = new Room { name = roomName ?? Guid.NewGuid().ToString(), maxPlayers = options.maxPlayers, visible = options.isVisible };
		if (options.customRoomProperties != null)
			foreach (var kv in options.customRoomProperties) r.customProperties[kv.Key] = kv.Value;
		rooms[r.name] = r;
		Enter(r);
		SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!connected || room != null) return false;
		Room r;
		if (roomName == null || !rooms.TryGetValue(roomName, out r))
			SendMonoMessage("OnPhotonJoinRoomFailed", (short)32758, "Game does not exist");
		else
		{
			Enter(r);
			SendMonoMessage("OnJoinedRoom");
		}
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
	{
		if (!connected || room != null) return false;
		foreach (Room r in rooms.Values)
		{
			// Only visibility, free places and expectedMaxPlayers choose a room here;
			// expectedCustomRoomProperties, sqlLobbyFilter and the isOpen option are ignored,
			// unlike Photon's matchmaking, which filters rooms by them.
			if (r.visible && (r.maxPlayers == 0 || r.playerCount < r.maxPlayers) && (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers))
			{
				Enter(r);
				SendMonoMessage("OnJoinedRoom");
				return true;
			}
		}
		SendMonoMessage("OnPhotonRandomJoinFailed", (short)32760, "No match found");
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null) return false;
		rooms.Remove(room.name);
		room = null;
		SendMonoMessage("OnLeftRoom");
		return true;
	}

	public static void Disconnect()
	{
		if (!connected) return;
		connected = false;
		networkingPeer.insideLobby = false;
		if (room != null)
		{
			rooms.Remove(room.name);
			room = null;
			SendMonoMessage("OnLeftRoom");
		}
		SendMonoMessage("OnDisconnectedFromPhoton");
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		player.SetCustomProperties(customProperties);
	}

	public static bool SendOutgoingCommands()
	{
		return true;
	}

	static void Enter(Room r)
	{
		r.playerCount++;
		room = r;
	}

	// As PUN: the parameters go as one object[] (so OnPhotonJoinRoomFailed gets object[] codeAndMsg).
	static void SendMonoMessage(string methodName, params object[] parameters)
	{
		object[] args = parameters.Length == 0 ? parameters : new object[] { parameters };
		if (SendMonoMessageTargets == null)
		{
			UnityHost.SendMessageToAll(methodName, args);
			return;
		}
		foreach (GameObject go in new List<GameObject>(SendMonoMessageTargets))
		{
			if (go == null) continue;
			if (args.Length == 0) go.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(methodName, parameters, SendMessageOptions.DontRequireReceiver);
		}
	}
}
