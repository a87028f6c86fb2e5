/*
 * Runs the online lobby menu. It connects to Photon in the EU region and switches between four
 * sub-panels (connecting, room list/login, error and name entry) based on the polled client state.
 * A player name is required; name entry enforces length and profanity rules before saving through
 * NetplayNames. Rooms are created or joined here with the game type encoded in both the room name
 * and its custom properties. Photon failure callbacks only raise static error flags. safeUpdate
 * reads these flags while a room request is pending, logs the cause and shows the matching error
 * panel.
 */
using UnityEngine;
using System.Collections;

public class Moo_Netplay : MooMenu {

	public static Moo_Netplay self;

	public bool debugOutput;

	public UILabel label_welcome;

	public GameObject sub_connecting;
	public GameObject sub_login;
	public GameObject sub_error;
	public GameObject sub_setName;

	private GameObject currentPanel;
	private bool errorState = false;
	private bool connecting = false;
	/// <summary>
	/// Set when a create or join request is sent. While it is set, safeUpdate watches for error
	/// flags or a completed join instead of refreshing the room list.
	/// </summary>
	private bool roomPending = false;

	public UILabel errorTitleLabel;
	public UILabel errorBodyLabel;

	public UILabel labelNewName;

	public NetplayButtons sourceButton;


	public int maxNameLength = 14;
	public UILabel workingNameLabel;
	public string workingNameString = "";
	public bool isTyping = false;

	private bool didSetName;

	/// <summary>
	/// Counts lobby update frames so the room list is polled only every 40th frame.
	/// </summary>
	private int roomFrameCount;
	
	private bool tickle = false; 

	/// <summary>
	/// Set by reconnectToRoom. The next time the login panel opens, it is consumed once to rejoin
	/// that room.
	/// </summary>
	private static string cachedRoomNameForReconnect = "";

	/// <summary>
	/// Concatenated room names from the previous poll, used to rebuild the buttons only when the
	/// list changes.
	/// </summary>
	private string lastRoomList = "";

	public bool mustclearrandomflag;

	public static void show(){
		MooManager.show("moo_netplay");
	}

	private void Awake(){
		self = this;
	}

	/// <summary>
	/// Spaces, underscores and dots are stripped and the rest is lowercased before a substring
	/// match against the profanity list. For example, "b a_d.x" is checked as "badx".
	/// </summary>
	public bool isProfane(string inString){
		string stringProcessed = "";

		for (int i=0;i<inString.Length;i++){
			string s = inString[i]+"";
			if (s != " " && s != "_" && s != ".") {
				stringProcessed += s;
			}
		}

		foreach (string s in NetplayNames.profanity) {
			if(stringProcessed.ToLowerInvariant().IndexOf(s) > -1){
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks run in order: empty becomes a fixed default name, fewer than 4 characters is
	/// rejected, more than maxNameLength is rejected, and a profanity match is rejected. Each
	/// rejection writes its reason to labelNewName and returns without saving. Example: "abc"
	/// fails, "abcd" passes the length check.
	/// </summary>
	public void checkName(){

		updateName();

		if (workingNameString.Length == 0) {
			workingNameString = "Jimmy";
		} else if (workingNameString.Length < 4) {
			labelNewName.text = "Too short: You need 4 or more letters.";
			return;
		}

		if (workingNameString.Length > maxNameLength) {
			labelNewName.text = "Too Long - Let's not push it.";
			return;
		}

		if (labelNewName.text.ToLowerInvariant().IndexOf("ferdinand") > -1) {
			labelNewName.text = "Nah, that's a silly name.";
			return;
		}

		if (isProfane(workingNameString)){
			labelNewName.text = "No profanity. Try again.";
			return;
		}

		NetplayNames.setName(workingNameString);
		didSetName = true;

		// Once the name is saved, the menu is shown again through MooManager.
		show();
	}

	public void removeLastChar(){
		if (workingNameString.Length > 0) {
			workingNameString = workingNameString.Substring(0,workingNameString.Length-1);
		}
	}

	/// <summary>
	/// Names arrive one character at a time, so trimming a single character keeps the name within
	/// maxNameLength. With the default 14, a 15th character is dropped. An empty name resets the
	/// prompt and clears isTyping.
	/// </summary>
	public void updateName(){
		if (workingNameString == string.Empty) {
			labelNewName.text = "Enter your name...";
			workingNameLabel.text = workingNameString;
			isTyping = false;
			return;
		}

		isTyping = true;

		if (workingNameString.Length > maxNameLength) {
			removeLastChar();
			labelNewName.text = "Too Long - Let's not push it.";
			workingNameLabel.text = workingNameString;
			return;
		}

		labelNewName.text = "Name: " + TT.blue("'") + workingNameString + TT.blue("'");;
		workingNameLabel.text = workingNameString;
	}

	public override void popUp() {
		// The base popUp runs before the panels are chosen. Any joined room is left so the player
		// returns to the lobby.
		base.popUp ();
		NetplayManager.onlineMode = true;

		NetplayNames.restoreName ();

		if (NetplayNames.nameWasSet) {
			didSetName = true;
		} else {
			didSetName = false;
			workingNameString = string.Empty;
			updateName ();
		}

		errorState = false;
		roomPending = false;
		if (PhotonNetwork.connectionStateDetailed == ClientState.Joined) {
			PhotonNetwork.LeaveRoom();
		}
		if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby) {
			setPanel(sub_login);
		} else {
			setPanel(sub_connecting);
			PhotonNetwork.autoJoinLobby = true;
			// autoJoinLobby makes the connection end in the lobby, which safeUpdate waits for
			// before showing the login panel.
			PhotonNetwork.ConnectToRegion(CloudRegionCode.eu, "1.0");
			connecting = true;
		}
	}

	public void updateRooms(){
		NetplayButtons.clearButtons ();
		if (debugOutput) Debug.Log ("updating rooms");
		// The template button is hidden and copied into the list, so it never appears as a room
		// itself.
		sourceButton.gameObject.SetActive (false);

		NetplayButtons.duplicateButton (sourceButton, 97.68f);
	}

	/// <summary>
	/// The error texts are written only when the error panel is chosen. All four panels are hidden
	/// first, so exactly one stays active.
	/// </summary>
	public void setPanel(GameObject inObj, string errorTitle = "", string errorBody = ""){
		if (inObj == sub_error) {
			errorTitleLabel.text = errorTitle;
			errorBodyLabel.text = errorBody;
		} 

		sub_connecting.SetActive (false);
		sub_login.SetActive (false);
		sub_error.SetActive (false);
		sub_setName.SetActive (false);
		inObj.SetActive (true);
		currentPanel = inObj;

		if (currentPanel == sub_connecting) {
			GoogleAnalytics.Instance.LogScreen("Online - Connecting");
		}
		if (currentPanel == sub_error) {
			GoogleAnalytics.Instance.LogScreen("Online - Error (connecting or disconnect, see event)");
		}
		if (currentPanel == sub_setName) {
			didSetName = false;
			updateName ();
			GoogleAnalytics.Instance.LogScreen("Online - Set Player Name");
		}
		if (currentPanel == sub_login) {
			GoogleAnalytics.Instance.LogScreen("Online - Login");
			updateRooms();
			if (cachedRoomNameForReconnect != string.Empty) {
				string roomNameForReconnect = cachedRoomNameForReconnect;
				// The cache is cleared before joining, so the reconnect is attempted only once.
				cachedRoomNameForReconnect = string.Empty;
				roomButton(roomNameForReconnect);
			}
			label_welcome.text = "Welcome, " + NetplayManager.getExternalName(NetplayNames.getCurrentPlayerName(false),true) + "!";
			// Without a saved name, the login panel is immediately replaced by the name-entry
			// panel.
			if (!didSetName) {
				setPanel (sub_setName);
			}
		}
	}

	public override void safeUpdate (){
		if (!tickle && PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToNameServer){
			tickle = true;
		}
	
		// A boot is checked before the connection state, so it overrides every other panel.
		if (errorBooted){
			clearErrorFlags ();
			setPanel (sub_error, NetplayErrors.getTitleForError (PhotonNetworkingMessage.OnDisconnectedFromPhoton), NetplayErrors.getBodyForError (PhotonNetworkingMessage.OnDisconnectedFromPhoton));
		} else if (connecting) {
			// While connecting, a disconnect or a failed-connection flag shows the connect error.
			// Reaching the lobby ends the connecting phase.
			if (PhotonNetwork.connectionStateDetailed == ClientState.Disconnecting || PhotonNetwork.connectionStateDetailed == ClientState.Disconnected || errorConnectingToPhoton){
				clearErrorFlags();
				setPanel(sub_error,NetplayErrors.getTitleForError(PhotonNetworkingMessage.OnFailedToConnectToPhoton),NetplayErrors.getBodyForError(PhotonNetworkingMessage.OnFailedToConnectToPhoton));
				errorState = true;
				connecting = false;
				if (debugOutput) Debug.Log("erroring, use NetplayLogger for more details");
			} else if(PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby) {
				connecting = false;
				roomPending = false;
				if (debugOutput) Debug.Log("Moo_Netplay: Connected To Master");
				setPanel(sub_login);
			}
		} else if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby) {
			if (roomPending) {

				// When several flags are set, only one cause is reported, in this order: booted,
				// create, join, random join, then a generic message. Every branch clears all
				// flags.
				if (pendingErrorFlag) {
					roomPending = false;
					if (errorBooted){
						GoogleAnalytics.Instance.LogEvent("Unexpected Disconnects","Booted",0);
						clearErrorFlags();
						setPanel (sub_error, NetplayErrors.getTitleForError (PhotonNetworkingMessage.OnDisconnectedFromPhoton), NetplayErrors.getBodyForError (PhotonNetworkingMessage.OnDisconnectedFromPhoton));
					} else if (errorCreatingRoom) {
						GoogleAnalytics.Instance.LogEvent("Unexpected Disconnects","Error Creating Room",0);
						clearErrorFlags();
						setPanel (sub_error, NetplayErrors.getTitleForError (PhotonNetworkingMessage.OnPhotonCreateRoomFailed), NetplayErrors.getBodyForError (PhotonNetworkingMessage.OnPhotonCreateRoomFailed));
					} else if (errorJoiningRoom) {
						GoogleAnalytics.Instance.LogEvent("Unexpected Disconnects","Error Joining Room",0);
						clearErrorFlags();
						setPanel (sub_error, NetplayErrors.getTitleForError (PhotonNetworkingMessage.OnPhotonJoinRoomFailed), NetplayErrors.getBodyForError (PhotonNetworkingMessage.OnPhotonJoinRoomFailed));
					} else if (errorRandomJoin) {
						GoogleAnalytics.Instance.LogEvent("Unexpected Disconnects","Error Joining Random Room",0);
						clearErrorFlags();
						setPanel (sub_error, NetplayErrors.getTitleForError (PhotonNetworkingMessage.OnPhotonRandomJoinFailed), NetplayErrors.getBodyForError (PhotonNetworkingMessage.OnPhotonRandomJoinFailed));
					} else {
						GoogleAnalytics.Instance.LogEvent("Unexpected Disconnects","Unknown error",0);
						clearErrorFlags();
						setPanel (sub_error,"Error!", "Un unknown error occured, please try again with a different name!");
					}
				}
			} else {

				if (roomFrameCount % 40 == 0) {

					// The poll is skipped while the primary mouse button is held, so the buttons
					// are not rebuilt under a press in progress. The frame counter still advances,
					// so the next attempt is 40 frames later.
					if (!UnityEngine.Input.GetMouseButton(0)){

					string thisRoomList = "";
					RoomInfo[] rooms = NetplayManager.getRoomList ();

					for (int i=0;i<NetplayManager.numRoomsAvailable ();i++) {
						thisRoomList += rooms [i].name;
					}

					// An empty list is rebuilt on every poll, not only when it changes.
					if (thisRoomList != lastRoomList || thisRoomList == "") {
						updateRooms();
					}

					lastRoomList = thisRoomList;
					}
				}
				roomFrameCount ++;
			}


		} else if(PhotonNetwork.connectionStateDetailed == ClientState.Joined) {


			if (roomPending) {
				roomPending = false;

				// Once the join completes, this pauses Photon's incoming message dispatch.
				PhotonNetwork.isMessageQueueRunning = false;
			}
		} else if (errorState) {
			if (debugOutput) Debug.Log("ES "+PhotonNetwork.connectionStateDetailed);
		} else {

		}
	}

	/// <summary>
	/// Photon calls this by name after a join. It logs the room type from its custom properties,
	/// makes sure a dispatcher exists, then starts the free-play level.
	/// </summary>
	public void OnJoinedRoom(){
		GoogleAnalytics.Instance.LogEvent("Connects","Player Joined a room.",0);
		if (PhotonNetwork.room != null && (bool)PhotonNetwork.room.CustomProperties["isGather"]) {
			GoogleAnalytics.Instance.LogEvent("Connects","Player Joined a Gather type room.",0);
		}
		if (PhotonNetwork.room != null && (bool)PhotonNetwork.room.CustomProperties["isScavenger"]) {
			GoogleAnalytics.Instance.LogEvent("Connects","Player Joined a Scavenge type room.",0);
		}
		if (PhotonNetwork.room != null && (bool)PhotonNetwork.room.CustomProperties["isRace"]) {
			GoogleAnalytics.Instance.LogEvent("Connects","Player Joined a Race type room.",0);
		}

		NetplayManager.self.checkAndCreateDispatcherInstance ();
		LevelManager.FreePlay(true);
	}

	/// <summary>
	/// Only sends the join request. Success or failure is picked up in safeUpdate through the
	/// client state or the error flags.
	/// </summary>
	public void roomButton(string inString){
		if (debugOutput) Debug.Log ("RoomButton: " + inString);
		GoogleAnalytics.Instance.LogEvent("Connects","Player Joined Existing Room",0);
		roomPending = true;
		NetplayManager.self.resetDispatcher ();
		PhotonNetwork.JoinRoom (inString);
	}

	public override void buttonPressed(string inString){

		if (inString == "btn_changename") {
			setPanel(sub_setName);
		}

		// Any one-character button id is treated as a typed letter and appended to the name.
		if (inString.Length == 1){
			workingNameString += inString;
			updateName();
		}

		if (inString == "btn_nameOK" || inString == "NAMEOK"){
			checkName();
		}

		if (inString == "btn_bcksp" || inString == "bcksp"){
			removeLastChar();
			updateName();
		}

		if(inString == "dbg_1") {
			Debug.Log("Num Rooms "+NetplayManager.numRoomsAvailable ());
			Debug.Log("ST "+PhotonNetwork.connectionStateDetailed);
		}
		if(inString == "Connect!") {
		}
		if (inString == "back_error"){
			show();
		}
		if (inString == "btn_exit"){

			NetplayManager.onlineMode = false;

			Moo_Purchase.show();
		}
		if (inString == "back_loading"){

			NetplayManager.onlineMode = false;

			this.popDown(false);
			Moo_Purchase.show();
		}
		if (inString == "btn_newroomrace"){
			doNewRoom(false,false,true);
		}
		if (inString == "btn_newroomgather"){
			doNewRoom(true,false,false);
		}
		if (inString == "btn_newroomscavenge"){
			doNewRoom(false,true,false);
		}
		if (inString == "btn_newroom"){
			doNewRoom();
		}
		if (inString == "btn_refresh"){
			show ();
		}
	}

	/// <summary>
	/// The room name combines the player's external name, the current date and time, the
	/// application identifier and one tag per game type. The same flags go into the custom
	/// properties that OnJoinedRoom reads back. With no arguments, all three flags are false.
	/// </summary>
	private void doNewRoom(bool isGather = false, bool isScavenger = false, bool isRace = false){
		string roomName = NetplayNames.getExternalName()+"'s Room%%"+System.DateTime.Now;

		roomName = roomName + "["+Application.identifier+"]";

		if (isGather) {
			roomName += "[isGather]";
		}
		
		if (isScavenger) {
			roomName += "[isScavenger]";
		}

		if (isRace) {
			roomName += "[isRace]";
		}


		
		roomPending = true;
		NetplayManager.self.resetDispatcher ();
		RoomOptions roomOptions = new RoomOptions() {
			MaxPlayers = (byte)NetplayManager.self.maxPlayersPerRoom,
		};

		roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable ();

		roomOptions.CustomRoomProperties.Add("isGather",isGather);
		roomOptions.CustomRoomProperties.Add("isScavenger",isScavenger);
		roomOptions.CustomRoomProperties.Add("isRace",isRace);
		roomOptions.CustomRoomProperties.Add("roomMode",0);

		GoogleAnalytics.Instance.LogEvent("Connects","Player Created New Room",0);
		if(isScavenger){
			GoogleAnalytics.Instance.LogEvent("Connects","Player Created Scavenger Room",0);
		} 

		if(isGather){
			GoogleAnalytics.Instance.LogEvent("Connects","Player Created Gather Room",0);
		} 

		if(isRace){
			GoogleAnalytics.Instance.LogEvent("Connects","Player Created Race Room",0);
		}


		PhotonNetwork.CreateRoom (roomName, roomOptions, null);
		
		// Flags are cleared after the create request. A failure reported later by the callback
		// still raises errorCreatingRoom, which safeUpdate reads because roomPending is set.
		clearErrorFlags ();
		setPanel (sub_connecting);
	}

	public static void clearErrorFlags(){
		errorCreatingRoom = false;
		errorJoiningRoom = false;
		errorConnectingToPhoton = false;
		errorRandomJoin = false;
		errorBooted = false;
	}

	public static bool pendingErrorFlag {
		get { return errorCreatingRoom || errorJoiningRoom || errorConnectingToPhoton || errorRandomJoin || errorBooted; }
	}

	/// <summary>
	/// When in a room, its name is cached before disconnecting so the login panel can rejoin it. In
	/// the lobby the room is null, so the cache is cleared.
	/// </summary>
	public static void reconnectToRoom(){
		if (PhotonNetwork.inRoom || PhotonNetwork.insideLobby) {
			cachedRoomNameForReconnect = PhotonNetwork.room != null ? PhotonNetwork.room.name : string.Empty;
			NetplayManager.disconnect();
			show();
		} else {
			cachedRoomNameForReconnect = string.Empty;
		}
	}

	public static bool errorBooted;
	public static bool errorCreatingRoom;
	public static bool errorJoiningRoom;
	public static bool errorConnectingToPhoton;
	public static bool errorRandomJoin;

	/// <summary>
	/// Photon calls each of these failure callbacks by name. They only raise a static flag, and
	/// safeUpdate turns that flag into an error panel.
	/// </summary>
	public void OnPhotonCreateRoomFailed(){
		errorCreatingRoom = true;
		if (debugOutput) Debug.Log ("Moo_Netplay: Room Create Failed");
	}

	public void OnPhotonJoinRoomFailed(object[] cause){
		errorJoiningRoom = true;
		if (debugOutput) Debug.Log ("Moo_Netplay: Room Join Failed");
	}

	public void OnPhotonRandomJoinFailed(){
		errorRandomJoin = true;
		if (debugOutput) Debug.Log ("Moo_Netplay: Random Join Failed");
	}

	public void OnFailedToConnectToPhoton(object parameters){
		errorConnectingToPhoton = true;
		if (debugOutput) Debug.Log ("Moo_Netplay: Failed To Connect");
	}
}
