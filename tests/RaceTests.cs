/*
 * Plays the single-player races from the level grid through countdown, laps, positions, weapons
 * and the results screen. ToPlayingRace brings a new world into a race that is past its countdown,
 * and Drive steers the player's car toward each next waypoint with the keys, frame by frame.
 * Frame, RunUntil and Drive all step the world through Frame, which collects every instructor line
 * shown into the lines set so tests can check brief messages after the fact. Some tests call
 * RaceManager and TargetLocator directly, without driving.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests : WorldTest
{
	static bool Playing()
	{
		// The race counts as playing only once its state is PLAYING and the mission intro has
		// stopped.
		return RaceManager.currentRace != null && RaceManager.currentRace.myState == RaceHandler.RaceState.PLAYING && !Moo_MissionStart.doingIntro;
	}

	// From a new world into the first race, until its countdown is over.
	static void ToPlayingRace()
	{
		ToRace();
		// One frame lets the race spawn its cars before the wait starts.
		World.Run(1);
		Assert.True(World.RunUntil(Playing, 1200));
	}

	// The instructor's lines that showed while the frames ran.
	readonly HashSet<string> lines = new HashSet<string>();

	/// <summary>
	/// Steps one frame and then records each non-empty instructor line, so a line that shows for
	/// only a frame or two is still caught.
	/// </summary>
	void Frame()
	{
		World.Run(1);
		foreach (string n in new[] { "lbl_line1", "lbl_line2", "lbl_line3" })
		{
			string t = World.LabelText(n);
			if (!string.IsNullOrEmpty(t)) lines.Add(t);
		}
	}

	bool RunUntil(System.Func<bool> done, int maxFrames)
	{
		// Same as World.RunUntil, but each frame goes through Frame so the lines are recorded;
		// done is checked once more after the loop, so a condition met on the last frame still
		// counts.
		for (int i = 0; i < maxFrames && !done(); i++) Frame();
		return done();
	}

	// The player's hands on the keys: accelerator down, steering for the next waypoint (lifting off and on the
	// handbrake into a sharp turn), until done (at most maxFrames).
	bool Drive(System.Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			Motorcycle_Controller car = World.PlayerCar;
			// The next waypoint in the car's own space: x is to the right, z straight ahead.
			Vector3 to = car.transform.InverseTransformPoint(car.competitor.nextWaypoint.transform.position);
			// Heading error in degrees, positive to the right; a waypoint at local (10, 0, 10)
			// gives 45.
			float angle = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
			// Example: at 45° and over 14 units per second the driver lifts off and pulls the
			// handbrake; under 30°, or slower, it keeps accelerating.
			bool turn = Mathf.Abs(angle) > 30f && car.body.velocity.magnitude > 14f;
			World.Key("up", !turn);
			if (turn) World.Press("btn_handbrake"); else World.Release("btn_handbrake");
			// A dead band of 5° either way keeps the car from weaving on straights.
			World.Key("left", angle < -5f);
			World.Key("right", angle > 5f);
			Frame();
		}
		// All keys and the handbrake are released when the drive ends, so later steps start with
		// the car coasting.
		World.Key("up", false);
		World.Release("btn_handbrake");
		World.Key("left", false);
		World.Key("right", false);
		return done();
	}

	[Fact]
	public void ARaceChosenInTheLevelGridSpawnsTheRacersCountsDownAndPlays()
	{
		ToRace();
		World.Run(1);
		Assert.Equal("moo_missionstart", World.CurrentMenu.name);
		Assert.Equal("[ffff88]01[-] : City Loop!", World.LabelText("lbl_title"));
		List<Motorcycle_Controller> cars = RaceManager.currentRace.spawnedCars;
		Assert.Equal(6, cars.Count);
		// The player takes slot 0, and competitor IDs match the slots.
		Assert.Same(World.PlayerCar, cars[0]);
		Assert.False(cars[0].isAI);
		// The AI racers start with their handlers off, so none moves before the countdown.
		Assert.True(cars.Skip(1).All(c => c.isAI && !c.GetComponent<AIHandler>().enabled));
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, cars.Select(c => c.competitor.myID));
		// Precision 1 compares x to one decimal place.
		for (int i = 0; i < 6; i++) Assert.Equal(RaceManager.currentRace.startPositions[i].transform.position.x, cars[i].transform.position.x, 1);
		// the waypoints that close the loop stand where its first do, beside the road
		List<RaceWaypoint> left = RaceManager.currentRace._waypointList.Where(w => w.m_Location == RaceWaypoint.WaypointLocation.loc_left).ToList();
		Assert.Equal(left.Single(w => w.m_Index == 0).transform.position, left.Single(w => w.m_Index == 5).transform.position);

		// Goes through Frame so the countdown's numbers and GO are recorded.
		Assert.True(RunUntil(Playing, 1200));
		Assert.Contains("[F83636]3[-]", lines);
		Assert.Contains("[F83636]1[-]", lines);
		Assert.Contains("GO", lines);
		World.Run(10);
		Assert.Equal("LAP 1/3", World.LabelText("lbl_right"));
		// The mission-start menu must have left the up state once the race is under way.
		Assert.NotEqual(MooMenu.stateType.state_up, World.CurrentMenu.state);
	}

	[Fact]
	public void TheSecondRaceIsRefusedWhileLockedAndPlaysOnceTheFirstHasUnlockedIt()
	{
		NewWorldToLevelGrid();
		World.Click("btn_races");
		World.Click("vs1");
		World.Run(1);
		// The locked race leaves the player on the selection menu and starts no race.
		Assert.Equal("moo_select", World.CurrentMenu.name);
		Assert.Null(RaceManager.currentRace);
		// as a top-three finish of the first race leaves it
		PlayerPrefs.SetInt("raceunlockedx_1", 1);
		World.Click("vs1");
		World.Run(1);
		Assert.Equal("[ffff88]02[-] : South Loop!", World.LabelText("lbl_title"));
		// The second race puts the player's car at z = -280.
		Assert.Equal(-280f, World.PlayerCar.transform.position.z, 1);
		Assert.True(World.RunUntil(Playing, 1200));
		Assert.True(Drive(() => World.PlayerCar.competitor.currentID == 2, 1200));
	}

	[Fact]
	public void TheWaypointTriggersCountTheLapsAndTheHudShowsLapPositionAndTheLastLap()
	{
		ToPlayingRace();
		Competitor me = World.PlayerCar.competitor;
		// 3600 frames is up to a minute to drive a whole lap.
		Assert.True(Drive(() => me.currentLap == 1, 3600));
		World.Run(2);
		Assert.Equal("LAP 2/3", World.LabelText("lbl_right"));
		// The lap counts when the last waypoint is reached, which is why currentID equals the
		// highest waypoint index.
		Assert.Equal(RaceManager.currentRace.highestWaypointIndex, me.currentID);
		Assert.True(Drive(() => me.currentLap == 2, 3600));
		World.Run(2);
		Assert.Equal("LAP 3/3", World.LabelText("lbl_right"));
		Assert.Contains("[F83636]LAST LAP![-]", lines);
		// Positions are zero-based; the label shows one more.
		Assert.Equal("POS " + (RaceManager.getPositionForCompetitor(0) + 1) + "/6", World.LabelText("lbl_left"));
	}

	[Fact]
	public void FinishingTheThirdLapKeepsTheStarsUnlocksTheNextRaceAndRetryStartsItAgain()
	{
		ToPlayingRace();
		Assert.True(Drive(() => World.CurrentMenu is Moo_Eval, 9000));
		// Taken from the log at the results screen so the 300 frames that follow are included.
		List<string> log = Log();
		World.Run(300);
		// the racers still holding a weapon find no race to aim in
		Assert.DoesNotContain(log, m => m.Contains("Exception"));
		// second of six: the second and third stars
		for (int i = 0; i < 4; i++)
		{
			bool on = i == 1 || i == 2;
			Assert.Equal(on ? 1 : 0, PlayerPrefs.GetInt("race_race_city_loop_starx_" + i));
			Assert.True(World.Find((on ? "star_on_" : "star_off_") + i) != null);
		}
		// Only the image for zero-based position 1 is shown, matching the second place.
		Assert.Equal(new[] { "img_position_1" }, World.Named("img_position_").Select(g => g.name));
		Assert.Equal(1, PlayerPrefs.GetInt("raceunlockedx_1"));
		Assert.Equal("Bonus: Collect + Use [ffff60]5x NOS[-]", World.LabelText("lbl_bonus"));

		World.Click("btn_eval_retry");
		World.Run(1);
		Assert.Equal("moo_missionstart", World.CurrentMenu.name);
		Assert.Equal(6, RaceManager.currentRace.spawnedCars.Count);
		Assert.Same(World.PlayerCar, RaceManager.currentRace.spawnedCars[0]);
		Assert.True(World.RunUntil(Playing, 1200));
		// Retry starts the race again from lap 0 with a fresh set of six cars.
		Assert.Equal(0, World.PlayerCar.competitor.currentLap);
	}

	[Fact]
	public void TheAICompetitorsDriveTheRaceLoopOnTheirOwnWhileThePlayerWaits()
	{
		ToPlayingRace();
		List<Motorcycle_Controller> ai = RaceManager.currentRace.spawnedCars.Skip(1).ToList();
		float leftmost = 0f;
		bool braked = false;
		for (int s = 0; s < 45; s++)
		{
			// 45 steps of one second each.
			Engine.Run(1f);
			leftmost = Mathf.Min(leftmost, ai.Min(c => c.transform.position.x));
			braked |= ai.Any(c => c.cachedBrake > 0f);
		}
		// round the loop (x 0..80, wide of its corners as they pass each other), never sent off along the traffic's
		// route (x -30..-100)
		Assert.True(ai.All(c => c.competitor.currentLap >= 1));
		Assert.True(leftmost > -35f);
		// braking into the loop's corners
		Assert.True(braked);
		// The player is never driven here, so they stay at waypoint 0 and last of six.
		Assert.Equal(0, World.PlayerCar.competitor.currentID);
		Assert.Equal("POS 6/6", World.LabelText("lbl_left"));
	}

	[Fact]
	public void TheHudsPositionIsThePlayersPlaceAmongTheSixRacers()
	{
		ToPlayingRace();
		Transform me = World.PlayerCar.transform;
		List<Transform> ai = RaceManager.currentRace.spawnedCars.Skip(1).Select(c => c.transform).ToList();
		// up the first straight (north): the racers further up it are ahead of the player
		Assert.True(Drive(() => me.position.z > 60f, 600));
		// Along this straight the racers are ranked by z, so the expected place is one more than
		// the number of AI racers further north.
		Assert.Equal("POS " + (1 + ai.Count(c => c.position.z > me.position.z)) + "/6", World.LabelText("lbl_left"));
	}

	[Fact]
	public void CancellingARaceFromTheHudShowsTheEvaluationWithoutStarsOrUnlock()
	{
		ToPlayingRace();
		// Drives for 10 seconds and ends even though the condition is never met, leaving the race
		// part run.
		Drive(() => false, 600);
		World.Press("btn_exit");
		World.Run(60);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Null(RaceManager.currentRace);
		for (int i = 0; i < 4; i++) Assert.Equal(0, PlayerPrefs.GetInt("race_race_city_loop_starx_" + i, 0));
		// HasKey, not GetInt, so even a saved 0 would fail the check.
		Assert.False(PlayerPrefs.HasKey("raceunlockedx_1"));
	}

	[Fact]
	public void ARaceCancelledWhileThePlayersCarIsGoneEndsAndShowsTheEvaluation()
	{
		ToPlayingRace();
		// as before the player's car has spawned
		Object.Destroy(World.PlayerCar.gameObject);
		// The static reference is cleared along with the object, as it would be before the car
		// spawned.
		Motorcycle_Controller.playerCar = null;
		World.Press("btn_exit");
		World.Run(60);
		Assert.Null(RaceManager.currentRace);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
	}

	[Fact]
	public void PositionsRankTheRacersByDistanceTheHigherSlotWinningATie()
	{
		// Clears the registered distances so only the six below count.
		RaceManager.resetVehicle();
		float[] distances = { 2.5f, 7f, 2.5f, 0f, 9f, 1f };
		for (int i = 0; i < distances.Length; i++) RaceManager.registerDistanceForCompetitor(i, distances[i]);
		RaceManager.recalculatePositions();
		// Ranked by distance, greatest first: 9 (slot 4) is 0, 7 (slot 1) is 1, the tie at 2.5
		// puts slot 2 at 2 and slot 0 at 3, 1 (slot 5) is 4 and 0 (slot 3) is 5.
		Assert.Equal(new[] { 3, 1, 2, 5, 0, 4 }, Enumerable.Range(0, 6).Select(RaceManager.getPositionForCompetitor));
		Assert.Equal("4th", RaceManager.stringFromPosition(RaceManager.getPositionForCompetitor(0)));
		// An id with no registered distance comes back as 5, last of six.
		Assert.Equal(5, RaceManager.getPositionForCompetitor(-1));
	}

	[Fact]
	public void TheFirstRacesLeadingAIRacersGetTheirEarlyRubberBandBoost()
	{
		ToPlayingRace();
		World.Run(2);
		foreach (Motorcycle_Controller car in RaceManager.currentRace.spawnedCars.Skip(1).Take(2))
		{
			// The racer's base power is found by matching its object name against the car list's
			// names.
			float power = World.Cars.First(c => car.name.Contains(c.Name)).Power;
			// The two AI racers right after the player get 2.6 times that power as drive force.
			Assert.Equal(power * 2.6f, car.GetComponent<EVP.VehicleController>().maxDriveForce, 1);
		}
	}

	[Fact]
	public void TheTargetConeFindsTheRacersWithinItsAngleAndDistance()
	{
		ToRace();
		World.Run(1);
		List<Motorcycle_Controller> cars = RaceManager.currentRace.spawnedCars;
		GameObject from = cars[1].gameObject;
		// the second racer starts 6 m behind the two 2.5 m to each side of it
		Assert.Equal(2, TargetLocator.checkConeOfInfluence(from, Vector3.forward, 45f, 0f, 100f).Count);
		Assert.NotNull(TargetLocator.most_central_target);
		// At 20° both fall outside the cone, and an 8 m minimum distance leaves both too close to
		// count.
		Assert.Empty(TargetLocator.checkConeOfInfluence(from, Vector3.forward, 20f, 0f, 100f));
		Assert.Empty(TargetLocator.checkConeOfInfluence(from, Vector3.forward, 45f, 8f, 100f));
		Assert.Empty(TargetLocator.checkConeOfInfluence(from, -Vector3.forward, 45f, 0f, 100f));
		// A search that finds nothing clears the most central target.
		Assert.Null(TargetLocator.most_central_target);
		// Turned about 26.6° toward +x, the cone comes within about 4° of one racer and about 49°
		// of the other, so only cars[2] is found.
		Assert.Single(TargetLocator.checkConeOfInfluence(from, new Vector3(0.5f, 0f, 1f).normalized, 20f, 0f, 100f));
		Assert.Same(cars[2], TargetLocator.most_central_target);
	}

	[Fact]
	public void AWeaponGivenToARacerIsHeldShownAndTheAIFiresIt()
	{
		ToPlayingRace();
		Competitor me = World.PlayerCar.competitor;
		me.setWeapon(Competitor.WeaponType.weapon_oilslick);
		// The first weapon shows a hint within 10 frames and sets a flag so the hint is kept from
		// showing again.
		Assert.True(RunUntil(() => lines.Contains("Tap or shake to deploy weapon!"), 10));
		Assert.True(me.myHud.weaponIcons[(int)Competitor.WeaponType.weapon_oilslick].activeSelf);
		Assert.True(me.weapon_detail_oilslick.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("didShowWeaponMessage"));

		Competitor racer = RaceManager.currentRace.spawnedCars[2].competitor;
		racer.setWeapon(Competitor.WeaponType.weapon_missile);
		Assert.Equal(Competitor.WeaponType.weapon_missile, racer.currentWeapon);
		// The missile sits under the spawn point, possibly inactive, until it is fired.
		Missile missile = racer.weapon_spawn_point.GetComponentInChildren<Missile>(true);
		Assert.NotNull(missile);
		Assert.True(racer.weapon_detail_rocketlauncher.activeSelf);
		// nobody in its cone: it fires anyway once it has held the missile too long
		Assert.True(World.RunUntil(() => racer.currentWeapon == Competitor.WeaponType.weapon_none, 600));
		// Once fired it is detached from the car, with its trail on, and has to travel more than
		// 10 units in half a second.
		Assert.Null(missile.transform.parent);
		Assert.True(missile.GetComponent<TrailRenderer>().enabled);
		Vector3 fired = missile.transform.position;
		World.Run(30);
		Assert.True((missile.transform.position - fired).magnitude > 10f);
	}

	[Fact]
	public void RacersTakeWeaponsFromThePickUpsTheAIFiresItsAndThePlayersTapDeploysTheirs()
	{
		ToPlayingRace();
		Competitor me = World.PlayerCar.competitor;
		List<Competitor> ai = RaceManager.currentRace.spawnedCars.Skip(1).Select(c => c.competitor).ToList();
		Competitor armed = null;
		// through the pick-ups across the first straight (a random weapon each, settling after a flicker), a racer
		// ahead of the player taking one too
		Assert.True(Drive(() => (armed = armed ?? ai.FirstOrDefault(c => c.currentWeapon != Competitor.WeaponType.weapon_none)) != null && me.currentWeapon != Competitor.WeaponType.weapon_none, 900));
		// By the time the player holds a weapon, the first AI racer seen armed has used its own.
		Assert.Equal(Competitor.WeaponType.weapon_none, armed.currentWeapon);
		Assert.Contains("Tap or shake to deploy weapon!", lines);
		// on, until a racer is close behind on the player's line
		Transform t = World.PlayerCar.transform;
		// A racer counts as close behind when it is 4 to 12 units back, within 1.5 units sideways
		// and heading within 5° of the player.
		Assert.True(Drive(() => ai.Any(c => { Vector3 at = t.InverseTransformPoint(c.transform.position); return at.z < -4f && at.z > -12f && Mathf.Abs(at.x) < 1.5f && Vector3.Angle(c.transform.forward, t.forward) < 5f; }), 1800));
		// A tap at the centre of the screen deploys the held weapon at once.
		World.Tap(0.5f, 0.5f);
		Assert.Equal(Competitor.WeaponType.weapon_none, me.currentWeapon);
		Stopper slick = Object.FindObjectsOfType<Stopper>().Single(x => x._launchedBy == World.PlayerCar && x.gameObject.activeSelf);
		// The slick is disabled once it has caught a car, and that car's skid time lies in the
		// future.
		Assert.True(World.RunUntil(() => !slick.gameObject.activeSelf, 1800));
		Assert.NotSame(World.PlayerCar, slick._currentTarget);
		Assert.True(slick._currentTarget.competitor.weaponSkidTime > Time.time);
	}

	[Fact]
	public void ACannonFiredAtARacerAheadHitsTheRacerInItsWayAndSpinsItOut()
	{
		ToPlayingRace();
		// A second and a half lets the field spread out before the cannon is given.
		World.Run(90);
		Competitor me = World.PlayerCar.competitor;
		me.setWeapon(Competitor.WeaponType.weapon_cannon);
		Missile cannon = me.weapon_spawn_point.GetComponentInChildren<Missile>(true);
		World.Run(30);
		// the tap that deploys it
		me.launchCurrentWeapon();
		Motorcycle_Controller target = TargetLocator.most_central_target;
		Assert.NotNull(target);
		Assert.NotSame(World.PlayerCar, target);
		Assert.Equal(Competitor.WeaponType.weapon_none, me.currentWeapon);
		// it meets the racer in its way first, short of its target: that one spins out
		List<Motorcycle_Controller> cars = RaceManager.currentRace.spawnedCars;
		// Speeds taken before the hit, so the racer that was hit can be shown to have stopped from
		// more than 5 to under 1.
		List<float> speeds = cars.Select(c => c.body.velocity.magnitude).ToList();
		Motorcycle_Controller hit = null;
		Assert.True(World.RunUntil(() => (hit = cars.FirstOrDefault(c => c.competitor.weaponSpinoutTime > Time.time)) != null, 60));
		Assert.NotSame(target, hit);
		Assert.NotSame(World.PlayerCar, hit);
		Assert.False(cannon.gameObject.activeSelf);
		Assert.True(speeds[cars.IndexOf(hit)] > 5f && hit.body.velocity.magnitude < 1f);
		Vector3 turning = hit.body.angularVelocity;
		World.Run(20);
		// Its spin has to keep growing over the next 20 frames after the hit.
		Assert.True(hit.body.angularVelocity.magnitude > turning.magnitude);
		Assert.False(target.competitor.weaponSpinoutTime > Time.time);
	}

	[Fact]
	public void AnOilSlickSkidsTheCarThatMeetsIt()
	{
		ToPlayingRace();
		Competitor me = World.PlayerCar.competitor;
		me.setWeapon(Competitor.WeaponType.weapon_oilslick);
		World.Run(30);
		me.launchCurrentWeapon();
		Stopper slick = Object.FindObjectsOfType<Stopper>().Single(x => x.isOilSlick && x.gameObject.activeInHierarchy);
		// The slick is dropped more than 2 units behind the car, which faces +z.
		Assert.True(slick.transform.position.z < World.PlayerCar.transform.position.z - 2f);
		World.Run(30);
		// Half a second on, the player's car has driven away from the slick without skidding.
		Assert.False(me.weaponSkidTime > Time.time);
		// backing over it
		World.Key("down", true);
		Assert.True(World.RunUntil(() => me.weaponSkidTime > Time.time, 180));
		World.Key("down", false);
		Assert.False(slick.gameObject.activeSelf);
		// Hitting the slick makes the car spin out as well as skid.
		Assert.True(me.weaponSpinoutTime > Time.time);
	}
}
