/*
 * Drives the game's online play through the garage, lobby and rooms against a simulated
 * PhotonNetwork, one Fact per behaviour. ToLobby and NewRoom bring a freshly booted world to the
 * lobby or into a new room, and each Fact then checks menus, labels, PlayerPrefs and the captured
 * Unity log. RemoteDispatcher and Packet stand in for another player: the first puts a remote
 * dispatcher in the room and returns its view, and the second builds the object array that view
 * then delivers. The static log is shared across tests and is cleared whenever Listen runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetplayTests : WorldTest
{
	/// <summary>
	/// Unity log lines, each as its LogType, ": " and the message, so tests match entries such as
	/// "Log: ..." and look for the "Exception" prefix.
	/// </summary>
	static readonly List<string> log = new List<string>();

	/// <summary>
	/// Keeps the handler from being subscribed more than once: the subscription outlives each test,
	/// and a second one would add every message twice.
	/// </summary>
	static bool listening;

	static void Listen()
	{
		// Clears before the early return, so each test starts with an empty log even when the
		// handler is already in place.
		log.Clear();
		if (listening) return;
		listening = true;
		// The stack trace is appended only to exceptions, which keeps ordinary entries exact
		// enough for Assert.Contains to match a whole line.
		Application.logMessageReceived += (c, s, t) => log.Add(t + ": " + c + (t == LogType.Exception ? s : ""));
	}

	// From the garage to the lobby, named (typed on the keyboard, OK tapped).
	static void ToLobby(string name)
	{
		World.Boot();
		// Comes after Boot, so the log holds only what this path and the test produce.
		Listen();
		SelectFirstCar();
		World.Click("btn_online");
		Assert.True(World.RunUntil(() => World.Find("sub_setname") != null, 600));
		foreach (char ch in name) World.Click("kbkey_" + ch);
		World.Click("btn_nameok");
		// Two frames let the menu act on OK before the caller reads its labels.
		World.Run(2);
	}

	[Fact]
	public void LobbyChecksTheNameThenListsThisGamesRoomsAndJoinsOne()
	{
		ToLobby("BOB");
		// Three letters are refused and the name menu stays open, so the next key adds a fourth
		// letter to the same field.
		Assert.Equal("Too short: You need 4 or more letters.", World.LabelText("lbl_newname"));
		World.Click("kbkey_O");
		World.Click("btn_nameok");
		Assert.True(World.RunUntil(() => World.Find("sub_login") != null, 600));
		Assert.Equal("BOBO", PlayerPrefs.GetString("netplayName"));
		Assert.Contains("BOBO", World.LabelText("lbl_welcome"));
		RoomOptions opts = new RoomOptions { MaxPlayers = 8 };
		// This room's bracketed tag names a different application identifier, so the lobby must
		// leave it off the list.
		PhotonNetwork.AddRoom("Other's Room%%x[com.other.game]", opts, "Zed");
		PhotonNetwork.AddRoom("Ann's Room%%x[" + Application.identifier + "][isScavenger]", new RoomOptions { MaxPlayers = 8, CustomRoomProperties = Props(false, true, false) }, "Ann");
		Assert.True(World.RunUntil(() => NetplayButtons.currentButtonList.Count > 0, 120));
		World.Run(2);
		// Only the room tagged with this game's identifier is listed, which is why the list holds
		// exactly one button.
		Assert.Single(NetplayButtons.currentButtonList);
		Assert.Contains("Ann's Room", World.LabelText("lbl_top"));
		Assert.Contains("(Scavenger)", World.LabelText("lbl_bottom"));
		Assert.True(World.Click(NetplayButtons.currentButtonList[0].gameObject.name));
		Assert.True(World.RunUntil(() => PhotonNetwork.inRoom && World.PlayerCar != null, 1200));
		// The room's creator is already inside, so a successful join makes the count 2.
		Assert.Equal(2, PhotonNetwork.room.PlayerCount);
		Assert.NotNull(NetplayManager.dispatcherInstance);
		Assert.Contains("Log: NetplayDebug:: OnJoinedRoom", log);
	}

	// From the lobby into a new room of the button's kind, driving in the level.
	static void NewRoom(string button)
	{
		ToLobby("BOBO");
		// The new-room buttons appear only after login, hence the wait before the click.
		Assert.True(World.RunUntil(() => World.Find(button) != null, 600));
		World.Click(button);
		Assert.True(World.RunUntil(() => PhotonNetwork.inRoom && World.PlayerCar != null && GameManager.playerInGame, 1200));
	}

	[Fact]
	public void TheCameraFollowsTheNewOnlineCarWithoutAnException()
	{
		NewRoom("btn_newroom");
		// LogType.Exception prints as "Exception", so a prefix check catches any exception raised
		// while the camera takes up the car.
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void RoundClockRunsInitCountdownPlayingMenuThenTheNextRound()
	{
		NewRoom("btn_newroom");
		List<string> flashes = new List<string>();
		string last = null;
		// Records each change of the top line that isn't blank, and returns false so RunUntil
		// always runs the whole 7 seconds (7 * 60 frames) without stopping early.
		System.Func<bool> watch = () =>
		{
			string l = World.LabelText("lbl_line1");
			if (l != last && l != null && l.Trim() != "") flashes.Add(l);
			last = l;
			return false;
		};
		World.RunUntil(watch, 7 * 60);
		Assert.Equal(NetplayDispatcher.MODE_PLAYING, NetplayDispatcher.predictedServerMode);
		// Every countdown text has to show for at least one frame to be recorded, and each one
		// counts only once even if it stays up for several frames.
		Assert.Equal(new[] { "READY!", "3", "2", "1", "Go!" }, flashes.ToArray());
		// Up to 130 seconds, enough for the playing mode and its buffer to run out.
		World.RunUntil(() => NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_MENU, 130 * 60);
		Assert.Equal(NetplayDispatcher.MODE_MENU, NetplayDispatcher.predictedServerMode);
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_NetEval, 120));
		Assert.True(World.RunUntil(() => NetplayDispatcher.predictedGameNumber == 2, 20 * 60));
		Assert.Equal(NetplayDispatcher.MODE_INIT, NetplayDispatcher.predictedServerMode);
		// Keeps each "Entered mode" entry from "MODE_" onward, giving the order in which the
		// dispatcher went through its modes.
		string[] modes = log.Where(x => x.Contains("Entered mode")).Select(x => x.Substring(x.IndexOf("MODE_"))).ToArray();
		Assert.Equal(new[] { "MODE_INIT", "MODE_COUNTDOWN", "MODE_COUNTDOWNBUFFER", "MODE_PLAYING", "MODE_PLAYINGBUFFER", "MODE_MENU", "MODE_INIT" }, modes);
		Assert.Contains(NetplayChatBox.Instance.labels, l => l.text.Contains("Round #"));
		// The results are cumulative: their differences give spans of 2000, 4000, 500, 120000,
		// 4000 and 16000 for INIT through MENU, and the race room's 59000–60000 left at the start
		// of play is half of the 120000.
		Assert.Equal(new[] { 2000, 6000, 6500, 126500, 130500, 146500 }, Enumerable.Range(0, 6).Select(NetplayDispatcher.getTimeForMode).ToArray());
	}

	// A remote player in the local player's room with their own dispatcher, as their PhotonNetwork.Instantiate arrives.
	static PhotonView RemoteDispatcher(string name, out PhotonPlayer remote)
	{
		remote = PhotonNetwork.AddRemotePlayer(name);
		// Two frames between the join and the Instantiate let the room take in the player before
		// their object arrives.
		World.Run(2);
		GameObject go = PhotonNetwork.InstantiateRemote(remote, NetplayManager.self.dispatcherPrefabName, Vector3.zero, Quaternion.identity);
		World.Run(2);
		return go.GetComponent<PhotonView>();
	}

	// What a remote dispatcher sends: the round state, no scores or coins, then a chat line (or none).
	static object[] Packet(string chat, params object[] scores)
	{
		// Round state first, copied from this client's predictions, so the receiver sees a sender
		// on the same mode, start time and round number.
		List<object> p = new List<object> { (byte)0, NetplayDispatcher.predictedServerMode, NetplayDispatcher.predictedStartTimestamp, NetplayDispatcher.predictedGameNumber, (byte)0 };
		// The score bytes the caller passes go in that slot as they are; the tests put the
		// sender's score third of four, as the 3 and 2 they read back show.
		p.AddRange(scores.Length > 0 ? scores : new object[] { (byte)0, (byte)0, (byte)0 });
		// Two more zero bytes follow the scores; the mid-round join test sets the second to 1 and
		// puts an int[] coin list after it.
		p.Add((byte)0);
		p.Add((byte)0);
		// A chat flag of 1 is followed by the line's text; a flag of 0 ends the packet.
		if (chat == null) p.Add((byte)0); else { p.Add((byte)1); p.Add(chat); }
		return p.ToArray();
	}

	static string[] ChatLines()
	{
		// The six chat labels in on-screen order, the newest line last at index 5.
		return NetplayChatBox.Instance.labels.Select(l => l.text).ToArray();
	}

	[Fact]
	public void ChatSendsTheChosenPhraseToTheRoomAndShowsTheLastSixLines()
	{
		NewRoom("btn_newroom");
		PhotonPlayer ann;
		PhotonView annView = RemoteDispatcher("Ann", out ann);
		// 300 frames give the join announcement time to reach the chat box.
		World.Run(300);
		Assert.Contains(ChatLines(), l => l.Contains("Ann") && l.Contains("joined!"));
		Assert.True(World.Choose("popup_chat", "Follow me!"));
		World.Run(2);
		// The phrase chosen in the popup appears locally at once, under the local player's name
		// and before anything is sent.
		Assert.EndsWith(": Follow me!", ChatLines()[5]);
		Assert.Contains("Me", ChatLines()[5]);
		PhotonView mine = NetplayManager.dispatcherInstance.photonView;
		// The line has to be among the values the local dispatcher writes within 30 frames, so it
		// goes out with the dispatcher's own stream.
		Assert.True(World.RunUntil(() => mine.lastWritten != null && mine.lastWritten.ToArray().Contains("Follow me!"), 30));
		Assert.True(World.Choose("popup_chat", "Woo!"));
		World.Run(2);
		// A second phrase sent straight after the first is refused with a notice, and the text
		// after the closing "[-]" markup is compared.
		Assert.Equal("Sending too fast!", ChatLines()[5].Substring(ChatLines()[5].IndexOf("[-]") + 3));
		annView.Deliver(Packet("Hello!"));
		World.Run(2);
		Assert.Equal("Ann: Hello!", ChatLines()[5]);
		// Six more lines push every earlier one out of the box, showing that only the last six are
		// kept, oldest dropped first.
		for (int i = 0; i < 6; i++) NetplayChatBox.addLine("line " + i);
		Assert.Equal(new[] { "line 0", "line 1", "line 2", "line 3", "line 4", "line 5" }, ChatLines());
	}

	[Fact]
	public void APlayerWhoLeavesIsAnnouncedAndTheirCarAndNameTagGo()
	{
		NewRoom("btn_newroom");
		World.AddPlayer("Ann");
		World.Run(2);
		// The remote player's car is recognised by the name car_OL, and exactly one must exist
		// before they leave.
		Assert.Single(World.Named("car_OL"));
		Assert.True(World.RemovePlayer("Ann"));
		World.Run(2);
		Assert.Contains(ChatLines(), l => l.Contains("Ann") && l.Contains(" left!"));
		Assert.Empty(World.Named("car_OL"));
		// Any visible label carrying a NetplayLabel would be a name tag still floating over a
		// removed car.
		Assert.DoesNotContain(World.VisibleLabels(), l => l.GetComponent<NetplayLabel>() != null);
	}

	[Fact]
	public void AFailedConnectOrJoinIsShownInTheLobby()
	{
		NewWorldWithFirstCar();
		// The next connect fails with this cause, so tapping online lands on the error panel, not
		// on name entry.
		PhotonNetwork.FailNext(DisconnectCause.ExceptionOnConnect);
		World.Click("btn_online");
		Assert.True(World.RunUntil(() => World.Find("sub_error") != null && World.CurrentMenu is Moo_Netplay, 600));
		Assert.Equal("Couldn't Connect!", World.LabelText("lbl_error_title"));
		Assert.Equal("Please check your internet connection!", World.LabelText("lbl_error_body"));
		World.Click("btn_back_error");
		// Back from the error goes on to name entry, and the later join can then run through the
		// lobby as usual.
		Assert.True(World.RunUntil(() => World.Find("sub_setname") != null, 600));
		foreach (char ch in "BOBO") World.Click("kbkey_" + ch);
		World.Click("btn_nameok");
		PhotonNetwork.AddRoom("Ann's Room%%x[" + Application.identifier + "]", new RoomOptions { MaxPlayers = 8, CustomRoomProperties = Props(false, false, false) }, "Ann");
		Assert.True(World.RunUntil(() => NetplayButtons.currentButtonList.Count > 0, 600));
		World.Run(2);
		// Only the join is made to fail; the room stays listed, and the player is left out of any
		// room.
		PhotonNetwork.FailNext("Game full");
		World.Click(NetplayButtons.currentButtonList[0].gameObject.name);
		Assert.True(World.RunUntil(() => World.Find("sub_error") != null, 120));
		Assert.Equal("Couldn't Join Room!", World.LabelText("lbl_error_title"));
		Assert.False(PhotonNetwork.inRoom);
	}

	[Fact]
	public void ScavengerRoundSpawnsItsSeededBoxesCountsThemAndRanksThePlayers()
	{
		NewRoom("btn_newroomscavenge");
		Assert.True(Game_Scavenge.active);
		// The scavenger round logs how many boxes it spawned for round 1.
		Assert.Contains("Log: # Spawned = 5", log);
		// Spawned boxes are the collectables whose names end in "]", which keeps the city's fixed
		// pickups out.
		Collectable[] spawned = CollectableManager.self.allColls.Where(c => c.name.EndsWith("]")).ToArray();
		Assert.Equal(new[] { 0, 3, 4, 5, 7 }, spawned.Select(c => c.networkID).ToArray());
		PhotonPlayer ann;
		PhotonView annView = RemoteDispatcher("Ann", out ann);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		World.Key("up", true);
		// Holding up drives the car forward until it picks up a box; the key is released so later
		// frames don't carry it further.
		Assert.True(World.RunUntil(() => Game_Scavenge.getPlayerScore(PhotonNetwork.player.ID) > 0, 10 * 60));
		World.Key("up", false);
		annView.Deliver(Packet(null, (byte)0, (byte)1, (byte)3, (byte)0));
		World.Run(2);
		// The third score byte becomes the remote player's score once the packet has been read.
		Assert.Equal(3, Game_Scavenge.getPlayerScore(ann.ID));
		// sortedScores puts the highest score first, so 3 outranks the local player's score.
		Assert.Equal(ann.ID, Game_Scavenge.sortedScores()[0].Key);
		Assert.Contains("Ann", Game_Scavenge.getScoreString(0));
		Assert.Contains("3 boxes", Game_Scavenge.getScoreString(0));
		Assert.Contains("YOU", Game_Scavenge.getScoreString(1));
	}

	[Fact]
	public void APlayerJoiningMidRoundIsSentTheBoxesAlreadyCollected()
	{
		NewRoom("btn_newroomscavenge");
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		World.Key("up", true);
		Assert.True(World.RunUntil(() => Game_Scavenge.getPlayerScore(PhotonNetwork.player.ID) > 0, 10 * 60));
		World.Key("up", false);
		// The local pickup's log line reads "Collected coin id <n> local? True"; the digits after
		// "coin id " up to the next space give the box's id.
		string got = log.First(x => x.Contains("local? True"));
		int id = int.Parse(got.Substring(got.IndexOf("coin id ") + 8).Split(' ')[0]);
		PhotonPlayer ann;
		PhotonView annView = RemoteDispatcher("Ann", out ann);
		PhotonView mine = NetplayManager.dispatcherInstance.photonView;
		// When a player joins mid-round, the dispatcher's next write carries an int[] of the boxes
		// already collected.
		Assert.True(World.RunUntil(() => mine.lastWritten != null && mine.lastWritten.ToArray().Any(o => o is int[]), 30));
		// The exact array that went out is sent back in the next packet, so both sides of the list
		// are tested together.
		int[] list = (int[])mine.lastWritten.ToArray().First(o => o is int[]);
		// the joiner reads it as every client reads a master's list
		log.Clear();
		List<object> p = Packet(null, (byte)0, (byte)1, (byte)0, (byte)0).ToList();
		// Second of the two bytes after the scores set to 1, followed by the list, just before the
		// chat flag.
		p[p.Count - 2] = (byte)1;
		p.Insert(p.Count - 1, list);
		annView.Deliver(p.ToArray());
		World.Run(2);
		// The box is applied once only, and as a pickup that isn't local.
		Assert.Equal(new[] { "Log: Collected coin id " + id + " local? False" }, log.Where(x => x.Contains("Collected coin id")).ToArray());
	}

	[Fact]
	public void ResultsShowTheWinnerKeepTheWinAndCountDownToAnAdvert()
	{
		NewRoom("btn_newroomscavenge");
		PhotonPlayer ann;
		PhotonView annView = RemoteDispatcher("Ann", out ann);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		// A score of 0 for the remote player makes sure the local player wins once they collect a
		// box.
		annView.Deliver(Packet(null, (byte)0, (byte)1, (byte)0, (byte)0));
		World.Key("up", true);
		Assert.True(World.RunUntil(() => Game_Scavenge.getPlayerScore(PhotonNetwork.player.ID) > 0, 10 * 60));
		World.Key("up", false);
		// Waits up to 130 seconds, the rest of the round, for the results menu.
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_NetEval, 130 * 60));
		Assert.StartsWith("Winner! \n", World.LabelText("txt_position"));
		Assert.EndsWith(" wins!", World.LabelText("txt_position"));
		// The win is kept in PlayerPrefs, counting from the fresh world's 0.
		Assert.Equal(1, PlayerPrefs.GetInt("numWins"));
		Assert.Contains("YOU", World.LabelText("txt_name_1"));
		Assert.Contains("Ann", World.LabelText("txt_name_2"));
		// The advert countdown has to reach 2 within 4 seconds, and the interstitial's show call
		// must be logged within 4 seconds after that.
		Assert.True(World.RunUntil(() => World.LabelText("lbl_ad") == "Advert in: 2", 4 * 60));
		Assert.True(World.RunUntil(() => log.Any(x => x.StartsWith("Log: InterstitialAd.Show")), 4 * 60));
		Assert.StartsWith("Next game in: ", World.LabelText("lbl_nextlevel"));
		Assert.True(World.Choose("popup_chat_end", "Good Game!"));
		World.Run(2);
		Assert.Contains(World.VisibleLabels(), l => l.text.EndsWith(": Good Game!"));
	}

	[Fact]
	public void CarsSendTheirStateAndRemoteCarsAreSmoothedTowardWhatCameWithTheirNameShown()
	{
		NewRoom("btn_newroom");
		PhotonPlayer ann = PhotonNetwork.AddRemotePlayer("Ann");
		World.Run(2);
		// The remote car is World.Cars[1] set apart from the local car, owned by the remote
		// player.
		PhotonNetwork.InstantiateRemote(ann, World.Cars[1].Name, new Vector3(20f, 1f, 60f), Quaternion.identity);
		World.Run(10);
		Motorcycle_Controller remote = Object.FindObjectsOfType<PhotonView>().First(v => v.ownerId == ann.ID && v.GetComponent<Motorcycle_Controller>() != null).GetComponent<Motorcycle_Controller>();
		Assert.True(remote.remoteNetworkVehicle);
		PhotonView mine = World.PlayerCar.GetComponent<PhotonView>();
		Assert.True(World.RunUntil(() => mine.lastWritten != null, 30));
		// Eight values are written per update, and the first is the rigidbody's position.
		Assert.Equal(World.PlayerCar.GetComponent<Rigidbody>().position, (Vector3)mine.lastWritten.ToArray()[0]);
		Assert.Equal(8, mine.lastWritten.Count);
		Vector3 there = new Vector3(24f, 1f, 64f);
		// A single state update puts the remote car 4 units east and 4 north of where it was
		// spawned.
		remote.GetComponent<PhotonView>().Deliver(there, Quaternion.identity, Vector3.zero, Vector3.zero, 0, 1f, 0f, 0f);
		World.Run(1);
		// Horizontal distance only: y is zeroed so ride height and settling on the ground don't
		// count.
		System.Func<float> away = () => { Vector3 d = remote.GetComponent<Rigidbody>().position - there; d.y = 0f; return d.magnitude; };
		float before = away();
		World.Run(120);
		// After two seconds the remote car has to be more than 0.2 units nearer the received
		// position, showing it is eased toward it, not left where it was.
		Assert.True(away() < before - 0.2f, "from " + before + " to " + away());
		Assert.Contains(World.VisibleLabels(), l => l.GetComponent<NetplayLabel>() != null && l.text.StartsWith("Ann("));
	}

	[Fact]
	public void RaceRoomPlacesTheRacersAndHalvesThePlayTime()
	{
		NewRoom("btn_newroomrace");
		Assert.True(Game_Race.active);
		// The race room logs its round number and how many boxes that race uses.
		Assert.Contains("Log: Race #1: 5 boxes", log);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		World.Run(1);
		Assert.True(Game_Race.playerIsInTheCurrentRace);
		// Read one frame into play, the time left has to be just under 60000, half the 120000 the
		// playing mode gets in other rooms.
		Assert.InRange(NetplayDispatcher.modeTimeLeft, 59000, 60000);
		World.Key("up", true);
		Assert.True(World.RunUntil(() => Game_Race.getPlayerScore(PhotonNetwork.player.ID) > 0, 10 * 60));
		// Each pickup posts progress to chat as boxes collected out of the race's total, here 1/5.
		Assert.EndsWith("1/5[-]", ChatLines()[5]);
	}

	[Fact]
	public void GatherRoomCountsTheSharedBoxesEachPlayerGets()
	{
		NewRoom("btn_newroomgather");
		Assert.True(Game_Gather.active);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		World.Key("up", true);
		Assert.True(World.RunUntil(() => Game_Gather.getPlayerScore(PhotonNetwork.player.ID) > 0, 10 * 60));
		// The shared list counts boxes per player; after the first pickup its entries add up to 1.
		Assert.Equal(1, Game_Gather.getCollectedCoinList().Sum());
		Assert.EndsWith("= [FFFFFF]1[-]", ChatLines()[5]);
	}

	// The network IDs of the pickups that have a package showing above them.
	static int[] BoxesShown()
	{
		Transform[] packages = Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy && t.name.StartsWith("package_")).ToArray();
		// A box counts as shown when an active package sits one unit above it, within 0.1 (a
		// squared distance under 0.01); the ids come back sorted so tests can compare whole
		// arrays.
		return CollectableManager.self.allColls.Where(c => packages.Any(t => (t.position - c.transform.position - Vector3.up).sqrMagnitude < 0.01f))
			.Select(c => c.networkID).OrderBy(i => i).ToArray();
	}

	[Fact]
	public void EachRoundSpawnsTheBoxesItsNumberPicks()
	{
		NewRoom("btn_newroomscavenge");
		// Round 1 shows 0, 3, 4 and 5 here.
		Assert.Equal(new[] { 0, 3, 4, 5 }, BoxesShown());
		log.Clear();
		// Hides round 1's boxes first so the round 2 spawn can be checked by itself.
		Game_Scavenge.hideAllCoins();
		Game_Scavenge.spawnStuffForLevel(2);
		Assert.Contains("Log: # Spawned = 4", log);
		Assert.Equal(new[] { 1, 4, 5, 6 }, BoxesShown());
		// The shifted value for round 0 has bit 31 set.
		Assert.True(Game_Scavenge.bitFromInt(Game_Scavenge.getShiftedInt(0), 31));
	}

	[Fact]
	public void EqualScoresRankTheLocalPlayerFirst()
	{
		NewRoom("btn_newroomscavenge");
		PhotonPlayer ann;
		PhotonView annView = RemoteDispatcher("Ann", out ann);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		Game_Scavenge.setPlayerScore(PhotonNetwork.player.ID, 2);
		annView.Deliver(Packet(null, (byte)0, (byte)1, (byte)2, (byte)0));
		World.Run(2);
		// With both scores at 2 the local player is ranked first.
		Assert.Equal(new[] { PhotonNetwork.player.ID, ann.ID }, Game_Scavenge.sortedScores().Select(p => p.Key).ToArray());
		annView.Deliver(Packet(null, (byte)0, (byte)1, (byte)3, (byte)0));
		World.Run(2);
		// One more box puts the remote player ahead, and the local player no longer counts as the
		// winner.
		Assert.Equal(new[] { ann.ID, PhotonNetwork.player.ID }, Game_Scavenge.sortedScores().Select(p => p.Key).ToArray());
		Assert.False(Game_Scavenge.didPlayerWin());
	}

	[Fact]
	public void TheDispatcherWritesRoundStateScoresCoinsListAndChatInOrder()
	{
		NewRoom("btn_newroomscavenge");
		PhotonPlayer ann;
		RemoteDispatcher("Ann", out ann);
		Assert.True(World.RunUntil(() => NetplayDispatcher.inPlayableMode, 10 * 60));
		World.Key("up", true);
		PhotonView mine = NetplayManager.dispatcherInstance.photonView;
		// Keeps the accelerator down until the written array's tenth value turns to 1, which
		// happens once the local player has collected a box.
		Assert.True(World.RunUntil(() => mine.lastWritten != null && mine.lastWritten.ToArray()[9].Equals((byte)1), 10 * 60));
		object[] w = mine.lastWritten.ToArray();
		string got = log.First(x => x.Contains("local? True"));
		int id = int.Parse(got.Substring(got.IndexOf("coin id ") + 8).Split(' ')[0]);
		// Matched value for value: round state with game number 1, the local score bytes showing 1
		// box, the collected box's id, a zero list flag and a zero chat flag.
		object[] expected = { (byte)1, NetplayDispatcher.MODE_PLAYING, NetplayDispatcher.predictedStartTimestamp, 1, (byte)0,
			(byte)0, (byte)1, (byte)1, (byte)0, (byte)1, id, (byte)0, (byte)0 };
		Assert.Equal(expected, w);
	}

	// Whether the city's network coin shows once the player's car is in the level (free play, or a mission from the level grid).
	static bool CityCoinShows(bool mission)
	{
		if (mission)
		{
			// A mission is started from the level grid's first slot, while free play is entered
			// through the garage's play button.
			NewWorldToMissionGrid();
			World.Click("vs0");
		}
		else
		{
			NewWorldWithFirstCar();
			World.Click("btn_play");
		}
		Assert.True(World.RunUntil(() => World.PlayerCar != null && GameManager.playerInGame, 900));
		// An extra second lets the level finish showing or hiding its coins.
		World.Run(60);
		// A coin only counts as showing when its renderer is enabled; a hidden coin can still
		// exist.
		return World.Named("network_coin_0").Any(c => c.GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void NetworkCoinsShowInFreePlayButHideDuringAMission()
	{
		// Runs in a new world of its own, and then the mission check builds another.
		Assert.True(CityCoinShows(false));
		bool inMission = CityCoinShows(true);
		Assert.NotNull(MissionManager.currentMission);
		Assert.False(inMission);
	}

	[Fact]
	public void ALostConnectionIsShownInTheGarage()
	{
		NewRoom("btn_newroom");
		PhotonNetwork.LoseConnection(DisconnectCause.DisconnectByServerTimeout);
		World.Run(5);
		// Losing the connection takes the game out of online mode within a few frames.
		Assert.False(NetplayManager.onlineMode);
		Assert.True(World.Click("btn_levelend"));
		World.Run(10);
		Assert.True(World.Click("btn_confirm_garage"));
		// The disconnect notice waits to be shown until the player is back in the garage.
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_Purchase && World.Find("sub_netplay_error") != null, 600));
		Assert.Equal("You were disconnected.", World.LabelText("txt_netplay_error"));
	}

	[Fact]
	public void AReconnectAskedInTheLobbyConnectsAgainToTheLobby()
	{
		ToLobby("BOBO");
		Assert.True(World.RunUntil(() => World.Find("sub_login") != null, 600));
		// Called with the player in the lobby, not in a room.
		Moo_Netplay.reconnectToRoom();
		World.Run(60);
		// the connect that the menu starts may meet the disconnect still under way: then the player takes Back
		World.Click("btn_back_error");
		Assert.True(World.RunUntil(() => World.Find("sub_login") != null, 600));
		Assert.False(PhotonNetwork.inRoom);
	}

	[Fact]
	public void AFullRoomIsListedButCannotBeJoined()
	{
		ToLobby("BOBO");
		// A two-seat room that already holds two players.
		PhotonNetwork.AddRoom("Duo%%x[" + Application.identifier + "][isRace]", new RoomOptions { MaxPlayers = 2, CustomRoomProperties = Props(false, false, true) }, "Ann", "Cid");
		Assert.True(World.RunUntil(() => NetplayButtons.currentButtonList.Count > 0, 600));
		World.Run(2);
		Assert.Contains("Duo (Full)", World.LabelText("lbl_top"));
		Assert.Contains("(Race)", World.LabelText("lbl_bottom"));
		Assert.True(World.Click(NetplayButtons.currentButtonList[0].gameObject.name));
		// Half a second is long enough for a join to start had the click begun one.
		World.Run(30);
		Assert.False(PhotonNetwork.inRoom);
		Assert.NotNull(World.Find("sub_login"));
	}

	static ExitGames.Client.Photon.Hashtable Props(bool gather, bool scavenger, bool race)
	{
		ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
		// roomMode is always 0 here, and the three flags give the listed room its kind label.
		h["isGather"] = gather; h["isScavenger"] = scavenger; h["isRace"] = race; h["roomMode"] = 0;
		return h;
	}
}
