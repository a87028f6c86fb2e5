using UnityEngine;

// The room's numbers, posted to the chat box when players come, go or wait in the garage.
public static class NetplayServerStats
{
    public static void show()
    {
        Room room = PhotonNetwork.room;
        if (room == null) { return; }

        string players = room.PlayerCount + " / " + room.MaxPlayers;
        NetplayChatBox.addLine(TT.grey("Players: ") + TT.white(players) + TT.grey("  Ping: ") + TT.white(PhotonNetwork.GetPing() + "ms"));
    }
}
