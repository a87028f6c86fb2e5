// Stand-in for Photon PUN classic's RoomInfo, Room, RoomOptions, TypedLobby, PhotonPlayer and ExitGames' Hashtable: rooms held in this process; only what the game calls.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; TryGetValue(key, out value); return value; }
			set { base[key] = value; }
		}
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
	public string Name = "";
}

// What the lobby lists of a room: its name, counts and the custom properties named for the lobby.
public class RoomInfo
{
	internal readonly string nameField;
	internal readonly byte maxPlayersField;
	internal readonly Hashtable properties;
	readonly int listedCount;

	internal RoomInfo(string name, byte maxPlayers, Hashtable properties, int playerCount)
	{
		nameField = name;
		maxPlayersField = maxPlayers;
		this.properties = properties;
		listedCount = playerCount;
	}

	public string Name { get { return nameField; } }
	public string name { get { return nameField; } }
	public virtual int PlayerCount { get { return listedCount; } }
	public int playerCount { get { return PlayerCount; } }
	public byte MaxPlayers { get { return maxPlayersField; } }
	public byte maxPlayers { get { return maxPlayersField; } }
	public Hashtable CustomProperties { get { return properties; } }
	public Hashtable customProperties { get { return properties; } }
	/// <summary>
	/// PUN's also tells whether the room is open and visible; this stub's does not.
	/// </summary>
	public override string ToString() { return "Room: '" + nameField + "' " + PlayerCount + "/" + maxPlayersField; }
}

// A room as the server holds it and as the local player sees it once inside: its players and every custom property.
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly string[] lobbyKeys;
	internal int masterClientId;
	internal int nextActor = 1;

	internal Room(string name, RoomOptions options) : base(name, options.MaxPlayers, Copy(options.CustomRoomProperties, null), 0)
	{
		lobbyKeys = options.CustomRoomPropertiesForLobby ?? new string[0];
	}

	public override int PlayerCount { get { return players.Count; } }
	internal bool Full { get { return maxPlayersField > 0 && players.Count >= maxPlayersField; } }
	internal RoomInfo LobbyListing() { return new RoomInfo(nameField, maxPlayersField, Copy(properties, lobbyKeys), players.Count); }

	static Hashtable Copy(Hashtable from, string[] keys)
	{
		Hashtable copy = new Hashtable();
		if (from != null) foreach (KeyValuePair<object, object> kv in from) if (keys == null || keys.Contains(kv.Key as string)) copy[kv.Key] = kv.Value;
		return copy;
	}
}

public class PhotonPlayer
{
	public readonly bool isLocal;
	internal int id;
	string nickName;

	internal PhotonPlayer(bool isLocal, int id, string nickName)
	{
		this.isLocal = isLocal;
		this.id = id;
		this.nickName = nickName;
	}

	public int ID { get { return id; } }
	public string NickName
	{
		get { return nickName; }
		set
		{
			if (!isLocal) { Debug.LogError("Error: Cannot change the name of a remote player!"); return; }
			nickName = value;
		}
	}
	public bool isMasterClient { get { Room r = PhotonNetwork.room; return r != null && r.masterClientId == id; } }
	public override string ToString() { return "#" + id.ToString("00") + " '" + nickName + "'" + (isMasterClient ? "(master)" : ""); }
}
