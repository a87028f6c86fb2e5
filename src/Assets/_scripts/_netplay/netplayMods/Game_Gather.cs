using UnityEngine;
using System.Collections.Generic;

// Gatherer rooms: the level's own pickups are shared by the room, each goes to whoever gets it first,
// and a player's score is the count they gathered. What was gathered and the scores belong to the room.
public static class Game_Gather
{
    // set by the dispatcher when the master's list of gathered coins came in
    public static bool gotSpawnList = false;

    static string roomName = string.Empty;
    static HashSet<int> collectedIDs = new HashSet<int>();
    static Dictionary<int, int> playerScores = new Dictionary<int, int>();

    public static bool active
    {
        get
        {
            return Game_Scavenge.isRoomFlagged("isGather");
        }
    }

    // a new room starts with nothing gathered
    static void checkRoom()
    {
        // Leaving a room also changes the name, so the next room always starts with nothing
        // gathered and no scores.
        string currentRoom = (PhotonNetwork.room != null) ? PhotonNetwork.room.Name : string.Empty;
        if (currentRoom != roomName)
        {
            roomName = currentRoom;
            collectedIDs = new HashSet<int>();
            playerScores = new Dictionary<int, int>();
            gotSpawnList = false;
        }
    }

    // one flag per collectable: 1 = gathered
    public static int[] getCollectedCoinList()
    {
        checkRoom();
        if (CollectableManager.self == null || CollectableManager.self.allColls == null)
        {
            return new int[0];
        }

        // Indexed by position in allColls, not by network ID, so the reader must order allColls
        // the same way.
        int[] retVal = new int[CollectableManager.self.allColls.Length];
        for (int i = 0; i < CollectableManager.self.allColls.Length; i++)
        {
            retVal[i] = collectedIDs.Contains(CollectableManager.self.allColls[i].networkID) ? 1 : 0;
        }
        return retVal;
    }

    public static int collectedCoin(int objectID, int ownerID, bool local = false)
    {
        Debug.Log("Gathered coin id " + objectID + " local? " + local);
        checkRoom();

        if (!Game_Scavenge.isCollectableID(objectID))
        {
            return 0;
        }

        Collectable coll = Game_Scavenge.findCollectable(objectID);

        if (coll == null)
        {
            Debug.Log("Couldn't find coin with network ID " + objectID);
            return 0;
        }

        int collPoints = coll.networkValue;
        // A gathered coin despawns for everyone, remote gathers included, because the pickups are
        // shared by the room.
        coll.despawnRespawn(true, false);
        collectedIDs.Add(objectID);

        // Only the local gatherer's score grows here and only their coin is queued for sending. A
        // remote gather changes no score.
        if (local)
        {
            addPlayerScore(ownerID, collPoints);
            if (NetplayManager.dispatcherInstance != null)
            {
                NetplayManager.dispatcherInstance.pendingCoinID.Add(coll.networkID);
            }
        }

        // owner 0 is the master's list for a new player: nobody to name
        if (ownerID > 0)
        {
            string nameText = TT.green(NetplayManager.getExternalName(ownerID, local));
            string pointsText = TT.blue(" +" + collPoints);
            string totalText = TT.white(string.Empty + getPlayerScore(ownerID));
            NetplayChatBox.addLine(nameText + pointsText + " = " + totalText);
        }

        return collPoints;
    }

    public static void setPlayerScore(int inPlayer, int inScore, bool initOverride = false)
    {
        checkRoom();
        // Outside MODE_PLAYING, scores change only with initOverride. A coin gathered then still
        // despawns but adds nothing.
        if (!initOverride)
        {
            if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING)
            {
                return;
            }
        }

        playerScores[inPlayer] = inScore;
    }

    static void addPlayerScore(int inPlayer, int inScore)
    {
        setPlayerScore(inPlayer, getPlayerScore(inPlayer) + inScore, false);
    }

    public static void resetPlayerScore(int inPlayer)
    {
        checkRoom();
        // Players with no entry already read 0, so no entry is made for them.
        if (playerScores.ContainsKey(inPlayer))
        {
            playerScores[inPlayer] = 0;
        }
    }

    public static int getPlayerScore(int inPlayer)
    {
        checkRoom();
        if (playerScores.ContainsKey(inPlayer))
        {
            return playerScores[inPlayer];
        }
        return 0;
    }
}
