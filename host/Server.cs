// The Photon server's part in a typed session, through the Photon stand-in's host side: rooms that other players of
// this game made, listed in the lobby; other players in the local player's room (their dispatcher and car, what their
// clients send); failures and a dropped connection.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class World
{
	/// <summary>A room that another player of this game made (mode: free, gather, scavenger or race), with remote players of the given names; false for an unknown mode.</summary>
	public static bool AddRoom(string name, string mode, int maxPlayers, params string[] players)
	{
		string[] modes = { "free", "gather", "scavenger", "race" };
		if (!modes.Contains(mode)) return false;
		ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
		props["isGather"] = mode == "gather"; props["isScavenger"] = mode == "scavenger"; props["isRace"] = mode == "race"; props["roomMode"] = 0;
		string tag = mode == "free" ? "" : "[is" + char.ToUpper(mode[0]) + mode.Substring(1) + "]";
		PhotonNetwork.AddRoom(name + "%%" + System.DateTime.Now + "[" + Application.identifier + "]" + tag, new RoomOptions { MaxPlayers = (byte)maxPlayers, CustomRoomProperties = props }, players);
		return true;
	}

	// The remote player of that name in the local player's room, or null.
	static PhotonPlayer Remote(string name)
	{
		return PhotonNetwork.otherPlayers.FirstOrDefault(p => p.NickName == name);
	}

	/// <summary>
	/// A remote player joins the local player's room (one of that name already in the room that the local player
	/// joined stays), and their client makes its dispatcher and its car (the pickup).
	/// </summary>
	public static void AddPlayer(string name)
	{
		PhotonPlayer remote = Remote(name) ?? PhotonNetwork.AddRemotePlayer(name);
		if (remote == null) return;
		PhotonNetwork.InstantiateRemote(remote, NetplayManager.self.dispatcherPrefabName, Vector3.zero, Quaternion.identity);
		PhotonNetwork.InstantiateRemote(remote, Cars[1].Name, Vector3.zero, Quaternion.identity);
	}

	/// <summary>The remote player of that name leaves the local player's room; false when there is none.</summary>
	public static bool RemovePlayer(string name)
	{
		PhotonPlayer remote = Remote(name);
		if (remote != null) PhotonNetwork.RemoveRemotePlayer(remote);
		return remote != null;
	}

	// The view of a remote player's object that has the given script, or null.
	static PhotonView RemoteView<T>(string name) where T : Component
	{
		return Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.GetComponent<T>() != null && v.owner != null && !v.owner.isLocal && v.owner.NickName == name);
	}

	/// <summary>What a remote player's client sends of their car: its place and heading, stopped, in the pickup's paint; false when they have no car.</summary>
	public static bool MoveRemoteCar(string name, Vector3 position, float heading)
	{
		PhotonView view = RemoteView<CarSync>(name);
		if (view == null) return false;
		Color paint = Cars[1].Paint;
		view.Deliver(position, Quaternion.Euler(0f, heading, 0f), Vector3.zero, Vector3.zero, 0, paint.r, paint.g, paint.b);
		return true;
	}

	/// <summary>What a remote player's dispatcher sends: the round as the master sent it, and their score in the room's game; false when they have no dispatcher.</summary>
	public static bool SendRemoteScore(string name, int score)
	{
		PhotonView view = RemoteView<NetplayDispatcher>(name);
		if (view == null) return false;
		List<object> packet = new List<object> { (byte)0, NetplayDispatcher.predictedServerMode, NetplayDispatcher.predictedStartTimestamp, NetplayDispatcher.predictedGameNumber, (byte)0 };
		foreach (bool playing in new[] { Game_Gather.active, Game_Scavenge.active, Game_Race.active })
		{
			packet.Add(playing ? (byte)1 : (byte)0);
			if (playing) packet.Add((byte)score);
		}
		// no coins collected, no list of them, no chat line
		packet.AddRange(new object[] { (byte)0, (byte)0, (byte)0 });
		view.Deliver(packet.ToArray());
		return true;
	}

	/// <summary>A server failure: connect (the next connect fails), join (the next join finds the room full) or drop (the connection drops now); false for another word.</summary>
	public static bool Fail(string what)
	{
		if (what == "connect") PhotonNetwork.FailNext(DisconnectCause.ExceptionOnConnect);
		else if (what == "join") PhotonNetwork.FailNext("Game full");
		else if (what == "drop") PhotonNetwork.LoseConnection(DisconnectCause.DisconnectByServerTimeout);
		else return false;
		return true;
	}
}
