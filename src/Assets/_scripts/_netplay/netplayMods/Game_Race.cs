using UnityEngine;
using System.Collections.Generic;

// Race rooms: each round picks a set of boxes from the game number (as Game_Scavenge does, so every client
// picks the same). The players placed at the start in the countdown race for their own copy of the set;
// they are ranked by how many boxes they have, then by who got that many first. The first to get the whole
// set is gotFirstPlace. Players who came later wait for the next race.
public static class Game_Race
{
    public static bool playerIsInTheCurrentRace = false;
    public static int gotFirstPlace = -1;

    public static Dictionary<int, int> playerScores = new Dictionary<int, int>();
    // the race time (seconds) at which each player reached their score
    public static Dictionary<int, float> playerTimes = new Dictionary<int, float>();

    // network IDs of this race's boxes, and those the local player has got
    static List<int> raceSet = new List<int>();
    static HashSet<int> collectedIDs = new HashSet<int>();

    public static bool active
    {
        get
        {
            return Game_Scavenge.isRoomFlagged("isRace");
        }
    }

    public static bool playing
    {
        get
        {
            return active && NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_PLAYING;
        }
    }

    // seconds since the race began (the end of the countdown), on the server's clock
    static float raceTime
    {
        get
        {
            // The time since the start includes the countdown buffer, which is taken off. Example:
            // 12500 ms since the start with a 2500 ms buffer gives 10.0 s.
            int sinceStart = Mathf.Abs(PhotonNetwork.ServerTimestamp - NetplayDispatcher.predictedStartTimestamp);
            return (sinceStart - NetplayDispatcher.getTimeForMode(NetplayDispatcher.MODE_COUNTDOWNBUFFER)) * 0.001f;
        }
    }

    // Who is in the current race and which boxes the local player sees, from the server mode.
    // reset forgets the race (a new room).
    public static void updateSets(bool reset)
    {
        if (reset)
        {
            // Returns before showSet, so the level's boxes are left as they are.
            playerIsInTheCurrentRace = false;
            gotFirstPlace = -1;
            raceSet = new List<int>();
            collectedIDs = new HashSet<int>();
            return;
        }

        if (!active)
        {
            return;
        }

        int mode = NetplayDispatcher.predictedServerMode;
        if (mode == NetplayDispatcher.MODE_INIT)
        {
            // the racers are those placed at the start in the countdown
            playerIsInTheCurrentRace = false;
        }
        else if (mode == NetplayDispatcher.MODE_COUNTDOWN || mode == NetplayDispatcher.MODE_COUNTDOWNBUFFER)
        {
            // Once placed, a player stays in the race until the next MODE_INIT. Skipping the
            // countdown or holding for the garage keeps them out.
            if (!NetplayDispatcher.playerSkippedCountdown && !NetplayManager.holdingForGarage)
            {
                playerIsInTheCurrentRace = true;
            }
        }

        // Relies on the modes from COUNTDOWN to PLAYING being consecutive numbers. Any other mode
        // hides the set.
        bool raceOn = (mode >= NetplayDispatcher.MODE_COUNTDOWN && mode <= NetplayDispatcher.MODE_PLAYING);
        showSet(playerIsInTheCurrentRace && raceOn && !NetplayManager.holdingForGarage);
    }

    static void showSet(bool show)
    {
        if (CollectableManager.self == null || CollectableManager.self.allColls == null)
        {
            return;
        }

        foreach (Collectable c in CollectableManager.self.allColls)
        {
            if (raceSet.Contains(c.networkID))
            {
                // Boxes outside the race set are never touched. A box the local player already got
                // stays hidden for them.
                c.despawnRespawn(true, show && !collectedIDs.Contains(c.networkID));
            }
        }
    }

    public static void spawnStuffForLevel(int inGameNumber)
    {
        resetPlayerScores();
        playerIsInTheCurrentRace = false;
        gotFirstPlace = -1;
        raceSet = new List<int>();
        collectedIDs = new HashSet<int>();

        if (CollectableManager.self == null || CollectableManager.self.allColls == null)
        {
            return;
        }

        // Bit i picks allColls[i], so clients agree only if they share the game number and the
        // order of allColls.
        int randomNumber = Game_Scavenge.getShiftedInt(inGameNumber);
        for (int i = 0; i < CollectableManager.self.allColls.Length; i++)
        {
            if (Game_Scavenge.bitFromInt(randomNumber, i))
            {
                raceSet.Add(CollectableManager.self.allColls[i].networkID);
            }
        }
        Debug.Log("Race #" + inGameNumber + ": " + raceSet.Count + " boxes");

        // Shows the new set at once if the countdown is already running.
        updateSets(false);
    }

    public static int collectedCoin(int objectID, int ownerID, bool local = false)
    {
        Debug.Log("Race box id " + objectID + " local? " + local);

        if (!Game_Scavenge.isCollectableID(objectID))
        {
            return 0;
        }

        Collectable coll = Game_Scavenge.findCollectable(objectID);

        // A box left from an earlier round, or not in this round's set, scores nothing.
        if (coll == null || !raceSet.Contains(objectID))
        {
            Debug.Log("Not a box of this race: " + objectID);
            return 0;
        }

        // every racer has their own copy of the set: only the local player's one goes
        if (local)
        {
            // Getting the same box twice scores nothing the second time.
            if (collectedIDs.Contains(objectID))
            {
                return 0;
            }
            collectedIDs.Add(objectID);
            coll.despawnRespawn(true, false);
            addPlayerScore(ownerID, 1);
            if (NetplayManager.dispatcherInstance != null)
            {
                NetplayManager.dispatcherInstance.pendingCoinID.Add(coll.networkID);
            }
        }

        if (ownerID > 0)
        {
            string nameText = TT.green(NetplayManager.getExternalName(ownerID, local));
            string pointsText = TT.blue(" +1");
            string totalText = TT.white(getPlayerScore(ownerID) + "/" + raceSet.Count);
            NetplayChatBox.addLine(nameText + pointsText + " = " + totalText);
        }

        return 1;
    }

    public static void setPlayerScore(int inPlayer, int inScore, bool initOverride = false)
    {
        if (!initOverride)
        {
            if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING)
            {
                return;
            }
        }

        int oldValue = getPlayerScore(inPlayer);
        playerScores[inPlayer] = inScore;

        // A score of 0 drops the time, so that player sorts after everyone who has one.
        if (inScore == 0)
        {
            playerTimes.Remove(inPlayer);
        }
        else if (inScore != oldValue)
        {
            playerTimes[inPlayer] = raceTime;
        }

        // Set once per race, for the first to reach the whole set. An empty set names nobody.
        if (gotFirstPlace < 0 && raceSet.Count > 0 && inScore >= raceSet.Count)
        {
            gotFirstPlace = inPlayer;
        }
    }

    static void addPlayerScore(int inPlayer, int inScore)
    {
        setPlayerScore(inPlayer, getPlayerScore(inPlayer) + inScore, false);
    }

    static void resetPlayerScores()
    {
        playerScores = new Dictionary<int, int>();
        playerTimes = new Dictionary<int, float>();
    }

    public static void resetPlayerScore(int inPlayer)
    {
        if (playerScores.ContainsKey(inPlayer))
        {
            playerScores[inPlayer] = 0;
        }
        playerTimes.Remove(inPlayer);
    }

    public static int getPlayerScore(int inPlayer)
    {
        if (playerScores.ContainsKey(inPlayer))
        {
            return playerScores[inPlayer];
        }
        return 0;
    }

    // connected players, best first: more boxes, then sooner, then the local player
    static List<KeyValuePair<int, int>> sortedScores()
    {
        List<KeyValuePair<int, int>> scoreList = new List<KeyValuePair<int, int>>();
        foreach (KeyValuePair<int, int> p in playerScores)
        {
            if (Game_Scavenge.isPlayerConnected(p.Key))
            {
                scoreList.Add(p);
            }
        }

        scoreList.Sort(delegate (KeyValuePair<int, int> a, KeyValuePair<int, int> b)
        {
            if (a.Value != b.Value)
            {
                return b.Value.CompareTo(a.Value);
            }
            // A player with no time ranks after everyone with the same score.
            float timeA = playerTimes.ContainsKey(a.Key) ? playerTimes[a.Key] : float.MaxValue;
            float timeB = playerTimes.ContainsKey(b.Key) ? playerTimes[b.Key] : float.MaxValue;
            if (timeA != timeB)
            {
                return timeA.CompareTo(timeB);
            }
            return Game_Scavenge.getTieBreaker(a.Key).CompareTo(Game_Scavenge.getTieBreaker(b.Key));
        });

        return scoreList;
    }

    static int getPlayerFromPosition(int inPosition)
    {
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        if (inPosition < 0 || inPosition >= scoreList.Count)
        {
            // 0 for a place nobody holds.
            return 0;
        }
        return scoreList[inPosition].Key;
    }

    // a player without a score comes after everyone
    static int getPlayerPosition(int inPlayer)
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

    public static bool isPlayerInTop3Score(int inPlayer)
    {
        // Positions start at 0. A player without a score gets the list's count, so with two scored
        // players an unscored one still counts as top 3.
        return (getPlayerPosition(inPlayer) <= 2);
    }

    public static bool isPlayerScoreUnique(int inPlayer)
    {
        int myScore = getPlayerScore(inPlayer);
        foreach (KeyValuePair<int, int> p in sortedScores())
        {
            // Compares only against connected players, but reads this player's score even if they
            // are not connected.
            if (p.Key != inPlayer && p.Value == myScore)
            {
                return false;
            }
        }
        return true;
    }

    // the local player is first of two or more, with at least a box
    public static bool didPlayerWin()
    {
        List<KeyValuePair<int, int>> scoreList = sortedScores();
        // A player alone in the list never wins.
        if (scoreList.Count <= 1)
        {
            return false;
        }
        return scoreList[0].Key == PhotonNetwork.player.ID && scoreList[0].Value > 0;
    }

    public static string getScoreString(int whichPlace, bool justFindThePlayer = false, string spacer = "")
    {
        int playerID = getPlayerFromPosition(whichPlace);
        if (justFindThePlayer)
        {
            playerID = PhotonNetwork.player.ID;
            // With justFindThePlayer, whichPlace is ignored and the local player's own place is
            // shown.
            whichPlace = getPlayerPosition(playerID);
        }

        if (!Game_Scavenge.isPlayerConnected(playerID))
        {
            return string.Empty;
        }

        bool isPlayer = (playerID == PhotonNetwork.player.ID);
        int score = getPlayerScore(playerID);
        // A full count with no recorded time shows as a count, not as finished.
        bool finished = (raceSet.Count > 0 && score >= raceSet.Count && playerTimes.ContainsKey(playerID));
        string result = finished ? ("Finished " + TT.formatTime(playerTimes[playerID])) : (score + "/" + raceSet.Count + " boxes");

        string placeText = TT.white(Game_Scavenge.getPositionString(whichPlace)) + ": ";
        string nameText = isPlayer ? TT.realBlue("YOU") : NetplayManager.getExternalName(playerID);
        string resultText = spacer + TT.white("(") + TT.white(result) + TT.white(")");

        return placeText + nameText + resultText;
    }
}
