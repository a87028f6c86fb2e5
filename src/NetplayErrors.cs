using UnityEngine;

/// <summary>
/// Static lookups only. Title and body are matched by the same message value, so a new case belongs
/// in both switches.
/// </summary>
public class NetplayErrors : MonoBehaviour {

    /// <summary>
    /// Messages not listed get the generic "Error!" title. Both join failures share one title.
    /// </summary>
    public static string getTitleForError(PhotonNetworkingMessage inMessage) {
        switch(inMessage)
        {
            case PhotonNetworkingMessage.OnConnectionFail:
                return "Connection error!";
            case PhotonNetworkingMessage.OnFailedToConnectToPhoton:
                return "Couldn't Connect!";
            case PhotonNetworkingMessage.OnPhotonCreateRoomFailed:
                return "Couldn't Create Room!";
            case PhotonNetworkingMessage.OnPhotonJoinRoomFailed:
                return "Couldn't Join Room!";
            case PhotonNetworkingMessage.OnPhotonRandomJoinFailed:
                return "Couldn't Join Room!";
            case PhotonNetworkingMessage.OnDisconnectedFromPhoton:
                return "Left Room!!";
        }
        return "Error!";
    }
    /// <summary>
    /// Unlisted messages get a generic body. OnConnectionFail and OnFailedToConnectToPhoton return
    /// the same text.
    /// </summary>
    public static string getBodyForError(PhotonNetworkingMessage inMessage) {
        switch(inMessage)
        {
        //Sent when the initial connection did not succeed. The TCP and UDP actions failed to connect to the Photon server. Check that the server address is valid and the network is available.
            case PhotonNetworkingMessage.OnConnectionFail:
                return "Please check your internet connection!";

        //Sent when a stand-alone ConnectUsingSettings() or ConnectTo...() failed because the server may be unreachable. Check network and server availability. Server address for a direct connect to the game master server.

        //Note: When you connect as AuthenticationMode.Explicit, this does not detect that the authentication request fails. It remains connected to the Name Server instead. Authentication failure runs to the OnCustomAuthenticationFailed callback. That happens shortly after the direct connect.
        //When you use PhotonNetwork.ConnectUsingSettings() to connect to a master server, that method can natively join a room on the "getting best region" server. In this case, PUN's workflow is suspend in the ServerSettings.UsePreferredRegion state until that server responds.
        //The value of PhotonPeer.connectionStateDetailed on disconnect can tell you if the master or game server caused the issue. You can also check that server's IPEndPoint.
            case PhotonNetworkingMessage.OnFailedToConnectToPhoton:
                return "Please check your internet connection!";

        //Sent by the server when a room with the requested name already existed. This can happen when two clients, at the same time, try to create a room that uses the same name.
            case PhotonNetworkingMessage.OnPhotonCreateRoomFailed:
                return "Try a different username or join another game!";

        //Called when you use JoinRoom with a name but the room is no longer available. Some other player might have closed up, removed the room as well from the public listing.
            case PhotonNetworkingMessage.OnPhotonJoinRoomFailed:
                return "It may have filled since you joined!";

        //Called by OnOperationResponse()? of random matchmaking gets a negative result from the server. In that case, the random room has to be created. Check who's next to create one if this one failed.
            case PhotonNetworkingMessage.OnPhotonRandomJoinFailed:
                return "Rooms may be full, please try again!";

        //Sent when the client loses connection, which can happen intentionally or accidentally. States "Disconnecting" and "Disconnected" of PeerState can help to figure out what's going on (check methods: OnStatusChanged()? and PeerStateValue and StatusCode).
            case PhotonNetworkingMessage.OnDisconnectedFromPhoton:
                // Returned for every disconnect, intentional ones included, since the message
                // value carries no cause.
                return "You've been idle for a while!";
        }

        return "There was an unknown connection error!";
    }
}
