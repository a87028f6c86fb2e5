//CALLBACK INFO:
// http://doc-api.photonengine.com/en/pun/v2/interface_photon_1_1_monoitf_a63db8c5da1346d70c873cee9f4c12fab.html

using UnityEngine;

/// <summary>
/// Logs Photon connection and room callbacks for debugging; each handler returns at once unless
/// netplayEnabled is set, and each message starts with this GameObject's name.
/// </summary>
public class NetplayDebug : MonoBehaviour {

    /// <summary>
    /// A bool field starts false, so logging stays off until it is set in the Inspector or in code.
    /// </summary>
    public bool netplayEnabled;

    /// <summary>
    /// Keeps the object alive across scene loads so callbacks are still logged after a level
    /// change.
    /// </summary>
    public void Awake()
    {
        GameObject.DontDestroyOnLoad(gameObject);
    }
    public void OnJoinedRoom()
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: OnJoinedRoom");
    }
    public void OnPhotonCreateRoomFailed()
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: OnPhotonCreateRoomFailed got called. This can happen if the room exists (even if not visible). Try another room name.");

    }
    public void OnPhotonJoinRoomFailed(object[] cause)
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: OnPhotonJoinRoomFailed got called. This can happen if the room is not existing or full or closed.");
      // Lists the reported cause values separated by commas.
      Debug.Log("Cause: " + string.Join(", ", cause));
    }


    public void OnPhotonRandomJoinFailed()
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: OnPhotonRandomJoinFailed got called. Happens if no room is available (or all full or invisible or closed). JoinrRandom filter-options can limit available rooms.");
    }
    public void OnCreatedRoom()
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: OnCreatedRoom");
    }
    public void OnDisconnectedFromPhoton()
    {
        if(!netplayEnabled){return;}
        Debug.Log(gameObject.name+":: Disconnected from Photon.");
    }
    public void OnFailedToConnectToPhoton(object parameters)
    {
        if(!netplayEnabled){return;}
        // Logs the status parameter as text, together with the server address the networking peer
        // holds at that moment.
        Debug.Log(gameObject.name+":: OnFailedToConnectToPhoton. StatusCode: " + parameters + " ServerAddress: " + PhotonNetwork.networkingPeer.ServerAddress);
    }
}
