// Stand-in for Photon PUN classic's PhotonNetwork: rooms held in this process, the local player their master; only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ClientState { PeerCreated, ConnectingToNameServer, ConnectedToNameServer, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, ConnectingToMasterserver, Disconnecting, Disconnected }
public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }
public enum DisconnectCause
{
	DisconnectByServerUserLimit = 1042, ExceptionOnConnect = 1023, DisconnectByServerTimeout = 1041, DisconnectByServerLogic = 1043,
	Exception = 1026, InvalidAuthentication = 32767, MaxCcuReached = 32765, InvalidRegion = 32764, DisconnectByClientTimeout = 1040
}
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum PhotonNetworkingMessage
{
	OnConnectedToPhoton, OnLeftRoom, OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnCreatedRoom, OnJoinedLobby,
	OnDisconnectedFromPhoton, OnConnectionFail, OnFailedToConnectToPhoton, OnReceivedRoomListUpdate, OnJoinedRoom,
	OnPhotonPlayerConnected, OnPhotonPlayerDisconnected, OnPhotonRandomJoinFailed, OnConnectedToMaster, OnPhotonSerializeView, OnPhotonInstantiate
}

public class NetworkingPeer
{
	public string ServerAddress { get; internal set; } = "";
	/// <summary>The round trip to the stand-in's server in milliseconds, which GetPing answers; the host may set it.</summary>
	public int RoundTripTime { get; set; }
}

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	class Step { public int Frame, Session; public Action Run; }
	static readonly List<Step> steps = new List<Step>();
	static readonly List<Action> held = new List<Action>();
	static readonly List<Room> rooms = new List<Room>();
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	static readonly List<GameObject> instantiated = new List<GameObject>();
	static readonly HashSet<int> viewIds = new HashSet<int>();
	static readonly Dictionary<int, int> lastSubIds = new Dictionary<int, int>();
	static ClientState state;
	static Room current;
	static PhotonPlayer local;
	static int session;
	static float nextSerialize;
	static DisconnectCause? failConnect;
	static string failRoom;
	internal static PhotonHandler handler;

	static PhotonNetwork() { Clear(); }

	public static NetworkingPeer networkingPeer { get; private set; }
	public static bool autoJoinLobby { get; set; }
	public static bool isMessageQueueRunning { get; set; }
	public static int sendRateOnSerialize { get; set; }

	public static ClientState connectionStateDetailed { get { return state; } }
	public static bool connected
	{
		get { return state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.Disconnecting && state != ClientState.ConnectingToNameServer; }
	}
	public static bool insideLobby { get { return state == ClientState.JoinedLobby; } }
	public static bool inRoom { get { return state == ClientState.Joined; } }
	public static Room room { get { return inRoom ? current : null; } }
	public static bool isMasterClient { get { return inRoom && current.masterClientId == local.ID; } }
	public static PhotonPlayer player { get { return local; } }
	public static string playerName { get { return local.NickName; } set { local.NickName = value; } }
	public static PhotonPlayer[] playerList { get { return inRoom ? current.players.OrderBy(p => p.ID).ToArray() : new[] { local }; } }
	public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => p != local).ToArray(); } }
	/// <summary>
	/// Counted from this process's Time.unscaledTime, unlike PUN, where ServerTimestamp follows the
	/// server's clock, which all players in the room share.
	/// </summary>
	public static int ServerTimestamp { get { return (int)(long)((double)Time.unscaledTime * 1000.0); } }
	public static double time { get { return (uint)ServerTimestamp / 1000.0; } }
	/// <summary>
	/// Returns RoundTripTime, which stays 0 unless the host sets it, unlike PUN, which measures the
	/// real round trip.
	/// </summary>
	public static int GetPing() { return networkingPeer.RoundTripTime; }

	public static RoomInfo[] GetRoomList()
	{
		if (!insideLobby) return new RoomInfo[0];
		return rooms.Where(r => r.players.Count > 0).Select(r => r.LobbyListing()).ToArray();
	}

	// ---- connection and rooms: each completes on a later frame, in the order asked --------------------------
	public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
	{
		if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
		{
			Debug.LogWarning("ConnectToRegion() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
			return false;
		}
		state = ClientState.ConnectingToNameServer;
		networkingPeer.ServerAddress = "in-process/" + region;
		Schedule(() =>
		{
			if (failConnect.HasValue)
			{
				DisconnectCause cause = failConnect.Value;
				failConnect = null;
				state = ClientState.Disconnected;
				Send(PhotonNetworkingMessage.OnFailedToConnectToPhoton, cause);
				return;
			}
			state = ClientState.ConnectedToNameServer;
			Schedule(() => { Send(PhotonNetworkingMessage.OnConnectedToPhoton); ToMaster(); });
		});
		return true;
	}

	public static void Disconnect()
	{
		if (state == ClientState.PeerCreated || state == ClientState.Disconnected) return;
		session++;
		state = ClientState.Disconnecting;
		Schedule(() =>
		{
			LeftRoom();
			state = ClientState.Disconnected;
			Send(PhotonNetworkingMessage.OnDisconnectedFromPhoton);
		});
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!OnMaster("CreateRoom")) return false;
		RoomOptions options = roomOptions ?? new RoomOptions();
		string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
		Schedule(() =>
		{
			if (Failing(PhotonNetworkingMessage.OnPhotonCreateRoomFailed)) return;
			if (rooms.Any(r => r.Name == name)) { Send(PhotonNetworkingMessage.OnPhotonCreateRoomFailed, new object[] { (short)32766, "A game with the specified id already exist." }); return; }
			Room created = new Room(name, options);
			rooms.Add(created);
			state = ClientState.Joining;
			Schedule(() => Enter(created, true));
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!OnMaster("JoinRoom")) return false;
		if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
		Schedule(() =>
		{
			if (Failing(PhotonNetworkingMessage.OnPhotonJoinRoomFailed)) return;
			Room found = rooms.FirstOrDefault(r => r.Name == roomName && r.players.Count > 0);
			if (found == null) { Send(PhotonNetworkingMessage.OnPhotonJoinRoomFailed, new object[] { (short)32758, "Game does not exist" }); return; }
			if (found.Full) { Send(PhotonNetworkingMessage.OnPhotonJoinRoomFailed, new object[] { (short)32765, "Game full" }); return; }
			state = ClientState.Joining;
			Schedule(() => Enter(found, false));
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!OnMaster("JoinRandomRoom")) return false;
		Schedule(() =>
		{
			if (Failing(PhotonNetworkingMessage.OnPhotonRandomJoinFailed)) return;
			Room found = rooms.FirstOrDefault(r => r.players.Count > 0 && !r.Full);
			if (found == null) { Send(PhotonNetworkingMessage.OnPhotonRandomJoinFailed, new object[] { (short)32760, "No match found" }); return; }
			state = ClientState.Joining;
			Schedule(() => Enter(found, false));
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (current == null) Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + state);
		if (state != ClientState.Joined) { Debug.LogWarning("Not sending leave operation. State is not 'Joined': " + state); return false; }
		state = ClientState.Leaving;
		Schedule(() =>
		{
			LeftRoom();
			state = ClientState.ConnectingToMasterserver;
			Schedule(ToMaster);
		});
		return true;
	}

	static bool OnMaster(string operation)
	{
		if (state == ClientState.JoinedLobby || state == ClientState.ConnectedToMaster) return true;
		Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}
	static bool Failing(PhotonNetworkingMessage callback)
	{
		if (failRoom == null) return false;
		string message = failRoom;
		failRoom = null;
		Send(callback, new object[] { (short)-1, message });
		return true;
	}
	static void ToMaster()
	{
		if (!autoJoinLobby)
		{
			state = ClientState.ConnectedToMaster;
			Send(PhotonNetworkingMessage.OnConnectedToMaster);
			return;
		}
		state = ClientState.JoinedLobby;
		Send(PhotonNetworkingMessage.OnJoinedLobby);
		Send(PhotonNetworkingMessage.OnReceivedRoomListUpdate);
	}
	static void Enter(Room target, bool created)
	{
		if (!rooms.Contains(target)) rooms.Add(target);
		local.id = target.nextActor++;
		target.players.Add(local);
		// The local player becomes master client on every create and on every join, so
		// isMasterClient is true after each of them. In PUN, a player who joins a room that
		// already has players does not take over as master.
		target.masterClientId = local.ID;
		current = target;
		state = ClientState.Joined;
		nextSerialize = 0f;
		if (created) Send(PhotonNetworkingMessage.OnCreatedRoom);
		Send(PhotonNetworkingMessage.OnJoinedRoom);
	}
	static void LeftRoom()
	{
		if (current == null) return;
		Room was = current;
		was.players.Remove(local);
		if (was.players.Count == 0) rooms.Remove(was);
		else was.masterClientId = was.players.Min(p => p.ID);
		foreach (GameObject go in instantiated.ToList()) if (go != null) UnityEngine.Object.Destroy(go);
		instantiated.Clear();
		current = null;
		local.id = -1;
		Send(PhotonNetworkingMessage.OnLeftRoom);
	}

	// ---- networked objects ----------------------------------------------------------------------------------
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		if (!inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + state);
			return null;
		}
		return Spawn(local, prefabName, position, rotation);
	}

	public static void Destroy(GameObject targetGo)
	{
		PhotonView[] views = targetGo == null ? new PhotonView[0] : targetGo.GetComponentsInChildren<PhotonView>(true);
		if (views.Length == 0) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
		if (inRoom)
		{
			if (!views[0].isMine) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + views[0]); return; }
			if (views[0].instantiationId < 1) { Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + views[0] + ". Not Destroying GameObject or PhotonViews!"); return; }
		}
		instantiated.Remove(targetGo);
		UnityEngine.Object.Destroy(targetGo);
	}

	static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
	{
		GameObject prefab;
		// Finds only prefabs registered through RegisterPrefab, unlike PUN, which loads the prefab
		// by name from a Resources folder.
		if (!prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
		if (prefabViews.Length == 0) { Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component."); return null; }
		int[] ids = prefabViews.Select(v => AllocateViewId(owner.ID)).ToArray();
		int[] before = prefabViews.Select(v => v.viewID).ToArray();
		int[] ownersBefore = prefabViews.Select(v => v.ownerId).ToArray();
		for (int i = 0; i < ids.Length; i++) prefabViews[i].viewID = ids[i];
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		for (int i = 0; i < ids.Length; i++) { prefabViews[i].viewID = before[i]; prefabViews[i].ownerId = ownersBefore[i]; }
		PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < views.Length && i < ids.Length; i++)
		{
			views[i].viewID = ids[i];
			views[i].instantiationId = ids[0];
		}
		instantiated.Add(go);
		go.SendMessage(PhotonNetworkingMessage.OnPhotonInstantiate.ToString(), new PhotonMessageInfo(owner, ServerTimestamp, null), SendMessageOptions.DontRequireReceiver);
		return go;
	}
	static int AllocateViewId(int ownerId)
	{
		int last;
		lastSubIds.TryGetValue(ownerId, out last);
		for (int i = 1; i < MAX_VIEW_IDS; i++)
		{
			int sub = (last + i) % MAX_VIEW_IDS;
			if (sub == 0) continue;
			int id = ownerId * MAX_VIEW_IDS + sub;
			if (viewIds.Contains(id)) continue;
			viewIds.Add(id);
			lastSubIds[ownerId] = sub;
			return id;
		}
		Debug.LogError("AllocateViewID() failed. User " + ownerId + " is out of subIds, as all viewIDs are used.");
		return 0;
	}
	internal static void ViewDestroyed(PhotonView view)
	{
		if (view.instantiationId > 0) viewIds.Remove(view.viewID);
	}
	internal static PhotonPlayer FindPlayer(int id)
	{
		if (id == local.ID) return local;
		return current == null ? null : current.players.FirstOrDefault(p => p.ID == id);
	}

	// ---- the frame: operation results, held messages, serialisation ------------------------------------------
	static void Schedule(Action run)
	{
		EnsureHandler();
		steps.Add(new Step { Frame = Time.frameCount + 1, Session = session, Run = run });
	}
	// Something arriving from the server: dispatched now, or held while isMessageQueueRunning is false.
	internal static void Incoming(Action run)
	{
		EnsureHandler();
		if (isMessageQueueRunning && held.Count == 0) run(); else held.Add(run);
	}
	internal static void Tick()
	{
		while (isMessageQueueRunning && held.Count > 0) { Action a = held[0]; held.RemoveAt(0); a(); }
		while (isMessageQueueRunning && steps.Count > 0 && steps[0].Frame <= Time.frameCount)
		{
			Step s = steps[0];
			steps.RemoveAt(0);
			if (s.Session == session) s.Run();
		}
		if (!isMessageQueueRunning || !inRoom || current.players.Count < 2 || Time.unscaledTime < nextSerialize) return;
		nextSerialize = Time.unscaledTime + 1f / Math.Max(1, sendRateOnSerialize);
		foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
			if (view.isMine && view.gameObject.activeInHierarchy) view.Write();
	}
	static void Send(PhotonNetworkingMessage message, object arg = null) { Engine.Broadcast(message.ToString(), arg); }
	static void EnsureHandler()
	{
		if (handler != null) return;
		GameObject go = new GameObject("PhotonMono");
		go.hideFlags = HideFlags.HideInHierarchy;
		UnityEngine.Object.DontDestroyOnLoad(go);
		handler = go.AddComponent<PhotonHandler>();
	}
	internal static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> match)
	{
		for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && match(m)) return m;
		return null;
	}

	// ---- the host's side: what the server would hold and send -----------------------------------------------
	/// <summary>Registers a prefab under the name that Instantiate finds it by, as Unity's Resources folder would hold it.</summary>
	public static void RegisterPrefab(string name, GameObject prefab) { EnsureHandler(); prefabs[name] = prefab; }

	/// <summary>Adds a room held by the stand-in's server with remote players of the given names, listed in the lobby.</summary>
	public static Room AddRoom(string name, RoomOptions options, params string[] playerNames)
	{
		EnsureHandler();
		if (rooms.Any(r => r.Name == name)) { Debug.LogError("AddRoom: a room named '" + name + "' exists."); return null; }
		Room added = new Room(name, options ?? new RoomOptions());
		foreach (string n in playerNames) added.players.Add(new PhotonPlayer(false, added.nextActor++, n));
		if (added.players.Count > 0) added.masterClientId = added.players[0].ID;
		rooms.Add(added);
		if (insideLobby) Schedule(() => { if (insideLobby) Send(PhotonNetworkingMessage.OnReceivedRoomListUpdate); });
		return added;
	}

	/// <summary>A remote player joins the local player's room; OnPhotonPlayerConnected follows as the server's event.</summary>
	public static PhotonPlayer AddRemotePlayer(string name)
	{
		if (!inRoom) { Debug.LogError("AddRemotePlayer: the local player is in no room."); return null; }
		Room target = current;
		PhotonPlayer remote = new PhotonPlayer(false, target.nextActor++, name);
		Incoming(() =>
		{
			target.players.Add(remote);
			Send(PhotonNetworkingMessage.OnPhotonPlayerConnected, remote);
		});
		return remote;
	}

	/// <summary>A remote player leaves the local player's room: their networked objects go, then OnPhotonPlayerDisconnected.</summary>
	public static void RemoveRemotePlayer(PhotonPlayer remote)
	{
		Room target = current;
		if (target == null || remote == null || remote.isLocal) { Debug.LogError("RemoveRemotePlayer: " + remote + " is not a remote player in the local player's room."); return; }
		Incoming(() =>
		{
			if (!target.players.Remove(remote)) return;
			foreach (GameObject go in instantiated.ToList())
			{
				if (go == null) { instantiated.Remove(go); continue; }
				PhotonView view = go.GetComponentInChildren<PhotonView>(true);
				if (view != null && view.ownerId == remote.ID) { instantiated.Remove(go); UnityEngine.Object.Destroy(go); }
			}
			Send(PhotonNetworkingMessage.OnPhotonPlayerDisconnected, remote);
		});
	}

	/// <summary>A remote player's PhotonNetwork.Instantiate arriving: the registered prefab, its views owned by that player; null while messages are held.</summary>
	public static GameObject InstantiateRemote(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
	{
		if (!inRoom || owner == null || owner.isLocal || !current.players.Contains(owner)) { Debug.LogError("InstantiateRemote: " + owner + " is not a remote player in the local player's room."); return null; }
		GameObject go = null;
		Incoming(() => go = Spawn(owner, prefabName, position, rotation));
		return go;
	}

	/// <summary>Makes the next connect fail with this cause (OnFailedToConnectToPhoton).</summary>
	public static void FailNext(DisconnectCause cause) { EnsureHandler(); failConnect = cause; }
	/// <summary>Makes the next CreateRoom, JoinRoom or JoinRandomRoom fail with this message (its failure callback).</summary>
	public static void FailNext(string message) { EnsureHandler(); failRoom = message; }

	/// <summary>The server drops the connection: the room is left, then OnConnectionFail(cause) and OnDisconnectedFromPhoton.</summary>
	public static void LoseConnection(DisconnectCause cause)
	{
		if (!connected) return;
		session++;
		LeftRoom();
		state = ClientState.Disconnected;
		Send(PhotonNetworkingMessage.OnConnectionFail, cause);
		Send(PhotonNetworkingMessage.OnDisconnectedFromPhoton);
	}

	/// <summary>Forgets every room, prefab, player and setting, for a new world (Engine.Reset does it too, through PhotonMono).</summary>
	public static void Reset()
	{
		PhotonHandler h = handler;
		handler = null;
		Clear();
		if (h != null) UnityEngine.Object.DestroyImmediate(h.gameObject);
	}
	internal static void Clear()
	{
		session++;
		steps.Clear(); held.Clear(); rooms.Clear(); prefabs.Clear(); instantiated.Clear(); viewIds.Clear(); lastSubIds.Clear();
		state = ClientState.PeerCreated;
		current = null;
		local = new PhotonPlayer(true, -1, "");
		networkingPeer = new NetworkingPeer();
		autoJoinLobby = true;
		isMessageQueueRunning = true;
		sendRateOnSerialize = 10;
		nextSerialize = 0f;
		failConnect = null;
		failRoom = null;
	}
}

// PUN's PhotonMono: runs the network each frame (operation results, held messages, OnPhotonSerializeView writes).
internal sealed class PhotonHandler : UnityEngine.MonoBehaviour
{
	void Update() { if (PhotonNetwork.handler == this) PhotonNetwork.Tick(); }
	void OnDestroy()
	{
		if (PhotonNetwork.handler != this) return;
		PhotonNetwork.handler = null;
		PhotonNetwork.Clear();
	}
}
