/*
 * Runs the scavenger mode, in which players race to collect boxes, and keeps the per-player box
 * counts that rank them. A round starts with spawnStuffForLevel, which clears the scores and the
 * collected set and then spawns the subset of level collectables picked by bits of a rotated
 * constant. Each pickup goes through collectedCoin, which despawns the box, records its network ID
 * and, for local pickups, adds to the score and queues the ID on the dispatcher. Rankings are
 * rebuilt on every query by sortedScores, which keeps only connected players, so any position, win
 * or chat-line lookup reflects who is in the room at that moment.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class Game_Scavenge : MonoBehaviour
{
    public static Game_Scavenge self;

    /// <summary>
    /// The last Start to run wins, and several static methods return early while this is still
    /// null.
    /// </summary>
    void Start()
    {
        self = this;
    }

    public void Update()
    {
        // Leaving the mode puts both game numbers back to -1, which is the "no round yet" value
        // they start with.
        if (!active)
        {
            currentGameNumber = -1;
            lastGameNumber = -1;
            return;
        }
    }

    /// <summary>
    /// Positions are zero-based, so 0 gives "1st" and 16 gives "17th"; 17 or more, and any negative
    /// value, give "Last".
    /// </summary>
    public static string getPositionString(int whichPosition)
    {
        if (whichPosition == 0) { return "1st"; }
        if (whichPosition == 1) { return "2nd"; }
        if (whichPosition == 2) { return "3rd"; }
        if (whichPosition == 3) { return "4th"; }
        if (whichPosition == 4) { return "5th"; }
        if (whichPosition == 5) { return "6th"; }
        if (whichPosition == 6) { return "7th"; }
        if (whichPosition == 7) { return "8th"; }
        if (whichPosition == 8) { return "9th"; }
        if (whichPosition == 9) { return "10th"; }
        if (whichPosition == 10) { return "11th"; }
        if (whichPosition == 11) { return "12th"; }
        if (whichPosition == 12) { return "13th"; }
        if (whichPosition == 13) { return "14th"; }
        if (whichPosition == 14) { return "15th"; }
        if (whichPosition == 15) { return "16th"; }
        if (whichPosition == 16) { return "17th"; }
        return "Last";
    }

    /// <summary>
    /// True only when at least two connected players have scores and the local player is first once
    /// ties are broken, so a lone player in the room never wins.
    /// </summary>
    public static bool didPlayerWin()
    {
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        if (scoreList.Count <= 1)
        {
            return false;
        }
        if (scoreList[0].Key == PhotonNetwork.player.ID)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Out-of-range positions return 0 rather than throwing, so callers can ask for the first three
    /// places even when fewer players are ranked.
    /// </summary>
    public static int getPlayerFromPosition(int inPosition)
    {
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        if (inPosition >= scoreList.Count)
        {
            return 0;
        }
        return scoreList[inPosition].Key;
    }

    // a player without a score comes after everyone
    public static int getPlayerPosition(int inPlayer)
    {
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        for (int i = 0; i < scoreList.Count; i++)
        {
            if (scoreList[i].Key == inPlayer)
            {
                return i;
            }
        }
        return scoreList.Count;
    }

    public static bool isPlayerConnected(int inPlayer)
    {
        if (PhotonNetwork.room != null)
        {
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                if (p != null)
                {
                    if (p.ID == inPlayer)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Because a player without a score is placed at the list's count, with only two ranked players
    /// an unscored player gets position 2 and still counts as top three.
    /// </summary>
    public static bool isPlayerTop3(int inPlayer)
    {
        return (getPlayerPosition(inPlayer) <= 2);
    }

    /// <summary>
    /// Only connected players with a score entry are compared; an unscored player counts as 0 here,
    /// so another player on 0 makes it not unique.
    /// </summary>
    public static bool isPlayerScoreUnique(int inPlayer)
    {
        int myScore = getPlayerScore(inPlayer);
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        for (int i = 0; i < scoreList.Count; i++)
        {
            if (scoreList[i].Key != inPlayer)
            {
                if (scoreList[i].Value == myScore)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// With justFindThePlayer set, the requested place only serves the first check; the line then
    /// describes the local player at their own position, which is how a player outside the top
    /// three still sees their rank.
    /// </summary>
    public static string getScoreString(int whichPlace, bool justFindThePlayer = false, string spacer = "")
    {
        int playerID = getPlayerFromPosition(whichPlace);
        if (playerID == -1)
        {
            return "No player!";
        }
        if (justFindThePlayer)
        {
            playerID = PhotonNetwork.player.ID;
            whichPlace = getPlayerPosition(playerID);
        }

        // A disconnected player yields an empty string, which callers treat as "add no line".
        if (!isPlayerConnected(playerID))
        {
            return string.Empty;
        }

        bool isScoreUnique = isPlayerScoreUnique(playerID);
        bool isPlayer = (playerID == PhotonNetwork.player.ID);

        string placeText = TT.white(getPositionString(whichPlace)) + ": ";
        string nameText = isPlayer ? TT.realBlue("YOU") : NetplayManager.getExternalName(playerID);
        string scoreText = spacer + TT.white("(") + TT.white(getPlayerScore(playerID)+" boxes") + TT.white(")");

        return placeText + nameText + scoreText;
    }

    public static void dumpScoreStrings()
    {
        string result1 = getScoreString(0);
        string result2 = getScoreString(1);
        // The third line shows the real third place when the local player is in the top three;
        // otherwise it shows the local player, e.g. "5th: YOU (n boxes)" when they are fifth.
        string result3 = getScoreString(2, !isPlayerTop3(PhotonNetwork.player.ID));
        if (result1 != string.Empty) { NetplayChatBox.addLine(result1); }
        if (result2 != string.Empty) { NetplayChatBox.addLine(result2); }
        if (result3 != string.Empty) { NetplayChatBox.addLine(result3); }
    }

    /// <summary>
    /// Rotates the 32-bit constant left by numShifts, moving the top bit back into bit 0 each step,
    /// so 0 shifts returns the constant unchanged and 32 shifts bring it back round to its starting
    /// pattern.
    /// </summary>
    public static int getShiftedInt(int numShifts)
    {
        uint rand = 0xa953a35c;
        int retVal = (int)rand;
        for (int i = 0; i < numShifts; i++)
        {
            bool carry = ((retVal & int.MinValue) != 0);
            retVal = retVal << 1;
            if (carry)
            {
                retVal = (retVal | 0x1);
            }
        }
        return retVal;
    }

    public static bool bitFromInt(int inVal, int inBit)
    {
        // The bit index wraps at 32, so bit 33 reads the same bit as bit 1.
        byte bitPos = (byte)(inBit % 32);
        int result = inVal & (1 << bitPos);
        return (result != 0);
    }

    // whether we are online in a room whose custom property roomFlag is set (the room's game mode)
    public static bool isRoomFlagged(string roomFlag)
    {
        if (!StateManager.networkClear)
        {
            return false;
        }

        if (!NetplayManager.onlineMode)
        {
            return false;
        }

        if (!PhotonNetwork.connected)
        {
            return false;
        }

        if (PhotonNetwork.room == null)
        {
            return false;
        }

        if (!PhotonNetwork.room.customProperties.ContainsKey(roomFlag))
        {
            return false;
        }

        // The room property must hold a bool; the cast fails on any other type.
        return (bool)PhotonNetwork.room.customProperties[roomFlag];
    }

    public static bool active
    {
        get
        {
            return isRoomFlagged("isScavenger");
        }
    }

    public static bool playing
    {
        get
        {
            if (!active)
            {
                return false;
            }

            // Both conditions have to hold: the room is flagged for scavenger and the predicted
            // server mode is playing.
            if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Set together by spawnStuffForLevel and put back to -1 by Update whenever the mode is
    /// inactive.
    /// </summary>
    public static int currentGameNumber = -1;
    public static int lastGameNumber = -1;

    /// <summary>
    /// Returns one entry per collectable in allColls order, 1 if its network ID is in the collected
    /// set and 0 if not, so the array lines up with the level's collectable list; it is empty when
    /// either manager is missing.
    /// </summary>
    public static int[] getCollectedCoinList()
    {
        int[] retVal = new int[0];
        if (CollectableManager.self == null)
        {
            return retVal;
        }

        if (self == null)
        {
            return retVal;
        }

        retVal = new int[CollectableManager.self.allColls.Length];
        for (int i = 0; i < CollectableManager.self.allColls.Length; i++)
        {
            retVal[i] = collectedIDs.Contains(CollectableManager.self.allColls[i].networkID) ? 1 : 0;
        }
        return retVal;
    }

    public static void spawnStuffForLevel(int inGameNumber)
    {
        lastGameNumber = inGameNumber;
        currentGameNumber = inGameNumber;
        // Scores and the collected set are cleared before spawning, so each round starts from
        // nothing.
        resetPlayerScores();
        collectedIDs.Clear();

        // The game number is the rotation count, so every client given the same number spawns the
        // same boxes; collectable i appears when bit i mod 32 is set, which means collectables 32
        // and 0 always share a state.
        int randomNumber = getShiftedInt(currentGameNumber);

        Debug.Log("doing init with random seed " + currentGameNumber);
        int numSpawned = 0;
        for (int i = 0; i < CollectableManager.self.allColls.Length; i++)
        {
            bool bit = bitFromInt(randomNumber, i);
            if (bit)
            {
                Collectable c = CollectableManager.self.allColls[i];
                c.despawnRespawn(true, bit);
                // Each spawned box gets its index appended to its name, e.g. "Box[3]".
                c.name += "[" + i + "]";
                numSpawned++;
            }
        }
        Debug.Log("# Spawned = " + numSpawned);
    }

    public static void hideAllCoins()
    {
        // Returns without touching anything until both this component and the collectable manager
        // exist.
        if (self == null)
        {
            return;
        }

        if (CollectableManager.self == null)
        {
            return;
        }

        Debug.Log("HideAllCoins");

        for (int i = 0; i < CollectableManager.self.allColls.Length; i++)
        {
            Collectable c = CollectableManager.self.allColls[i];
            c.despawnRespawn(true, false);
        }
    }

    public static int collectedCoin(int objectID, int ownerID, bool local = false)
    {
        Debug.Log("Collected coin id " + objectID + " local? " + local);

        if (self == null)
        {
            // return 0 points
            return 0;
        }

        // The range checks run against the array length, while the lookup below matches on network
        // ID.
        if (objectID < 0)
        {
            // return 0 points
            return 0;
        }

        if (CollectableManager.self == null)
        {
            // return 0 points
            return 0;
        }

        if (CollectableManager.self.allColls == null)
        {
            // return 0 points
            return 0;
        }

        if (CollectableManager.self.allColls.Length == 0)
        {
            // return 0 points
            return 0;
        }

        if (objectID >= CollectableManager.self.allColls.Length)
        {
            // return 0 points
            return 0;
        }

        int collPoints = 0;

        Collectable coll = findCollectable(objectID);

        if (coll != null)
        {
            Debug.Log(" Despawning coin " + coll);
            // Points come from the collectable's network value, and the ID is added to the
            // collected set whether the pickup was local or remote.
            collPoints = coll.networkValue;
            coll.despawnRespawn(true, false);
            collectedIDs.Add(objectID);
        }
        else
        {
            Debug.Log("Couldn't find coin with network ID " + objectID);
        }

        // Only local pickups change the score and queue the ID for sending; remote pickups just
        // despawn the box and print the chat line, and addPlayerScore still drops the points
        // unless the server mode is playing.
        if (local && coll != null)
        {
            addPlayerScore(ownerID, coll.networkValue);
            if (NetplayManager.dispatcherInstance != null)
            {
                NetplayManager.dispatcherInstance.pendingCoinID.Add(coll.networkID);
            }
        }

        string nameText = TT.green(NetplayManager.getExternalName(ownerID, local));
        string pointsText = TT.blue(" +" + collPoints);
        // When the owner has no score entry the printed total falls back to "1".
        string totalText = TT.white("1");
        if (playerScores.ContainsKey(ownerID))
        {
            totalText = TT.white(string.Empty + playerScores[ownerID]);
        }
        string broadcastString = nameText + pointsText + " = " + totalText;

        NetplayChatBox.addLine(broadcastString);

        return collPoints;
    }

    // whether objectID is in the range of the level's collectables
    public static bool isCollectableID(int objectID)
    {
        if (objectID < 0 || CollectableManager.self == null || CollectableManager.self.allColls == null)
        {
            return false;
        }
        return objectID < CollectableManager.self.allColls.Length;
    }

    // the level's collectable with that network ID (the last, if more have it), or null
    public static Collectable findCollectable(int objectID)
    {
        Collectable coll = null;
        foreach (Collectable c in CollectableManager.self.allColls)
        {
            if (c.networkID == objectID)
            {
                coll = c;
            }
        }
        return coll;
    }

    public static void setPlayerScore(int inPlayer, int inScore, bool initOverride = false)
    {
        // initOverride allows scores to be written outside the playing mode; without it the write
        // is dropped.
        if (!initOverride)
        {
            if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING)
            {
                return;
            }
        }

        int oldValue = getPlayerScore(inPlayer);

        playerScores[inPlayer] = inScore;
    }

    public static void addPlayerScore(int inPlayer, int inScore)
    {
        if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING)
        {
            return;
        }

        int oldValue = getPlayerScore(inPlayer);
        // Adds to the current value, so a player on 3 who collects a box worth 2 ends up on 5.
        setPlayerScore(inPlayer, inScore + oldValue, false);
    }

    public static void resetPlayerScores()
    {
        // Swaps in a new dictionary instead of clearing the old one.
        playerScores = new Dictionary<int, int>();
    }

    public static void resetPlayerScore(int inPlayer)
    {
        // Only players who already have an entry are zeroed; no new entries are created.
        if (playerScores.ContainsKey(inPlayer))
        {
            playerScores[inPlayer] = 0;
        }
    }

    public static int getPlayerScore(int inPlayer)
    {
        if (playerScores.ContainsKey(inPlayer))
        {
            return playerScores[inPlayer];
        }
        return 0;
    }

    /// <summary>
    /// Lower values rank first among tied players, and the local player's ID is negated, so the
    /// local player goes ahead of everyone on the same score, e.g. local ID 5 becomes -5, which
    /// sorts ahead of ID 3.
    /// </summary>
    public static float getTieBreaker(int inPlayer)
    {
        float retVal = inPlayer;

        if (inPlayer == PhotonNetwork.player.ID)
        {
            retVal = -retVal;
        }

        return retVal;
    }

    public static void dumpPlayerScores()
    {
        Debug.Log("-------------------------------------------------");
        Debug.Log("-------------------");
        // The raw dictionary is logged first, then the ranked list, so the two can be compared to
        // see who the connection filter left out.
        foreach (int key in playerScores.Keys)
        {
            int score = playerScores[key];
            Debug.Log("Index  " + key);
            Debug.Log(" Name " + NetplayManager.getExternalName(key));
            Debug.Log(" Score: " + score);
        }
        Debug.Log("-------------------");
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        for (int i = 0; i < scoreList.Count; i++)
        {
            int key = scoreList[i].Key;
            int score = scoreList[i].Value;
            Debug.Log("Position  " + i);
            Debug.Log(" Name " + NetplayManager.getExternalName(key));
            Debug.Log(" Car ID: " + key);
            Debug.Log(" Score: " + score);
        }
    }

    public static List<KeyValuePair<int, int>> sortedScores()
    {
        List<KeyValuePair<int, int>> sortedScores = new List<KeyValuePair<int, int>>();

        // put all the connected players' scores in a list
        foreach (KeyValuePair<int, int> p in playerScores)
        {
            // Players who have left keep their entries but are skipped here, so every ranking
            // method ignores them.
            if (isPlayerConnected(p.Key))
            {

                // add it straight to the list
                sortedScores.Add(p);
            }
        }

        // do an inverse bubble sort with { int playerID, int score }
        for (int i = sortedScores.Count - 1; i > 0; i--)
        {
            // Each pass walks from the end of the list to the front, swapping neighbours whenever
            // the later one scores higher, so higher scores move to the front; Count-1 passes are
            // enough to fully sort the list.
            for (int k = sortedScores.Count - 1; k > 0; k--)
            {
                KeyValuePair<int, int> curKey = sortedScores[k];
                KeyValuePair<int, int> lowKey = sortedScores[k - 1];

                // the score is higher?
                if (curKey.Value > lowKey.Value)
                {
                    sortedScores[k] = lowKey;
                    sortedScores[k - 1] = curKey;
                }
                else if (curKey.Value == lowKey.Value)
                {
                    // On equal scores the entry with the lower tie-breaker moves ahead, e.g. IDs 3
                    // and 5 on 4 boxes each are ranked 3 then 5, unless 5 is the local player.
                    float key1score = getTieBreaker(curKey.Key);
                    float key2score = getTieBreaker(lowKey.Key);
                    if (key1score < key2score)
                    {
                        sortedScores[k] = lowKey;
                        sortedScores[k - 1] = curKey;
                    }
                }
            }
        }

        return sortedScores;
    }

    /// <summary>
    /// Keyed by Photon player ID, with the number of boxes as the value.
    /// </summary>
    public static Dictionary<int, int> playerScores = new Dictionary<int, int>();

    // the boxes collected this round, by network ID (sent as flags to players who join)
    static HashSet<int> collectedIDs = new HashSet<int>();

    public static Dictionary<int, float> playerTimes = new Dictionary<int, float>();
}
