/*
 * Keeps the online session in static state that the whole game shares: the online flags, the one
 * networked dispatcher, and helpers that read Photon's room and player lists. Each frame, Update
 * closes a connection that is still open after onlineMode has gone false, and it restarts a paused
 * Photon message queue once GameManager reports the player in the level. disconnect records its
 * own request in disconnectRequested, so OnDisconnectedFromPhoton can tell that case from a drop
 * nobody asked for; only an unasked drop raises the error flags. Room names and player names are
 * both cut at the first "%%".
 */
using UnityEngine;

// Holds the netplay session: the online flags, the local player's dispatcher, the room list and the names.
public class NetplayManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and null until then, which is why the static disconnect checks it before use.
    /// </summary>
    public static NetplayManager self;
    public static NetplayManager Instance { get { return self; } }

    public GameObject prefab_NetplayLabel;
    public string dispatcherPrefabName = "NetplayDispatcher";
    public int maxPlayersPerRoom = 8;
    public bool obnoxiousDebug;

    public static bool onlineMode = false;
    public static bool holdingForGarage = false;
    public static bool networkDisconnectedFlag = false;
    public static NetplayDispatcher dispatcherInstance;

    /// <summary>
    /// True from a disconnect call until Photon's disconnect callback arrives. It stops Update from
    /// calling disconnect again on every frame in between, and it marks the coming callback as one
    /// that was asked for.
    /// </summary>
    static bool disconnectRequested = false;

    public static bool onlineAndInRoom
    {
        get { return onlineMode && PhotonNetwork.inRoom; }
    }

    // a round is being played (the flip button and the coin sync to new players follow it)
    public static bool inGameMode
    {
        get { return onlineAndInRoom && NetplayDispatcher.inPlayableMode; }
    }

    void Awake()
    {
        self = this;
    }

    void Update()
    {
        // gone offline (exit, cancel, offline play): leave the lobby or room
        if (!onlineMode && PhotonNetwork.connected && !disconnectRequested)
        {
            disconnect();
        }
        // Moo_Netplay holds the messages on joining; let them run once the player is in the level
        if (PhotonNetwork.inRoom && !PhotonNetwork.isMessageQueueRunning && GameManager.playerInGame)
        {
            PhotonNetwork.isMessageQueueRunning = true;
        }
    }

    public void checkAndCreateDispatcherInstance()
    {
        // Allows at most one dispatcher, and none outside a room, because
        // PhotonNetwork.Instantiate needs a room.
        if (dispatcherInstance != null) { return; }
        if (!PhotonNetwork.inRoom) { return; }

        // Created through Photon by prefab name in group 0, so the local player owns its
        // PhotonView.
        GameObject go = PhotonNetwork.Instantiate(dispatcherPrefabName, Vector3.zero, Quaternion.identity, 0);
        if (go == null)
        {
            Debug.LogError("NetplayManager: couldn't make the dispatcher " + dispatcherPrefabName);
            return;
        }
        dispatcherInstance = go.GetComponent<NetplayDispatcher>();
    }

    public void resetDispatcher()
    {
        if (dispatcherInstance != null)
        {
            // Only the owner network-destroys the object while in a room; when not in a room, or
            // when the view belongs to someone else, the object is destroyed locally only.
            if (PhotonNetwork.inRoom && dispatcherInstance.photonView != null && dispatcherInstance.photonView.isMine)
            {
                PhotonNetwork.Destroy(dispatcherInstance.gameObject);
            }
            else
            {
                Destroy(dispatcherInstance.gameObject);
            }
        }
        // Cleared even when there was nothing to destroy, so that checkAndCreateDispatcherInstance
        // makes a fresh dispatcher next time.
        dispatcherInstance = null;
    }

    public static void disconnect()
    {
        onlineMode = false;
        holdingForGarage = false;

        if (self != null)
        {
            self.resetDispatcher();
        }
        // Cleared here as well, because resetDispatcher only runs when self exists.
        dispatcherInstance = null;

        // Photon is asked to disconnect only in states where a connection exists or is being made.
        // Otherwise no callback would follow, so disconnectRequested stays false.
        if (PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated &&
            PhotonNetwork.connectionStateDetailed != ClientState.Disconnected &&
            PhotonNetwork.connectionStateDetailed != ClientState.Disconnecting)
        {
            disconnectRequested = true;
            // While the message queue is paused, Photon holds its callbacks. It is turned back on
            // here so that OnDisconnectedFromPhoton can arrive and clear disconnectRequested.
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.Disconnect();
        }
    }

    void OnDisconnectedFromPhoton()
    {
        // For a disconnect that was asked for, only the flag is reset; disconnect has already
        // cleared everything else.
        if (disconnectRequested)
        {
            disconnectRequested = false;
            return;
        }
        if (!onlineMode) { return; }

        // lost without asking: the garage and the lobby show it
        Debug.Log("NetplayManager: disconnected from Photon");
        networkDisconnectedFlag = true;
        Moo_Netplay.errorBooted = true;
        onlineMode = false;
        holdingForGarage = false;
        dispatcherInstance = null;
    }

    #region rooms
    public static RoomInfo[] getRoomList()
    {
        return PhotonNetwork.GetRoomList();
    }

    public static int numRoomsAvailable()
    {
        // Counts every listed room, including rooms that roomBelongsToThisGame would reject.
        return getRoomList().Length;
    }

    // Moo_Netplay tags each room name with the app's identifier
    public static bool roomBelongsToThisGame(RoomInfo inRoom)
    {
        if (inRoom == null || inRoom.Name == null) { return false; }
        // With identifier a.b, a room named "X%%d[a.b][m]" matches. The brackets keep the
        // identifier a from matching inside [a.b].
        return inRoom.Name.IndexOf("[" + Application.identifier + "]") > -1;
    }

    // "Jimmy's Room%%<date>[id][mode]" -> "Jimmy's Room"
    public static string getExternalRoomName(string inName)
    {
        if (inName == null) { return string.Empty; }
        // Cuts at the first "%%". A name without it comes back whole, and a name that starts with
        // it gives an empty string.
        int cut = inName.IndexOf("%%");
        if (cut > -1)
        {
            return inName.Substring(0, cut);
        }
        return inName;
    }
    #endregion

    #region names
    public static string getExternalName(string inName)
    {
        return getExternalName(inName, false);
    }

    // the shown form of a player's name: no "%%" tail (it would cut the room names), never blank
    public static string getExternalName(string inName, bool isLocal)
    {
        // Trimming happens after the cut, so a name made only of spaces, or only of a "%%" tail,
        // falls back to the default.
        string output = getExternalRoomName(inName).Trim();
        if (output == string.Empty)
        {
            output = isLocal ? "Me" : "Player";
        }
        return output;
    }

    public static string getExternalName(int inPlayerID)
    {
        return getExternalName(inPlayerID, false);
    }

    public static string getExternalName(int inPlayerID, bool isLocal)
    {
        if (isLocal)
        {
            // For the local player, the name comes from PhotonNetwork.player, whatever inPlayerID
            // is.
            return getExternalName(PhotonNetwork.player.NickName, true);
        }
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            if (p != null && p.ID == inPlayerID)
            {
                // Each listed player supplies its own isLocal, so if the local player's ID is
                // found here, an empty name still shows "Me".
                return getExternalName(p.NickName, p.isLocal);
            }
        }
        // An ID not in the player list, such as 3, gives "Player 3".
        return "Player " + inPlayerID;
    }
    #endregion
}
