/*
 * Each test builds a new world and reaches a mission through the level grid, or through free play
 * for the mission giver. The test then moves cars by setting their transform and body and runs
 * frames or seconds of engine time. StartFromGrid lets a setup change the level's MissionHandler
 * before its cell is clicked and returns the mission that started. PlayAfterIntro waits for the
 * contraband phase, and DriveOnto and Deliver place the player's car on pickups and the end flag.
 * Results are read from the handler's state and scores, the HUD labels, the sounds played, minimap
 * markers and the mission_N_starx_i star keys in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Missions: started from the level grid (or again from the evaluation), played by taking the contraband to the
// flag, ended by a win, by the clock, or by the player's cancel.
public class MissionTests : WorldTest
{
	// from a new world through the garage and the level grid's missions to the first mission's intro
	static MissionHandler StartFromGrid(System.Action<MissionHandler> setup = null, int level = 0)
	{
		// Setup runs on the handler before the click, so changes such as a shorter time limit or a
		// removed end object are in place when the mission starts.
		NewWorldToMissionGrid();
		if (setup != null) setup(LevelManager.handlerForLevel(level));
		// Click returns false if the cell is missing, which fails the test here rather than later.
		Assert.True(World.Click("vs" + level));
		return MissionManager.currentMission;
	}

	static void PlayAfterIntro(MissionHandler mh)
	{
		// The 900-frame cap covers the whole intro and countdown. The five extra frames let play
		// begin before the caller moves cars.
		Assert.True(World.RunUntil(() => mh.currentState == MissionHandler.MissionState.state_get_contraband, 900));
		World.Run(5);
	}

	// the player's car driven onto a place (its transform and body put there, as driving would), a few frames on
	static void DriveOnto(GameObject place)
	{
		World.PlayerCar.transform.position = place.transform.position;
		World.PlayerCar.body.position = place.transform.position;
		// Five frames give the game time to notice the car at its new place.
		World.Run(5);
	}

	static void Deliver(MissionHandler mh, int pickup)
	{
		// One delivery is a pickup followed by the end flag. For a later pickup index, that pickup
		// must already be active; it is switched on after the previous delivery.
		DriveOnto(mh.pickup_locations[pickup]);
		DriveOnto(mh.endObject);
	}

	static List<string> Sounds()
	{
		// Names of every clip the SoundHandler source has played so far, in order. Tests compare
		// counts or look for a clip anywhere in the list.
		return GameObject.Find("SoundHandler").GetComponent<AudioSource>().Played.Select(c => c.name).ToList();
	}

	static bool Shows(string name)
	{
		GameObject go = World.Find(name);
		return go != null && go.activeInHierarchy;
	}

	[Fact]
	public void LevelGridStartsTheMissionWithItsIntroCountdownAndPlay()
	{
		// The player is placed at the first friendly start, and only z is compared, to one decimal
		// place. The loop samples every frame of the intro: the first description longer than five
		// characters shows the text being typed in, and the three line labels collect the
		// countdown values.
		MissionHandler mh = StartFromGrid();
		Assert.Equal("mission_0", mh.name);
		World.Run(1);
		Assert.Equal("moo_missionstart", World.CurrentMenu.name);
		Assert.Equal("[ffff88]01[-] : Special Delivery!", World.LabelText("lbl_title"));
		Assert.True(GameObject.Find("PlayerGPS").GetComponent<LineRenderer>().enabled);
		Assert.Equal(mh.starts_friendly[0].transform.position.z, World.PlayerCar.transform.position.z, 1);
		HashSet<string> flashed = new HashSet<string>();
		string typed = null;
		while (mh.currentState == MissionHandler.MissionState.state_intro && flashed.Count < 1000)
		{
			World.Run(1);
			if (typed == null && World.LabelText("lbl_description").Length > 5) typed = World.LabelText("lbl_description");
			foreach (string l in new[] { "lbl_line1", "lbl_line2", "lbl_line3" }) flashed.Add(World.LabelText(l));
		}
		Assert.StartsWith("Grab", typed);
		Assert.True(typed.Length < mh.missionText.Length);
		Assert.Contains("[F83636]3[-]", flashed);
		Assert.Contains("[F83636]2[-]", flashed);
		Assert.Contains("[F83636]1[-]", flashed);
		Assert.Contains(flashed, l => l != null && l.Contains("GO"));
		// Once the countdown ends, both teams' scores read 0/2 and two other cars have spawned.
		// The GPS has a route, and no marker stands at the mission's own position until it is won.
		World.Run(5);
		Assert.Equal(MissionHandler.MissionState.state_get_contraband, mh.currentState);
		Assert.False(World.CurrentMenu is Moo_MissionStart && World.CurrentMenu.state == MooMenu.stateType.state_up);
		Assert.True(Shows("get_contra"));
		Assert.StartsWith("Time: ", World.LabelText("lbl_left"));
		Assert.Equal("[3C8CFF]YOU: [-]0[DFC960]/[-]2\nTHEM[F83636]: [-]0[DFC960]/[-]2", World.LabelText("lbl_right"));
		Assert.Equal(2, mh.spawnedCars.Count);
		Assert.True(GameObject.Find("PlayerGPS").GetComponent<LineRenderer>().positionCount > 0);
		Assert.DoesNotContain(MinimapManager.Instance.markers.Values.SelectMany(d => d.Values), m => m.location == mh.transform.position);
		Assert.Contains(MinimapManager.Instance.markers.Values.SelectMany(d => d.Values), m => m.sprite == MinimapManager.MarkerSprites.icon_garage_flag_PSD);
	}

	[Fact]
	public void DeliveringTheContrabandTwiceWinsAndTheEvaluationShowsTheStarsKept()
	{
		// The first pickup moves the state to got_contraband and shows the message. The first drop
		// at the flag makes the score 1 and activates pickup 1. The second delivery wins the
		// mission.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		DriveOnto(mh.pickup_locations[0]);
		Assert.Equal(MissionHandler.MissionState.state_got_contraband, mh.currentState);
		Assert.True(Shows("got_contra"));
		Assert.Contains("Got the contraband!", World.LabelText("lbl_line1"));
		DriveOnto(mh.endObject);
		Assert.StartsWith("[3C8CFF]YOU: [-]1", World.LabelText("lbl_right"));
		Assert.True(mh.pickup_locations[1].activeSelf);
		Deliver(mh, 1);
		// The win clears the current mission, plays police_thanks, turns off the GPS line and adds
		// a four-star marker at the mission's position. Four seconds let the evaluation reveal
		// every star, and each star is both saved and shown.
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Null(MissionManager.currentMission);
		Assert.Contains("police_thanks", Sounds());
		Assert.False(GameObject.Find("PlayerGPS").GetComponent<LineRenderer>().enabled);
		Dictionary<int, MinimapManager.Marker> markers = MinimapManager.Instance.markers[MinimapManager.MarkerType.ng_tex_4star_fourstar];
		Assert.Contains(markers.Values, m => m.location == mh.transform.position);
		Engine.Run(4f);
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(1, PlayerPrefs.GetInt("mission_0_starx_" + i));
			Assert.True(Shows("star_on_" + i));
			Assert.True(Shows("alltime_on_" + i));
		}
	}

	[Fact]
	public void RetryStartsTheSameMissionAgainFromItsStart()
	{
		// After a win, retry reuses the same handler. The score resets to 0, two live cars replace
		// the old ones (null entries are skipped), and the player returns to the start.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		Deliver(mh, 0);
		Deliver(mh, 1);
		Engine.Run(2.5f);
		World.Click("btn_eval_retry");
		World.Run(1);
		Assert.Same(mh, MissionManager.currentMission);
		Assert.Equal("moo_missionstart", World.CurrentMenu.name);
		Assert.Equal(0, mh.playerScore);
		Assert.Equal(2, mh.spawnedCars.Count(c => c != null));
		Assert.Equal(mh.starts_friendly[0].transform.position.z, World.PlayerCar.transform.position.z, 1);
		PlayAfterIntro(mh);
		Assert.True(Shows("get_contra"));
	}

	[Fact]
	public void RetryAfterACancelInTheFirstSecondReplaysTheMission()
	{
		// The cancel comes 60 frames in, still during the intro. The log is captured just before
		// retry, so only that click's output is checked for exceptions.
		MissionHandler mh = StartFromGrid();
		World.Run(60);
		World.Click("btn_cancel");
		Engine.Run(2.5f);
		List<string> log = Log();
		World.Click("btn_eval_retry");
		Assert.DoesNotContain(log, l => l.Contains("Exception"));
		Assert.Same(mh, MissionManager.currentMission);
		PlayAfterIntro(mh);
		Assert.True(Shows("get_contra"));
	}

	[Fact]
	public void RunningOutOfTimeLosesWithoutStarsAndCloseReturnsToTheGarage()
	{
		// With a 20 s limit, 10 s into play the clock shows 0:09 because a little play time had
		// already passed. After 11 s more, the limit has passed.
		MissionHandler mh = StartFromGrid(m => m.timeLimit = 20f);
		PlayAfterIntro(mh);
		Engine.Run(10f);
		Assert.NotEqual(MissionHandler.MissionState.state_ended, mh.currentState);
		Assert.Contains("0:09", World.LabelText("lbl_left"));
		Engine.Run(11f);
		// A loss ends with police_doitnow and saves 0 for every star, and the evaluation shows
		// each star as off.
		Assert.Equal(MissionHandler.MissionState.state_ended, mh.currentState);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Contains("police_doitnow", Sounds());
		Engine.Run(4f);
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(0, PlayerPrefs.GetInt("mission_0_starx_" + i));
			Assert.True(Shows("star_off_" + i));
		}
		// Close goes back to the garage and empties spawnedCars.
		World.Click("btn_eval_close");
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_Purchase, 600));
		Assert.Empty(mh.spawnedCars);
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, false)]	// a mission without an end object
	[InlineData(false, true)]	// a scene without the player's GPS
	public void CancelDuringTheIntroEndsTheMission(bool noEnd, bool noGps)
	{
		// Cancel must also end the mission when it has no end object, and when the scene has lost
		// both its GPS object and PlayerGPSHandler.self.
		MissionHandler mh = StartFromGrid(m =>
		{
			if (noEnd) m.endObject = null;
			if (noGps)
			{
				Object.Destroy(GameObject.Find("PlayerGPS"));
				PlayerGPSHandler.self = null;
			}
		});
		World.Run(30);
		World.Click("btn_cancel");
		World.Run(1);
		Assert.Null(MissionManager.currentMission);
		Assert.Equal(MissionHandler.MissionState.state_ended, mh.currentState);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Contains("police_doitnow", Sounds());
	}

	[Fact]
	public void TheSecondFlipPressCancelsTheMission()
	{
		// Six seconds into play, the first flip press leaves the mission running, checked 30
		// frames later. A second press ends it in the evaluation.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		Engine.Run(6f);
		World.Press("btn_flip");
		World.Release("btn_flip");
		World.Run(30);
		Assert.Same(mh, MissionManager.currentMission);
		World.Press("btn_flip");
		World.Release("btn_flip");
		World.Run(1);
		Assert.Null(MissionManager.currentMission);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
	}

	[Fact]
	public void AFlipDuringTheMissionCostsTheCleanRunStarAndABigJumpCheers()
	{
		// The car carries the contraband away from everything else before it flips. It is then
		// lifted 15 up and sent forward at 45, which must play exactly one more "woo" while the
		// car keeps the contraband.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		DriveOnto(mh.pickup_locations[0]);
		Motorcycle_Controller car = World.PlayerCar;
		car.transform.position = car.body.position = new Vector3(300f, 0.5f, 300f);
		Engine.Run(6f);
		World.Press("btn_flip");
		World.Release("btn_flip");
		Engine.Run(1f);
		car.transform.position += Vector3.up * 15f;
		car.body.position = car.transform.position;
		car.body.velocity = car.transform.forward * 45f;
		int woo = Sounds().Count(s => s == "woo");
		Engine.Run(2f);
		Assert.Equal(woo + 1, Sounds().Count(s => s == "woo"));
		Assert.Same(car, mh.bearer);
		// The win still saves star 0 but not star 2, the star this test ties to the flip.
		DriveOnto(mh.endObject);
		Deliver(mh, 1);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Equal(1, PlayerPrefs.GetInt("mission_0_starx_0"));
		Assert.Equal(0, PlayerPrefs.GetInt("mission_0_starx_2"));
	}

	[Fact]
	public void TheMissionGiverOffersItsMissionInFreePlay()
	{
		// In free play the mission giver holds mission_0, but no mission is running.
		NewWorldToFreePlay();
		Assert.Equal("mission_0", MissionStarter.currentMisison.name);
		Assert.Null(MissionManager.currentMission);
	}

	[Fact]
	public void TheOtherTeamsDeliveryCountsForThemAndATieLoses()
	{
		// An enemy car placed on the contraband becomes its bearer. Its delivery raises enemyScore
		// and the THEM part of the label.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		Motorcycle_Controller enemy = mh.spawnedCars.First(c => !c.isPlayerTeam);
		enemy.transform.position = enemy.body.position = mh.contrabandTarget.transform.position;
		World.Run(5);
		Assert.Same(enemy, mh.bearer);
		Assert.True(Shows("other_team_got_contra"));
		Assert.Contains("THEM got the contraband!", World.LabelText("lbl_line1"));
		enemy.transform.position = enemy.body.position = mh.endObject.transform.position;
		World.Run(5);
		Assert.Equal(1, mh.enemyScore);
		Assert.EndsWith("THEM[F83636]: [-]1[DFC960]/[-]2", World.LabelText("lbl_right"));
		// The player's later delivery makes it 1 to 1. The mission ends without star 0, so a tie
		// is not a win.
		Deliver(mh, 1);
		Assert.Equal(1, mh.playerScore);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Equal(0, PlayerPrefs.GetInt("mission_0_starx_0"));
	}

	// a car driven into another's back, their boxes just meeting (short of the contraband that rides in the middle)
	static void Ram(Motorcycle_Controller rammer, Motorcycle_Controller rammed)
	{
		// The rammer is put 3.6 units behind the rammed car along its forward axis and facing the
		// same way, then two frames run.
		rammer.transform.position = rammer.body.position = rammed.transform.position - rammed.transform.forward * 3.6f;
		rammer.transform.rotation = rammed.transform.rotation;
		World.Run(2);
	}

	[Fact]
	public void TheOtherTeamStealsTheContrabandByRammingAndThePlayerRamsItBack()
	{
		// Each ram comes after 2.5 s of engine time. The contraband passes from the player to the
		// enemy and back, with the matching message each time.
		MissionHandler mh = StartFromGrid();
		PlayAfterIntro(mh);
		DriveOnto(mh.pickup_locations[0]);
		Motorcycle_Controller car = World.PlayerCar, enemy = mh.spawnedCars.First(c => !c.isPlayerTeam);
		Engine.Run(2.5f);
		Ram(enemy, car);
		Assert.Same(enemy, mh.bearer);
		Assert.Contains("THEM got the contraband!", World.LabelText("lbl_line1"));
		Engine.Run(2.5f);
		Ram(car, enemy);
		Assert.Same(car, mh.bearer);
		Assert.Contains("Got the contraband!", World.LabelText("lbl_line1"));
	}

	[Fact]
	public void AWinAfterHalfTheTimeMissesTheQuickStar()
	{
		// With a 16 s limit, 9 s away with the contraband is more than half the limit. The win
		// keeps star 0 but not star 1.
		MissionHandler mh = StartFromGrid(m => m.timeLimit = 16f);
		PlayAfterIntro(mh);
		DriveOnto(mh.pickup_locations[0]);
		Motorcycle_Controller car = World.PlayerCar;
		car.transform.position = car.body.position = new Vector3(300f, 0.5f, 300f);
		Engine.Run(9f);
		Assert.Same(car, mh.bearer);
		DriveOnto(mh.endObject);
		Deliver(mh, 1);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Equal(1, PlayerPrefs.GetInt("mission_0_starx_0"));
		Assert.Equal(0, PlayerPrefs.GetInt("mission_0_starx_1"));
	}

	[Fact]
	public void LevelTwosChaseShowsTheChasedCarsHealthFallingAsItIsRammedAndIsWonByCatchingIt()
	{
		// Level index 1 is a chase. The single spawned AI car carries the contraband from the
		// start, and the enemy health bar shows.
		MissionHandler mh = StartFromGrid(null, 1);
		Assert.True(mh.chaseMode);
		PlayAfterIntro(mh);
		Motorcycle_Controller chased = mh.getFirstAICar();
		Assert.Same(chased, mh.bearer);
		Assert.Single(mh.spawnedCars);
		Assert.True(Shows("enemy_health"));
		// One ram plus a frame drops carHealth below 1, and the health slider mirrors that value.
		// Driving onto the end object then wins, saving star 0 under mission_1.
		Ram(World.PlayerCar, chased);
		World.Run(1);
		Assert.True(chased.carHealth < 1f);
		Assert.Equal(chased.carHealth, World.Find("bar_enemy_health").GetComponent<UISlider>().value);
		DriveOnto(mh.endObject);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Equal(1, PlayerPrefs.GetInt("mission_1_starx_0"));
	}
}
