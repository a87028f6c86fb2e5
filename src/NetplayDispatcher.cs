/*
 * Runs a shared round cycle (init, countdown, countdown buffer, playing, playing buffer, menu) for
 * a networked game, and carries scores, collected coin IDs and chat text over each player's Photon
 * view. The round state lives in static fields, so every dispatcher instance reads and writes the
 * same prediction. Update calls updateRoomData, which advances the mode from elapsed server time,
 * and then updateChatData, which moves queued chat in and out. OnPhotonSerializeView first writes
 * or reads the round state through configureServerState, then a fixed sequence of flag-prefixed
 * fields, so reader and writer must keep the same order. Non-master clients adopt the master's
 * state through updateServerMode, and mode-entry effects run through processModeChanges on the
 * local dispatcherInstance.
 */
#region big ol using blob

using UnityEngine;
using System.Collections.Generic;

#endregion

//##############################################################################
//##############################################################################
//##############################################################################
//##############################################################################
/// <summary>
/// Per-Player object taking care of the networked communication
/// </summary>
public class NetplayDispatcher : Photon.MonoBehaviour
{
    //Connectionmanager
    public int ticker = 0;
    /// <summary>
    /// Time.time of the last ticker step; with the 0.2 s check in updateRoomData, ticker advances
    /// at most about five times a second.
    /// </summary>
    public float lastTickerTime = 0.0f;
    /// <summary>
    /// Set once updateChatData has written the welcome line, so the greeting appears a single time
    /// per dispatcher.
    /// </summary>
    bool doneInitialWelcome = false;

    /// <summary>
    /// On the local dispatcher this copies NetplayManager.holdingForGarage each frame; on remote
    /// ones it comes from the owner's packets. wasHoldingForGarage keeps the previous frame's value
    /// so updateRoomData reacts only to the change.
    /// </summary>
    public bool holdingForGarage = false;
    public bool wasHoldingForGarage = false;
    /// <summary>
    /// Set by setSynced and not cleared in this class. While it is set, the local dispatcher runs
    /// the round timer, and master packets are accepted only when more than 5 s have passed since
    /// the last accepted one.
    /// </summary>
    public bool hasSynceed = false;
    public float lastMasterPacketTime = 0.0f;


    /// <summary>
    /// Inspector copies of the static round state, written at the end of each updateRoomData.
    /// </summary>
    public int p_SeverMode = 0;
    public int p_StartTimestamp = 0;
    public int p_GameNumber = 0;

    //READ ONLY DURING NON DEBUG
    public int i_lastPacketFromMasterTimestamp;
    /// <summary>
    /// This frame's server time, its distance from the round start and the time left in the mode,
    /// all in milliseconds, copied for viewing.
    /// </summary>
    public int i_lastTimeStamp;
    public int i_timestampDelta;
    public int i_serverModeTimeLeft;

    /// <summary>
    /// Incremented on every updateRoomData call, including calls that then return early.
    /// </summary>
    public int uCount;
    /// <summary>
    /// Set by OnPhotonPlayerConnected while in game mode; the master's next write sends the full
    /// collected-coin list once and clears the flag.
    /// </summary>
    bool sendCollectedListTonewPlayers;
    /// <summary>
    /// Coin IDs waiting to go out; the next serialize write sends them and empties the list, and
    /// didEnterCountdown replaces it with a new list.
    /// </summary>
    [HideInInspector]
    public List<int> pendingCoinID = new List<int>();

    /// <summary>
    /// Chat text waiting for the next serialize write, cleared once sent. incomingChatString holds
    /// text from a remote owner until updateChatData shows it.
    /// </summary>
    [Header("Debug Stuff (Readonly)")]
    public string outgoingChatString = string.Empty;
    public string incomingChatString = string.Empty;


    /// <summary>
    /// Milliseconds left in the current mode, recomputed each frame; it goes negative when a frame
    /// lands past the mode's end before the mode advances.
    /// </summary>
    [Header("Debug - Static Previews")]
    public static int modeTimeLeft = 0;


    #region Server State Machine
    /// <summary>
    /// Mode numbers are in play order; updateServerMode compares them numerically and timeForMode
    /// is indexed by them.
    /// </summary>
    public const int MODE_INIT = 0;
    public const int MODE_COUNTDOWN = 1;
    public const int MODE_COUNTDOWNBUFFER = 2;
    public const int MODE_PLAYING = 3;
    public const int MODE_PLAYINGBUFFER = 4;
    public const int MODE_MENU = 5;
    //START/STATIC
    public static int _predictedServerMode = 0;
    public static int _predictedGameNumber = 0;
    public static int _predictedStartTimestamp = 0;
    /// <summary>
    /// True until applyCountdownPlacement puts the car on the start line; didEnterInitOrSynced sets
    /// it back to true at its end.
    /// </summary>
    public static bool playerSkippedCountdown = true;


    /// <summary>
    /// timeForMode reads this value when the class is initialised, so assigning time_playing
    /// afterwards does not change the array.
    /// </summary>
    public static int time_playing = 120000;

    //(Modifiers that were not set by server)
    //STARTS
    public const int time_init = 2000;
    public const int time_countdown = 4000;
    public const int time_countdownBuffer = 500;
    public const int time_playingBuffer = 4000;
    //DURATION - Static
    public const int time_menu = 16000;

    /// <summary>
    /// Duration of each mode in milliseconds, indexed by mode number. getTimeForMode adds them up;
    /// for example, MODE_COUNTDOWN ends 2000 + 4000 = 6000 ms after the round start.
    /// </summary>
    static int[] timeForMode = new int[]{  time_init, //0
                                    time_countdown,         //1
                                    time_countdownBuffer,   //2
                                    time_playing,           //3
                                    time_playingBuffer,     //4
                                    time_menu,              //5
                                    0,
                                    0,
                                    0,
                                    0,
                                    0};


  public static bool inPlayableMode {
    get {
      return predictedServerMode == MODE_PLAYING;
    }
  }  
  public static bool inCountdownMode {
    get {
      return predictedServerMode == MODE_COUNTDOWN;
    }
  }
  /// <summary>
  /// True in MODE_COUNTDOWN and MODE_INIT only.
  /// </summary>
  public static bool inBufferMode {
    get {
      return predictedServerMode == MODE_COUNTDOWN || predictedServerMode == MODE_INIT;
    }
  }

    /// <summary>
    /// Names the object after its owner, "Chat: Mine" for the local one, so instances can be told
    /// apart in the scene.
    /// </summary>
    void Start()
    {
        if(photonView.isMine) {
            gameObject.name = "Chat: Mine";
        } else {
            gameObject.name = "Chat: " + NetplayManager.getExternalName(photonView.ownerId);
        }
    }

    /// <summary>
    /// Chat lines are only produced while the player is in a game, online mode is on and the view
    /// exists.
    /// </summary>
    bool readyForChatMessage {
        get {
            return GameManager.playerInGame && NetplayManager.onlineMode && photonView != null;
        }
    }

    /*Finshed the current round. Continue as if we were done with the countdown. (If it wasn't too long ago)*/
    public static void finishFaster() {
        int delta = (NetplayDispatcher.modeTimeLeft - 15000);
        if (delta > 15) {
            _predictedStartTimestamp -= delta;
        }
    }



    /// <summary>
    /// Merges a reported state into the shared prediction. A lower game number is dropped entirely.
    /// Any non-zero timestamp replaces the start time, while 0 keeps it. The mode only moves
    /// forward, or from MODE_MENU back to MODE_INIT, and every mode passed over gets its entry
    /// handling in order.
    /// </summary>
    public static void updateServerMode(int inGameNumber, int inMode, int inTimeStamp = 0) {

        //Update the state number by a bunch of if statements
        if (inGameNumber > NetplayDispatcher.predictedGameNumber) {
            NetplayDispatcher._predictedGameNumber = inGameNumber;
        } else if (inGameNumber == NetplayDispatcher._predictedGameNumber) {
            //do nothing
        } else if (inGameNumber < NetplayDispatcher._predictedGameNumber) {
            Debug.Log("Ignored attempted server GAMENUMBER regression.");
            return;
        }

        //Update the timestamp
        if (inTimeStamp != 0) { //0 is an ignore
            // Both larger and smaller timestamps are stored, so the latest reporter wins.
            if (inTimeStamp > NetplayDispatcher.predictedStartTimestamp) {
                NetplayDispatcher._predictedStartTimestamp = inTimeStamp;
            } else if (inTimeStamp == NetplayDispatcher._predictedStartTimestamp) {
                //do nothing
            } else if (inTimeStamp < NetplayDispatcher._predictedStartTimestamp) {
                NetplayDispatcher._predictedStartTimestamp = inTimeStamp;
            }
        }


        //Update the server mode with some if-statements
        if (inMode > NetplayDispatcher._predictedServerMode || (inMode == NetplayDispatcher.MODE_INIT && NetplayDispatcher._predictedServerMode == NetplayDispatcher.MODE_MENU)) {
            if (inMode > NetplayDispatcher._predictedServerMode) {
                // Example: going from MODE_COUNTDOWN (1) to MODE_PLAYING (3) calls
                // processModeChanges(2) and then (3). The field already holds inMode, so the
                // handlers see the target mode. After resetStatics, going from -1 to 0 runs
                // processModeChanges(0) once.
                for (int i = NetplayDispatcher._predictedServerMode; i < inMode; i++) {
                    NetplayDispatcher._predictedServerMode = inMode; //this is not really needed
                    NetplayDispatcher.processModeChanges(i + 1);
                }
            } else {
                NetplayDispatcher._predictedServerMode = inMode;
                NetplayDispatcher.processModeChanges(MODE_INIT);
            }
        } else if (inMode == NetplayDispatcher._predictedServerMode) {
            //do nothing (we missed a packet, but we don't care)
        } else if (inMode < NetplayDispatcher._predictedServerMode) {
            Debug.Log("Ignored attempted SEVERMODE regression");
        }
    }
    public static int predictedServerMode {
        get {
            return NetplayDispatcher._predictedServerMode;
        }
    }
    public static int predictedGameNumber {
        get {
            return NetplayDispatcher._predictedGameNumber;
        }
    }
    public static int predictedStartTimestamp {
        get {
            return NetplayDispatcher._predictedStartTimestamp;
        }
    }
    /// <summary>
    /// Clears the prediction before a new session; the -1 values make any reported game number and
    /// mode count as an advance.
    /// </summary>
    public static void resetStatics() {
        _predictedServerMode = -1;
        _predictedStartTimestamp = 0;
        _predictedGameNumber = -1;
        playerSkippedCountdown = true;
        Game_Race.updateSets(true);
    }
    public static string modeToName(int inMode) {
        if(inMode == MODE_INIT)
        {
            return "MODE_INIT";
        }
        if(inMode == MODE_COUNTDOWN)
        {
            return "MODE_COUNTDOWN";
        }
        if(inMode == MODE_COUNTDOWNBUFFER)
        {
            return "MODE_COUNTDOWNBUFFER";
        }
        if(inMode == MODE_PLAYING)
        {
            return "MODE_PLAYING";
        }
        if(inMode == MODE_PLAYINGBUFFER)
        {
            return "MODE_PLAYINGBUFFER";
        }
        if(inMode == MODE_MENU)
        {
            return "MODE_MENU";
        }
        return " UNKNOWN MODE " + inMode;
    }
    /// <summary>
    /// Returns the time from round start to the end of inMode by summing every mode up to it.
    /// Example: MODE_PLAYING gives 2000 + 4000 + 500 + 120000 = 126500, or 66500 when the race
    /// halves playing time. An inMode of -1 returns 0.
    /// </summary>
    public static int getTimeForMode(int inMode) {
        int output = 0;
        for(int i=0;i<=(inMode);i++)
        {
          int thisTime = NetplayDispatcher.timeForMode[i];
          if(i == NetplayDispatcher.MODE_PLAYING && Game_Race.active){
            thisTime /= 2;
          }
          output += thisTime;
        } 
        return output; 
    }
    int lastGameNumber = -1;
    /// <summary>
    /// Reading this updates the stored value, so it is true only on the first read after the game
    /// number changes, separately for each instance.
    /// </summary>
    public bool didTheGameNumberUpdate {
        get {
            if(lastGameNumber != NetplayDispatcher.predictedGameNumber)
            {
                lastGameNumber = NetplayDispatcher.predictedGameNumber;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Countdown seconds from the previous frame, or -1 before the first; updateRoomData flashes
    /// each digit only on the frame the time crosses below it.
    /// </summary>
    float lastFloatTimeLeft = -1.0f;
    /// <summary>
    /// Runs mode-entry handling on the local dispatcher only, whichever instance received the
    /// state; without one, nothing happens. Race sets are refreshed after every entry.
    /// </summary>
    public static void processModeChanges(int inMode) {
        if(NetplayManager.dispatcherInstance == null) {
            return;
        }
        Debug.Log("Entered mode " + modeToName(inMode));

        if(inMode == NetplayDispatcher.MODE_INIT) {
            NetplayManager.dispatcherInstance.didEnterInit();
        }
        if(inMode == NetplayDispatcher.MODE_COUNTDOWN) {
            NetplayManager.dispatcherInstance.didEnterCountdown();
        }
        if(inMode == NetplayDispatcher.MODE_COUNTDOWNBUFFER) {
            NetplayManager.dispatcherInstance.didEnterCounydownBuffer();
        }
        if(inMode == NetplayDispatcher.MODE_PLAYING) {
            NetplayManager.dispatcherInstance.didEnterPlaying();
        }
        if(inMode == NetplayDispatcher.MODE_PLAYINGBUFFER) {
            NetplayManager.dispatcherInstance.didEnterPlayingBuffer();
        }
        if(inMode == NetplayDispatcher.MODE_MENU) {
            NetplayManager.dispatcherInstance.didEnterMenu();
        }
        if(Game_Race.active){
            Game_Race.updateSets(false);
        }
    }
    public bool isMyDispatcher {
        get {
            return this == NetplayManager.dispatcherInstance;
        }
    }
    /// <summary>
    /// Runs once per instance. A remote dispatcher that accepts a master packet first marks the
    /// local dispatcher synced, which starts the local round timer and runs didEnterInitOrSynced
    /// there.
    /// </summary>
    public void setSynced() {
        if(hasSynceed){
            return;
        }

        if(NetplayManager.dispatcherInstance != null)
        {
          if(this != NetplayManager.dispatcherInstance)
            {
                NetplayManager.dispatcherInstance.setSynced();
            }

        }


        hasSynceed = true;

        if(isMyDispatcher){
            didEnterInitOrSynced();
        }
    }
    /// <summary>
    /// Round setup for the local player: it spawns level contents for the game number, resets the
    /// player's score to 0, clears chat and prints the round banner. In a race, a player still
    /// flagged as having skipped the countdown gets the race-in-progress message.
    /// playerSkippedCountdown is set true last, so the player counts as unplaced until
    /// applyCountdownPlacement runs.
    /// </summary>
    public void didEnterInitOrSynced() {
        if(!isMyDispatcher){
            return;
        }



         Debug.Log("DidEnterInitOrSynced");
        Game_Race.updateSets(false);

        if(Game_Scavenge.active){
            Game_Scavenge.spawnStuffForLevel(NetplayDispatcher.predictedGameNumber);
        }
        if(Game_Race.active){
            Game_Race.spawnStuffForLevel(NetplayDispatcher.predictedGameNumber);
        }

        GoogleAnalytics.Instance.LogEvent("Gameplay", "Entered Game #" + NetplayDispatcher.predictedGameNumber, NetplayDispatcher.predictedGameNumber);
        NetplayChatBox.clear();
        NetplayChatBox.addLine("Round #" + TT.green(NetplayDispatcher.predictedGameNumber + "") + "!");


        int uid = PhotonNetwork.player.ID;
        if(Game_Gather.active){
            Game_Gather.setPlayerScore(uid,0,true);
        }
        if(Game_Scavenge.active){
            Game_Scavenge.setPlayerScore(uid,0,true);
        }
        if(Game_Race.active){
            Game_Race.setPlayerScore(uid,0,true);
        }

        if(Game_Scavenge.active){
            Instructor.flash(" ");
            Instructor.flash(" ");
            Instructor.flash("Find the most "+TT.blue("packages!"));
        }
        if(Game_Race.active) {
      
            if(playerSkippedCountdown)
            {
                Instructor.flash(" ");
                Instructor.flash("Race in progress!");
                Instructor.flash("Next one starts shortly!");
            }
        }


        playerSkippedCountdown = true;
    }

    public void didEnterInit() {
        didEnterInitOrSynced();

    }
    /// <summary>
    /// Puts the local car on its start position with full boost fuel. It does nothing when the
    /// dispatcher is not local, when there is no car or car sync, or while in the garage. While
    /// pauseForIntro is set it repeats on every call; otherwise it runs once, because clearing
    /// playerSkippedCountdown turns it off. Race sets refresh only when that flag actually changed.
    /// </summary>
    public void applyCountdownPlacement() {
        if(!isMyDispatcher){
            return;
        }
        if(Motorcycle_Controller.playerCar == null){
            return;
        }
        if(holdingForGarage){
            return;
        }
        if(Motorcycle_Controller.playerCar.getCarSync() == null){
            return;
        }

        bool firstPlace = false;
        if(Motorcycle_Controller.playerCar.pauseForIntro){
            firstPlace = true;
        }
        if(!Motorcycle_Controller.playerCar.pauseForIntro && playerSkippedCountdown){
            firstPlace = true;
        }
        if(!firstPlace){
            return;
        }
        bool skippedBefore = playerSkippedCountdown;


        Motorcycle_Controller.playerCar.boostFuel = 1.0f;

        Motorcycle_Controller.playerCar.getCarSync().applyStartPosition();
        playerSkippedCountdown = false;


        if(skippedBefore != playerSkippedCountdown) {
            if(Game_Race.active) {
                Game_Race.updateSets(false);
            }
        }

    }

    public void didEnterNewGame() {
        playerSkippedCountdown = true;
    }
    /// <summary>
    /// Places the car before anything else and starts a new pending coin list, dropping any IDs
    /// queued during the last round.
    /// </summary>
    public void didEnterCountdown() {
        applyCountdownPlacement();

        Debug.Log("DidEnterCountdown");
        this.pendingCoinID = new List<int>();
        Instructor.flash("READY!");

        if(Game_Race.active) {
            Game_Race.updateSets(false);
        }
    }
    public void didEnterCounydownBuffer() {
        Debug.Log("DidEnterCountdownBuffer");
        SoundHandler.playClip(SoundHandler.Sounds.clip_countdown_go);
        Instructor.flash(" ");
        Instructor.flash(" ");
        Instructor.flash("Go!");


        if(Game_Race.active) {
            Game_Race.updateSets(false);
        }
    }
    public void didEnterPlaying() {
        Debug.Log("DidEnterPlaying");
        if(Game_Race.active) {
            Game_Race.updateSets(false);
        }
    }
    /// <summary>
    /// Hides scavenge coins once playing time is over.
    /// </summary>
    public void didEnterPlayingBuffer() {
        Debug.Log("DidEnterPlayingBuffer");
        if(Game_Scavenge.active){
            Game_Scavenge.hideAllCoins();
        }


        if(Game_Race.active) {
            Game_Race.updateSets(false);
        }
        Instructor.flash("Finished!");
    }
    public void didEnterMenu() {
        if(Game_Race.active) {
            Game_Race.updateSets(false);
        }
        Debug.Log("DidEnterMenu");
    }
    /// <summary>
    /// Per-frame round driver: it computes elapsed time, handles garage changes and, on the local
    /// synced dispatcher only, steps the mode when its time runs out.
    /// </summary>
    public void updateRoomData ()
    {

        uCount++;
        //We may forget who we are if we come back from the end game menu. Update this object in our brief downtime.
        if(photonView == null){return;}

        // Every 0.2 s the object is nudged by the same random amount, between -0.5 and 0.5, on all
        // three axes.
        if(Time.time > lastTickerTime + 0.2f)
        {
            lastTickerTime = Time.time;
            ticker++;
            transform.position += new Vector3(1.0f,1.0f,1.0f) * (Random.value - 0.5f);
        }

        //CALCULATE SOME TIMES:
        int serverTimestamp = PhotonNetwork.ServerTimestamp;
        // Abs keeps the delta positive even if the start timestamp is ahead of server time.
        // Example: start 1000, now 7500 and mode MODE_COUNTDOWN give 6000 - 6500 = -500 left.
        int timestampDelta = Mathf.Abs(serverTimestamp - predictedStartTimestamp); //in MS
        modeTimeLeft = getTimeForMode(predictedServerMode) - timestampDelta;

        i_serverModeTimeLeft = modeTimeLeft;
        i_timestampDelta = timestampDelta;
        i_lastTimeStamp = serverTimestamp;

        {
            //Force the master to sync so it doesn't die on itself
            if(isMyDispatcher && PhotonNetwork.isMasterClient && !hasSynceed){
                // The master has nobody to hear from, so it starts game 1 in MODE_INIT at its own
                // current time and marks itself synced.
                updateServerMode(1,MODE_INIT,serverTimestamp);
                setSynced();
            }
            if(isMyDispatcher) {
                holdingForGarage = NetplayManager.holdingForGarage;
                // Leaving the garage re-runs round setup for the local player.
                if(!holdingForGarage && wasHoldingForGarage){
                    didEnterInitOrSynced();
                }
            }

            // Announces a remote player only on the frame their garage flag turns on.
            if(!isMyDispatcher && holdingForGarage && !wasHoldingForGarage) {
                NetplayChatBox.addLine(TT.blue(NetplayManager.getExternalName(photonView.owner.NickName)) + " is in the garage...");
                NetplayServerStats.show();
            }


            wasHoldingForGarage = holdingForGarage;

            //prevent the previously (and possibly incorrecly) syncced object from updating the time elsewhere.
            if(isMyDispatcher && hasSynceed) {
                // Each branch advances once elapsed time passes the cumulative end of the current
                // mode. Passing timestamp 0 keeps the round start, so every mode of a round is
                // timed from the same instant.
                int modeMaxTime = getTimeForMode(predictedServerMode);
                if(predictedServerMode == MODE_INIT) {
                    // The evaluation screen from the previous round is closed in MODE_INIT; if the
                    // flag is set but there is no instance, only the flag is cleared.
                    if(Moo_NetEval.showing) {
                        if(Moo_NetEval.self != null) {
                            Moo_NetEval.self.popDown(false); //may not work, depends on build.
                        } else {
                            Debug.LogError("NetEval null but open!");
                            Moo_NetEval.showing = false;
                        }
                    }
                    if(timestampDelta > modeMaxTime) {
                        updateServerMode(predictedGameNumber,MODE_COUNTDOWN,0);
                    }
                }
                else if(predictedServerMode == MODE_COUNTDOWN) {
                    // Seconds left; each digit flashes once. Example: 3.02 last frame and 2.98 now
                    // flashes "3". On the first frame, with -1 stored, every digit already passed
                    // fires together.
                    float countdownTimeLeft = modeTimeLeft * 0.001f;
                    if(countdownTimeLeft < 3.0f) {
                        if(lastFloatTimeLeft == -1.0f || lastFloatTimeLeft >= 3.0f) {
                            Instructor.flash("3");
                            SoundHandler.playClip(SoundHandler.Sounds.clip_countdown_321);
                        }
                    }
                    if(countdownTimeLeft < 2.0f) {
                        if(lastFloatTimeLeft == -1.0f || lastFloatTimeLeft >= 2.0f) {
                            SoundHandler.playClip(SoundHandler.Sounds.clip_countdown_321);
                            Instructor.flash("2");
                        }
                    }
                    if(countdownTimeLeft < 1.0f) {
                        if(lastFloatTimeLeft == -1.0f || lastFloatTimeLeft >= 1.0f) {
                            SoundHandler.playClip(SoundHandler.Sounds.clip_countdown_321);
                            Instructor.flash("1");
                        }
                    }
                    // Called on every countdown frame, so the car is held at the start while
                    // pauseForIntro is set, and a late arrival is placed once.
                    applyCountdownPlacement();



                    lastFloatTimeLeft = countdownTimeLeft;
                    if(timestampDelta > modeMaxTime) {
                        updateServerMode(predictedGameNumber,MODE_COUNTDOWNBUFFER,0);
                    }
                }
                else if(predictedServerMode == MODE_COUNTDOWNBUFFER) {
                    if(timestampDelta > modeMaxTime) {
                        updateServerMode(predictedGameNumber,MODE_PLAYING,0);
                    }
                }
                else if(predictedServerMode == MODE_PLAYING) {
                    // Also runs during play, so a player who arrives mid-round and is still
                    // flagged as skipped is placed once at the start.
                    applyCountdownPlacement();
                    if(timestampDelta > modeMaxTime){
                        updateServerMode(predictedGameNumber,MODE_PLAYINGBUFFER,0);
                    }
                }
                else if(predictedServerMode == MODE_PLAYINGBUFFER) {
                    if(timestampDelta > modeMaxTime) {
                        updateServerMode(predictedGameNumber,MODE_MENU,0);
                    }
                }
                else if(predictedServerMode == MODE_MENU) {
                    // The evaluation screen opens unless it is already up or the garage or
                    // settings screen is active.
                    if(!Moo_NetEval.showing && !NetplayManager.holdingForGarage && !Moo_Settings.showing)
                    {
                        Moo_NetEval.show();
                    }
                    if(timestampDelta > modeMaxTime) {
                        // The next round starts with the game number plus one and the current time
                        // as its start, going through the MODE_MENU-to-MODE_INIT path of
                        // updateServerMode.
                        updateServerMode(predictedGameNumber+1,MODE_INIT,serverTimestamp);
                    }
                }
            }


            p_SeverMode = predictedServerMode;
            p_StartTimestamp = predictedStartTimestamp;
            p_GameNumber = predictedGameNumber;
        }
    }

    /// <summary>
    /// Round state goes in a fixed order: master flag byte, mode, start timestamp, game number,
    /// garage flag byte, and reading must match it. Every owner writes it, but only packets flagged
    /// as coming from the master are applied, and never on the master itself.
    /// </summary>
    public void configureServerState(PhotonStream stream) {
        if(photonView == null){return;}
        if(stream.isWriting)
        {
            stream.SendNext((byte)(PhotonNetwork.isMasterClient ? 1 : 0));
            stream.SendNext(predictedServerMode);
            stream.SendNext(predictedStartTimestamp);
            stream.SendNext(predictedGameNumber);
            stream.SendNext((byte)(holdingForGarage ? 1 : 0));
        }

        if(stream.isReading)
        {
            bool packetIsFromMaster = (byte)stream.ReceiveNext() > 0 ? true : false;
            int packetServerMode = (int)stream.ReceiveNext();
            int packetStartTimestamp = (int)stream.ReceiveNext();
            int packetGameNumber = (int)stream.ReceiveNext();
            bool packetHoldingForGarage = (byte)stream.ReceiveNext() > 0 ? true : false;
            //DONT PANIC:
            //Does not incorporate a redundency loop, server will spam down the state packet.
            if(!isMyDispatcher) {
                holdingForGarage = packetHoldingForGarage;
            }
            // lastMasterPacketTime is per instance, so the 5 s spacing is counted separately for
            // each remote dispatcher.
            float timeSinceLastMasterPacket = Time.time - lastMasterPacketTime;
            if(packetIsFromMaster && !PhotonNetwork.isMasterClient) {
                // Once synced, master packets arriving within 5 s of the last accepted one are
                // ignored, and the local timer carries the round in between.
                if(hasSynceed && timeSinceLastMasterPacket <= 5.0f){
                    //nope
                } else { //We got a packet from the master clinet of a type we to listen to
                    lastMasterPacketTime = Time.time;
                    updateServerMode(packetGameNumber,packetServerMode,packetStartTimestamp);
                    setSynced();
                }

            }
        }
    }

    /// <summary>
    /// Per-frame chat handling. The welcome runs once, when the local car first touches ground. At
    /// most one queued string is taken per frame: a "[LOCAL]" prefix means it is shown here only,
    /// with the 7 prefix characters removed; otherwise it becomes outgoingChatString for the next
    /// write.
    /// </summary>
    public void updateChatData ()
    {
        if(readyForChatMessage && !doneInitialWelcome && isMyDispatcher) {
            if(Motorcycle_Controller.playerCar != null){

                if(Motorcycle_Controller.playerCar.isGrounded){ //send it when the player loads in.
                    doneInitialWelcome = true;
                    NetplayChatBox.addLine("Welcome, " + TT.blue( NetplayNames.getExternalName()) + "!");
                    if(Game_Race.active && !Game_Race.playerIsInTheCurrentRace){
                        NetplayChatBox.addLine("Next race starts soon!");
                    }
                    NetplayServerStats.show();
                }
            }
        }
        if(readyForChatMessage && isChatMessageWaiting && isMyDispatcher)
        {
            string nextString = popOutgoingString();
            if(nextString.IndexOf("[LOCAL]") == 0)
            {
                NetplayChatBox.addLine(nextString.Substring(7));
            }
            else {
                outgoingChatString = nextString;
                NetplayChatBox.addLine(TT.realBlue("Me") + ": " + outgoingChatString);

            }
        }
        // Remote dispatchers show received text with the owner's name, then clear it so it appears
        // once.
        if(readyForChatMessage && incomingChatString != string.Empty && !isMyDispatcher)
        {
            //Fetch the owner in a safe way
            string who = NetplayManager.getExternalName(photonView.ownerId);
            NetplayChatBox.addLine(who + ": " + incomingChatString);

            incomingChatString = string.Empty; //(save some bytes by sending empty per-packet)
        }
    }
    /// <summary>
    /// Nothing runs outside a room.
    /// </summary>
    public void Update ()
    {
        if(!PhotonNetwork.inRoom){
            return;
        }
        updateRoomData();
        updateChatData();

    }
    /// <summary>
    /// Only the local dispatcher announces joins and arms the one-time coin list sync.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer other)
    {
        if(readyForChatMessage && isMyDispatcher ) {
            NetplayChatBox.addLine(TT.white(NetplayManager.getExternalName(other.NickName)) + TT.green(" joined!"));
            NetplayServerStats.show();
            sendCollectedListTonewPlayers = NetplayManager.inGameMode;
        }
    }
    /// <summary>
    /// Score resets run even when no chat line is shown.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer other)
    {
        if(readyForChatMessage && isMyDispatcher)
        {
            NetplayChatBox.addLine(TT.blue(NetplayManager.getExternalName(other.NickName)) + TT.red(" left!"));
            NetplayServerStats.show();
        }
        if(Game_Gather.active){
            Game_Gather.resetPlayerScore(other.ID);
        }
        if(Game_Scavenge.active){
            Game_Scavenge.resetPlayerScore(other.ID);
        }
        if(Game_Race.active){
            Game_Race.resetPlayerScore(other.ID);
        }
    }
    /// <summary>
    /// After the round state comes a packet of three mode flags, each followed by a one-byte score,
    /// then a byte count of coin IDs with the IDs, a flag with the collected-coin array, and a flag
    /// with chat text. Reading takes the fields in that same order, so both halves must change
    /// together.
    /// </summary>
    void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
    {
        //Do time stuff
        configureServerState(stream);


                bool isGather = Game_Gather.active;
                bool isScavenge = Game_Scavenge.active;
                bool isRace = Game_Race.active;
        // Scores are sent for this view's owner and cast to byte, so only values 0 to 255 carry
        // over.
        if (stream.isWriting) {

            //send the "i have coins i have to sync, yo"
            if(isGather){
                stream.SendNext((byte)1);
                stream.SendNext((byte) Game_Gather.getPlayerScore(photonView.ownerId));
            } else {
                stream.SendNext((byte)0);
            }
            if(isScavenge){
                stream.SendNext((byte)1);
                stream.SendNext((byte) Game_Scavenge.getPlayerScore(photonView.ownerId));
            } else {
                stream.SendNext((byte)0);
            }
            if(isRace) {
                stream.SendNext((byte)1);
                stream.SendNext((byte) Game_Race.getPlayerScore(photonView.ownerId));
            } else {
                stream.SendNext((byte)0);
            }
            // Each queued coin ID is sent once, then the list is cleared.
            if(pendingCoinID.Count > 0){
                byte count = (byte) pendingCoinID.Count;
                stream.SendNext(count);
                for(int i=0;i<count;i++){
                    stream.SendNext(pendingCoinID[i]);
                }
                pendingCoinID.Clear();
            } else {
                stream.SendNext((byte) 0);
            }

            //Send "Here's a list of coins I've collected! Sending coins to everyone, obviously."
            if(sendCollectedListTonewPlayers && PhotonNetwork.isMasterClient)
            {
                NetplayChatBox.addLine("Syncing with new players...");
                sendCollectedListTonewPlayers = false;
                stream.SendNext((byte)1);
                if(isScavenge){
                    int[] collectedList = Game_Scavenge.getCollectedCoinList();
                    stream.SendNext(collectedList);
                }
                if(isGather){
                    int[] collectedList = Game_Gather.getCollectedCoinList();
                    stream.SendNext(collectedList);
                }
                if(!isScavenge && !isGather){
                    int[] collectedList = new int[0];
                    stream.SendNext(collectedList);
                }
            }
            else {
                stream.SendNext((byte)0);
            }

            // The chat string is sent once and cleared after writing.
            if(outgoingChatString != string.Empty)
            {
                stream.SendNext((byte)1);
                stream.SendNext(outgoingChatString);

                outgoingChatString = string.Empty;
            }else{
                stream.SendNext((byte)0);
            }

        }


        if (stream.isReading) {
            //If gather then
            if((byte)stream.ReceiveNext() > 0) {
                // Received scores are stored for the view's owner, not for the local player.
                int score = (byte) stream.ReceiveNext();

                Game_Gather.setPlayerScore(photonView.ownerId,score,false);
            }

            //If scavenge then
            if((byte)stream.ReceiveNext() > 0) {
                int score = (byte) stream.ReceiveNext();

                Game_Scavenge.setPlayerScore(photonView.ownerId,score,false);
            }
            bool scoreWasUnique = false;
            //If race
            if((byte)stream.ReceiveNext() > 0) {
                // Uniqueness is checked before the new score is stored.
                scoreWasUnique = Game_Race.isPlayerScoreUnique(photonView.ownerId);
                int score = (byte) stream.ReceiveNext();

                Game_Race.setPlayerScore(photonView.ownerId,score,false);
            }
            byte coinCount = (byte) stream.ReceiveNext();
            if(coinCount != 0){
                for(int i=0;i<coinCount;i++){
                    // Each coin ID is applied to every active mode, with the owner as collector.
                    int coinID = (int) stream.ReceiveNext();
                  Debug.Log("Got recv packet " + i + " coin id " + coinID);
                    if(isGather){
                        Game_Gather.collectedCoin(coinID,photonView.ownerId,false);
                    }
                    if(isScavenge){
                        Game_Scavenge.collectedCoin(coinID,photonView.ownerId,false);
                    }
                    if(isRace){
                        Game_Race.collectedCoin(coinID,photonView.ownerId,false);
                    }
                }
            }
            if((byte)stream.ReceiveNext() > 0)
            {
                NetplayChatBox.addLine("Syncing with other players...");
                int[] collectedList = (int[]) stream.ReceiveNext();
                Debug.Log("got list of collected coins of length..." + collectedList.Length);
                for(int i=0;i<collectedList.Length;i++)
                {
                    // The array is indexed by coin ID, with 1 marking a collected coin; these
                    // coins are applied with collector ID 0.
                    if(collectedList[i] == 1) {
                        if(isGather){
                            Game_Gather.collectedCoin(i,0,false);
                            Game_Gather.gotSpawnList = true;

                        }
                        if(isScavenge){
                            Game_Scavenge.collectedCoin(i,0,false);
                        }
                        if(isRace){
                            Game_Race.collectedCoin(i,0,false);
                        }
                    }
                }
            }
            // Empty strings are not stored, so an earlier line that has not been shown yet stays
            // in incomingChatString.
            if((byte)stream.ReceiveNext() > 0)
            {
                string receivedChatString = (string) stream.ReceiveNext();
                if(receivedChatString != string.Empty){
                    incomingChatString = receivedChatString;
                }

            }
        }
    }
    /// <summary>
    /// Static FIFO queue shared by all instances; only the local dispatcher drains it, one entry
    /// per frame in updateChatData.
    /// </summary>
    public static void pushOutgoingString(string inString) {
        pendingStrings.Add(inString); //String to be sent
    }
    public static bool isChatMessageWaiting {
        get {
            return (pendingStrings != null) && pendingStrings.Count > 0;
        }
    }
    static List<string> pendingStrings = new List<string>();
    /// <summary>
    /// Returns the oldest entry, or string.Empty when the queue is empty.
    /// </summary>
    public static string popOutgoingString() {
        string output = string.Empty;
        if(pendingStrings.Count > 0) {
            output = pendingStrings[0];
            pendingStrings.RemoveAt(0);
        }
        return output;
    }
    #endregion
}
