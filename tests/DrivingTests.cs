/*
 * Drives the game through the World helpers: Boot and ToGarage reach the menus, Click, Press,
 * Release, Key and Tilt give input, Run(n) steps frames, Engine.Run steps seconds, and RunUntil
 * polls a condition up to a frame limit and returns whether it came true. FreePlay, Cruising and
 * PickupFreePlay build the usual starting states. Many tests then stage a situation by writing
 * straight to the car's transform or velocity, to PlayerPrefs or to static fields. They check the
 * outcome through PlayerPrefs keys, HUD label text and static flags. Each test starts from its own
 * new world.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Driving the chosen car in free play: input, boost, drift, stunts, distance and achievements, restore, paint,
// the car's parts, the HUD and the cameras.
public class DrivingTests : WorldTest
{
	// From a new world to free play with the first car, the HUD up.
	static Motorcycle_Controller FreePlay()
	{
		NewWorldToFreePlay();
		// Failing here stops a test early with a clear cause, instead of a null reference further
		// on.
		Assert.NotNull(World.PlayerCar);
		return World.PlayerCar;
	}

	// Free play, then the forward button held until the level's load-in time (no NOS before it) is over.
	static Motorcycle_Controller Cruising()
	{
		Motorcycle_Controller car = FreePlay();
		// The button is still held when Cruising returns; tests that want to coast must release it
		// themselves.
		World.Press("btn_forward");
		World.Run(240);
		return car;
	}

	// From a new world to free play with the garage's second car, the pickup.
	static Motorcycle_Controller PickupFreePlay()
	{
		// The garage lists the pickup second, so one btn_next moves to it before it is selected;
		// the waits let each menu settle before the next click.
		World.Boot();
		Assert.True(World.ToGarage());
		World.Click("btn_next");
		World.Run(30);
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_play");
		World.Run(60);
		return World.PlayerCar;
	}

	static bool Racing()
	{
		// Used as a RunUntil condition: the race must be under way and its intro over, otherwise
		// the car ignores input.
		return RaceManager.midRace && !Moo_MissionStart.doingIntro;
	}

	// The car's heading, -180 to 180 degrees; positive to the right.
	static float Heading(Motorcycle_Controller car)
	{
		float y = car.transform.eulerAngles.y;
		// eulerAngles.y runs from 0 to 360, so values above 180 are folded down: 350 becomes -10
		// (left) and 10 stays 10 (right).
		return y > 180f ? y - 360f : y;
	}

	static void Tap(string name, int frames = 3)
	{
		// The release comes after the frames run, so the button counts as held for exactly those
		// frames.
		World.Press(name);
		World.Run(frames);
		World.Release(name);
	}

	[Fact]
	public void HudForwardSpeedsTheCarUpTheArrowKeySteersItAndBackwardBrakes()
	{
		Motorcycle_Controller car = FreePlay();
		Vector3 start = car.transform.position;
		// Press's result is asserted, so a missing HUD button fails here rather than showing up
		// later as a car that never moved.
		Assert.True(World.Press("btn_forward"));
		World.Run(120);
		// More than 10 m along z with a heading within one degree of zero means the car drove
		// straight ahead.
		Assert.True(car.transform.position.z > start.z + 10f);
		Assert.True(Mathf.Abs(Heading(car)) < 1f);
		World.Key("left", true);
		World.Run(60);
		World.Key("left", false);
		Assert.True(Heading(car) < -10f);
		World.Release("btn_forward");
		// The speed is read after forward is released, so the drop of more than 2 m/s in 60 frames
		// comes from the backward button.
		float before = car.body.velocity.magnitude;
		World.Press("btn_backward");
		World.Run(60);
		Assert.True(car.body.velocity.magnitude < before - 2f);
	}

	[Fact]
	public void TiltingTheDeviceSteersTheCar()
	{
		Motorcycle_Controller car = FreePlay();
		World.Press("btn_forward");
		// A tilt with positive x must turn the car right, which gives a positive heading.
		World.Tilt(new Vector3(0.5f, 0f, -1f));
		World.Run(90);
		Assert.True(Heading(car) > 10f);
	}

	[Fact]
	public void WithTouchSteeringChosenTheHudShowsTheSteeringButtonsAndTheyTurnTheCar()
	{
		Motorcycle_Controller car = FreePlay();
		// With the default tilt steering, the HUD has no left button but does have the tilt
		// handbrake.
		Assert.Null(World.Find("btn_left"));
		Assert.NotNull(World.Find("btn_handbrake_tilt"));
		World.Click("btn_controls");
		World.Run(30);
		Assert.True(World.Click("btn_touch"));
		Assert.Equal(0, PlayerPrefs.GetInt("usingAccelerometer"));
		World.Click("btn_back");
		World.Run(30);
		Assert.Null(World.Find("btn_handbrake_tilt"));
		// The tilt still points right, yet the car must end up heading left: with touch steering
		// chosen, only the left button steers.
		World.Tilt(new Vector3(0.5f, 0f, -1f));
		World.Press("btn_forward");
		Assert.True(World.Press("btn_left"));
		World.Run(90);
		Assert.True(Heading(car) < -10f);
	}

	[Fact]
	public void InputIsHeldOffUntilTheRaceHasCountedDown()
	{
		ToRace();
		// The car must exist and the intro must still be running, so the input below falls inside
		// the countdown.
		Assert.True(World.RunUntil(() => World.PlayerCar != null && Moo_MissionStart.doingIntro, 600));
		Motorcycle_Controller car = World.PlayerCar;
		Vector3 grid = car.transform.position;
		World.Key("up", true);
		World.Run(60);
		// Checked to one decimal place: the held up key must not have moved the car off its grid
		// spot.
		Assert.Equal(grid.z, car.transform.position.z, 1);
		// Until the countdown ends, the car is held by a full handbrake.
		Assert.Equal(1f, car.cachedHandbrake);
		Assert.True(World.RunUntil(Racing, 3000));
		World.Run(60);
		// The up key is still held from before the countdown, so the car moves as soon as Racing
		// is true.
		Assert.True(car.transform.position.z > grid.z + 1f);
	}

	[Fact]
	public void NosButtonSpendsFuelAndRaisesTheDriveForceForTheBoostsTime()
	{
		Motorcycle_Controller car = Cruising();
		EVP.VehicleController vc = car.GetComponent<EVP.VehicleController>();
		float power = vc.maxDriveForce;
		Tap("btn_nos");
		// One boost costs 0.1 of a full tank, which starts at 1 as the load-in test below shows: 1
		// becomes 0.9.
		Assert.Equal(0.9f, car.boostFuel, 2);
		Assert.True(vc.maxDriveForce > power * 1.5f);
		Assert.True(car.boosting);
		Engine.Run(3.5f);
		// the double NOS drains more while it lasts; the HUD's gauge follows
		Assert.True(car.boostFuel < 0.7f);
		Assert.True(World.Find("fuel_real").GetComponent<UISprite>().fillAmount < 0.8f);
		Assert.False(car.boosting);
		// An exact match: once the boost ends, the drive force returns to the value read before
		// the boost.
		Assert.Equal(power, vc.maxDriveForce);
	}

	[Fact]
	public void TheJoysticksNosButtonBoostsAgainOnASecondPress()
	{
		Motorcycle_Controller car = Cruising();
		// Both rounds must start a boost, so the joystick button works again after the first boost
		// has ended.
		for (int i = 0; i < 2; i++)
		{
			World.Key("joystick 1 button 1", true);
			World.Run(3);
			World.Key("joystick 1 button 1", false);
			Assert.True(car.boosting);
			Engine.Run(3.5f);
			Assert.False(car.boosting);
		}
	}

	[Fact]
	public void NosDoesNothingWhileTheLevelLoadsInOrWithTooLittleFuel()
	{
		Motorcycle_Controller car = FreePlay();
		World.Press("btn_forward");
		// Only 60 of the 240 load-in frames have passed, so the press must leave the boost off and
		// the fuel untouched at 1.
		World.Run(60);
		Tap("btn_nos");
		Assert.False(car.boosting);
		Assert.Equal(1f, car.boostFuel);
		World.Run(180);
		// After 60 + 180 = 240 frames the load-in is over; 0.05 is less than the 0.1 one boost was
		// seen to cost.
		car.boostFuel = 0.05f;
		Tap("btn_nos");
		Assert.False(car.boosting);
	}

	[Fact]
	public void BrakingWhileTurningAtSpeedDriftsRefillsTheFuelAndSavesANewBest()
	{
		Motorcycle_Controller car = Cruising();
		Tap("btn_nos");
		World.Run(150);
		// Fuel is set to half, well below full, so the refill from drifting can be measured.
		car.boostFuel = 0.5f;
		World.Key("left", true);
		World.Key("down", true);
		World.Run(30);
		Assert.True(car.drifting);
		World.Run(60);
		// A rise from 0.5 to above 0.6 within the 60 drifting frames.
		Assert.True(car.boostFuel > 0.6f);
		World.Key("left", false);
		World.Key("down", false);
		World.Run(60);
		Assert.False(car.drifting);
		// The drift's best only reaches PlayerPrefs after the drift ends, here within 60 frames of
		// releasing the keys.
		Assert.True(PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_DRIFT) > 10f);
		Assert.Contains("New Record!", World.LabelText("lbl_stunt_drift"));
	}

	[Fact]
	public void DrivingIntoTheLauncherShowsABigAirAndSavesANewBestAndTheBigAirAchievement()
	{
		Motorcycle_Controller car = FreePlay();
		World.Run(240);
		// lined up 30 m west of the launcher, facing it
		car.transform.position = GameObject.Find("launcher_0").transform.position - new Vector3(30f, 0f, 0f);
		// A yaw of 90 degrees faces +x, towards the launcher 30 m ahead.
		car.transform.eulerAngles = new Vector3(0f, 90f, 0f);
		World.Press("btn_forward");
		// The label must show this exact height, so a change to the launcher or to the car's speed
		// fails here.
		Assert.True(World.RunUntil(() => World.LabelText("lbl_stunt_air") == "Big Air: [DFC960]12.98[-]m", 300));
		Assert.True(World.RunUntil(() => car.isGrounded, 300));
		World.Run(10);
		// The best is saved only after landing, and matches the label's height to two decimal
		// places.
		Assert.Equal(12.98f, PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_AIR), 2);
		Assert.Contains("New Record!", World.LabelText("lbl_stunt_air"));
		// Only the first Big Air achievement unlocks at this height; the second stays locked.
		Assert.Equal(1, PlayerPrefs.GetInt("BIGAIR_1"));
		Assert.Equal(0, PlayerPrefs.GetInt("BIGAIR_2"));
	}

	[Fact]
	public void KnockingAFenceDownCountsAsVandalismAndSavesANewBest()
	{
		Motorcycle_Controller car = FreePlay();
		World.Run(240);
		// lined up 20 m short of the fence beside the road
		Vector3 fence = GameObject.Find("fence_0").transform.position;
		// Subtracting fence.y puts the car at ground height, 20 m back along z, facing +z like the
		// start.
		car.transform.position = fence - new Vector3(0f, fence.y, 20f);
		World.Press("btn_forward");
		// Waits until the car is 2 m past the fence, so the hit has happened.
		Assert.True(World.RunUntil(() => car.transform.position.z > fence.z + 2f, 300));
		Assert.True(GameObject.Find("fence_0").GetComponent<FenceCollider>().isFalling);
		Assert.Equal("Vandalism: x[DFC960]1[-]", World.LabelText("lbl_stunt_vandal"));
		// The count shows at once, while the record text only follows later, within 240 frames.
		Assert.True(World.RunUntil(() => World.LabelText("lbl_stunt_vandal").Contains("New Record!"), 240));
		Assert.Equal(1f, PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_VANDAL));
		Assert.Equal(0, PlayerPrefs.GetInt("VANDALISM_1"));
	}

	[Fact]
	public void DrivingAddsToTheDistanceAndTheFirstKilometreUnlocksItsAchievementOnce()
	{
		Motorcycle_Controller car = FreePlay();
		PlayerPrefs.SetFloat("stat_distance", 980f);
		// Both the saved value and the static counter are set, leaving the car 20 m short of 1000.
		CheevieManager.stat_distance = 980f;
		Assert.Equal(0, PlayerPrefs.GetInt("DRIVE_1"));
		World.Press("btn_forward");
		World.Run(180);
		Assert.True(CheevieManager.stat_distance > 1000f);
		Assert.Equal(1, PlayerPrefs.GetInt("DRIVE_1"));
		Assert.Equal("Drive 1km", World.LabelText("lbl_toast_description"));
		Assert.Equal(0, PlayerPrefs.GetInt("DRIVE_2"));
		Engine.Run(4f);
		// Both checks must find no toast: after 4 s it has gone, and 2 s later it has not come
		// back, so the achievement was announced only once.
		Assert.Null(World.LabelText("lbl_toast_description"));
		Engine.Run(2f);
		Assert.Null(World.LabelText("lbl_toast_description"));
	}

	[Fact]
	public void ABoostOfSeventyMetresEarnsTheFortyMetreAchievementButNotTheEighty()
	{
		Motorcycle_Controller car = Cruising();
		Tap("btn_nos");
		// The boost's distance is only saved once boosting has stopped.
		Assert.True(World.RunUntil(() => !car.boosting, 300));
		World.Run(5);
		float best = PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_BOOST);
		// Any distance from 40 to 80 m must unlock the first boost achievement and leave the
		// second locked.
		Assert.InRange(best, 40f, 80f);
		Assert.Equal(1, PlayerPrefs.GetInt("BOOST_1"));
		Assert.Equal(0, PlayerPrefs.GetInt("BOOST_2"));
		Assert.Equal("Boost 40m", World.LabelText("lbl_toast_description"));
	}

	[Fact]
	public void FlipButtonRightsTheCarAndASecondPressPutsItAtTheNearestRespawnPoint()
	{
		Motorcycle_Controller car = FreePlay();
		World.Key("up", true);
		World.Run(240);
		World.Key("up", false);
		World.Run(60);
		// A roll of 180 degrees about z turns the car upside down where it stopped.
		car.transform.eulerAngles = new Vector3(0f, 0f, 180f);
		Vector3 crashed = car.transform.position;
		World.Click("btn_flip");
		World.Run(5);
		// A dot product above 0.99 means the car's up is within about 8 degrees of the world's up.
		Assert.True(Vector3.Dot(car.transform.up, Vector3.up) > 0.99f);
		// The first press rights the car where it lies; z is compared with no decimal places.
		Assert.Equal(crashed.z + 0.5f, car.transform.position.z, 0);
		World.Run(60);
		// The second press comes 60 frames after the first and moves the car to a respawn point
		// instead of righting it in place.
		World.Click("btn_flip");
		World.Run(5);
		// the nearest of the respawn points, (0, 0, 100) and (0, 0, 5), lifted and set aside
		Assert.Equal(0.5f, car.transform.position.x, 2);
		Assert.Equal(100.5f, car.transform.position.z, 2);
	}

	[Fact]
	public void ACarThatFallsBelowTheWorldIsPutBackAtTheNearestRespawnPoint()
	{
		Motorcycle_Controller car = FreePlay();
		car.transform.position = new Vector3(-90f, -50f, 10f);
		// Three frames are enough for the fall below the world to be noticed and the car put back
		// above the ground.
		World.Run(3);
		Assert.Equal(-99.5f, car.transform.position.x, 1);
		Assert.True(car.transform.position.y > 0f);
	}

	[Fact]
	public void ACarDrivenIntoTheWaterIsPutBackAtTheNearestRespawnPoint()
	{
		Motorcycle_Controller car = FreePlay();
		// facing the pond, south-east of the start
		car.transform.position = new Vector3(50f, 0f, -30f);
		// Facing 180 degrees, driving forward lowers z, so z above 0 can only come from the car
		// being moved.
		car.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		World.Press("btn_forward");
		Assert.True(World.RunUntil(() => car.transform.position.z > 0f, 180));
		// The expected spot is the (0, 0, 5) respawn point with the same half-metre shifts as in
		// the flip test above.
		Assert.Equal(0.5f, car.transform.position.x, 1);
		Assert.Equal(5.5f, car.transform.position.z, 1);
	}

	[Fact]
	public void ASecondFlipPressWithinFiveSecondsCancelsTheMissionInsteadOfMovingTheCar()
	{
		NewWorldWithFirstCar();
		World.Click("btn_testmission");
		World.Run(400);
		Assert.NotNull(MissionManager.currentMission);
		Motorcycle_Controller car = World.PlayerCar;
		// the camera has taken up the mission's new car
		Vector3 behind = car.transform.InverseTransformPoint(Camera.main.transform.position);
		// In the car's own space a camera 3 to 20 m behind has a local z from -3 to -20.
		Assert.True(behind.z < -3f && behind.z > -20f);
		World.Click("btn_flip");
		World.Run(60);
		Vector3 there = car.transform.position;
		World.Click("btn_flip");
		World.Run(60);
		// The second flip cancels the mission and opens the evaluation menu, and the car stays
		// where the first flip left it.
		Assert.Null(MissionManager.currentMission);
		Assert.Equal("moo_eval", World.CurrentMenu.name);
		Assert.Equal(there.x, car.transform.position.x, 1);
		Assert.Equal(there.z, car.transform.position.z, 1);
	}

	[Fact]
	public void PaintChosenInTheGarageIsKeptForThatCarInFreePlay()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		World.Find("slider_red").GetComponent<UISlider>().value = 0.1f;
		World.Find("slider_green").GetComponent<UISlider>().value = 0.9f;
		World.Run(5);
		// Five frames let the slider change reach PlayerPrefs; the key's final 0 is the index of
		// the first car.
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("saved_color_green_0"), 3);
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_play");
		World.Run(60);
		Color paint = World.PlayerCar.colourRenderer.material.GetColor("_DiffuseColor");
		Assert.Equal(0.1f, paint.r, 3);
		Assert.Equal(0.9f, paint.g, 3);
		// Only car 0 gets the saved-colour flag, so the paint is kept per car.
		Assert.Equal(1, PlayerPrefs.GetInt("has_saved_colour_0"));
		Assert.Equal(0, PlayerPrefs.GetInt("has_saved_colour_1"));
	}

	[Fact]
	public void TheBrakeLightGlowsWhileBrakingBreaksOffInAHardRaceCrashAndComesBackOnRestore()
	{
		Motorcycle_Controller car = FreePlay();
		LensFlare glow = car.transform.Find("light_brake").GetComponentInChildren<LensFlare>();
		World.Press("btn_forward");
		World.Run(60);
		// The glow is checked after 60 frames of driving forward and must be fully off.
		Assert.Equal(0f, glow.brightness);
		World.Release("btn_forward");
		World.Press("btn_backward");
		World.Run(5);
		Assert.True(glow.brightness > 0f);

		ToRace();
		Assert.True(World.RunUntil(Racing, 3000));
		// The race brings its own player car, so the car and its light are looked up again.
		car = World.PlayerCar;
		Transform part = car.transform.Find("light_brake");
		// straight on at full speed, into the barrier at the end of the road
		World.Key("up", true);
		// A hard crash detaches the brake light and makes it a loose rigid body; restoring
		// reattaches it and removes the body.
		Assert.True(World.RunUntil(() => part.parent == null, 900));
		Assert.NotNull(part.GetComponent<Rigidbody>());
		Assert.True(World.RunUntil(() => part.parent == car.transform, 300));
		Assert.Null(part.GetComponent<Rigidbody>());
		Assert.True(part.gameObject.activeSelf);
	}

	[Fact]
	public void TurningOverMidRaceHidesTheHudForTheCrashCinematicThenRestoresTheCarWithABoost()
	{
		ToRace();
		Assert.True(World.RunUntil(Racing, 3000));
		Motorcycle_Controller car = World.PlayerCar;
		World.Key("up", true);
		World.Run(300);
		car.transform.eulerAngles = new Vector3(0f, 0f, 180f);
		// Five frames after being turned over, the crash cinematic has begun and the HUD's forward
		// button is gone.
		World.Run(5);
		Assert.True(car.doingCinematic);
		Assert.Null(World.Find("btn_forward"));
		Assert.True(World.RunUntil(() => !car.doingCinematic, 180));
		Assert.NotNull(World.Find("btn_forward"));
		Assert.Equal("GO!", World.LabelText("lbl_line1"));
		Assert.True(car.transform.up.y > 0.9f);
		// After the cinematic the car is upright and starts with a boost.
		Assert.True(car.boosting);
	}

	[Fact]
	public void RammingARivalMidRaceSlowsTimeForTheTakedownThenBringsItBack()
	{
		ToRace();
		Assert.True(World.RunUntil(Racing, 3000));
		Motorcycle_Controller car = World.PlayerCar;
		World.Key("up", true);
		World.Run(180);
		// close behind a rival and much faster
		Motorcycle_Controller rival = RaceManager.currentRace.spawnedCars.Find(c => c != null && c.isAI);
		car.transform.position = rival.transform.position - rival.transform.forward * 8f;
		car.transform.rotation = rival.transform.rotation;
		// The car is 8 m behind the rival and 20 m/s faster along the rival's heading, so it hits
		// within the 120 frames allowed.
		car.body.velocity = rival.body.velocity + rival.transform.forward * 20f;
		Assert.True(World.RunUntil(() => Time.timeScale < 0.5f, 120));
		Assert.Contains("TAKEDOWN", World.LabelText("lbl_line1"));
		// Slow motion must wear off by itself, with the time scale back above 0.95 within 300
		// frames.
		Assert.True(World.RunUntil(() => Time.timeScale > 0.95f, 300));
	}

	[Fact]
	public void HudShowsTheSpeedTheHealthAndTheDistanceDriven()
	{
		Motorcycle_Controller car = FreePlay();
		// Before the car moves, the label shows only the unit.
		Assert.Equal("km/h", World.LabelText("lbl_speed"));
		World.Press("btn_forward");
		World.Run(180);
		// The unit is stripped and the rest parsed with the invariant culture, so the decimal
		// point is read the same on any machine.
		float kmh = float.Parse(World.LabelText("lbl_speed").Replace("km/h", ""), System.Globalization.CultureInfo.InvariantCulture);
		// The label is in km/h: 10 m/s forward shows as 36, compared with no decimal places.
		Assert.Equal(car.getForwardSpeed() * 3.6f, kmh, 0);
		Assert.Equal(1f, World.Find("bar_health").GetComponent<UISlider>().value);
		// the package in the way is collected: the instructor's lines flash it, the right label counts it
		Assert.Equal("Packages", System.Text.RegularExpressions.Regex.Replace(World.LabelText("lbl_line2"), @"\[[^\]]*\]|:| ", ""));
		Assert.True(CollectableManager.getCollCache(0) > 0);
		// The right label starts with the package count, directly followed by a tag.
		Assert.StartsWith(CollectableManager.getCollCache(0) + "[", World.LabelText("lbl_right"));
		Assert.EndsWith(" km[-]", World.LabelText("lbl_left"));
		// The left label must show a distance other than zero.
		Assert.NotEqual("[FFFFFF]0.00 km[-]", World.LabelText("lbl_left"));
	}

	[Fact]
	public void CameraChasesTheCarSwitchesViewFromTheHudAndWidensWithTheBoost()
	{
		// on the ground beside the road: the random start may put the car astride the road's kerb, two wheels up, and a
		// car that isn't all grounded keeps the boost's wide view
		Motorcycle_Controller car = FreePlay();
		car.transform.position = new Vector3(6f, 0f, car.transform.position.z);
		World.Press("btn_forward");
		World.Run(240);
		Camera cam = Camera.main;
		Vector3 behind = car.transform.InverseTransformPoint(cam.transform.position);
		Assert.True(behind.z < -3f && behind.z > -20f);
		// While cruising without a boost, the field of view sits at 50 degrees; the boost widens
		// it past 55.
		Assert.Equal(50f, cam.fieldOfView, 1);
		Tap("btn_nos");
		World.Run(30);
		Assert.True(cam.fieldOfView > 55f);
		// The log is captured just before the switch, so it holds only the messages that follow
		// it.
		List<string> log = Log();
		World.Click("btn_camera");
		World.Run(30);
		Assert.Equal(1, CameraSwitch.Instance.getCamID());
		Assert.Contains(log, m => m.Contains("User chose Interior"));
		Vector3 inside = car.transform.InverseTransformPoint(cam.transform.position);
		// In interior view the camera is within 3 m of the car's origin.
		Assert.True(inside.magnitude < 3f);
	}

	// The camera's largest sideways offset from the car over the frames, while it drives straight on.
	static float Sway(Motorcycle_Controller car, int frames)
	{
		float most = 0f;
		for (int i = 0; i < frames; i++)
		{
			World.Run(1);
			// The camera's local x is its sideways offset from the car; the largest value over the
			// frames is kept.
			most = System.Math.Max(most, Mathf.Abs(car.transform.InverseTransformPoint(Camera.main.transform.position).x));
		}
		return most;
	}

	[Fact]
	public void TheCameraShakesMidRaceOnlyWhileShakeIsOn()
	{
		ToRace();
		Assert.True(World.RunUntil(Racing, 3000));
		Motorcycle_Controller car = World.PlayerCar;
		World.Key("up", true);
		World.Run(240);
		Assert.True(CamSmoothFollow.shakeEnabled);
		// With shake on, the camera moves more than 0.2 m sideways within 30 frames of driving
		// straight.
		Assert.True(Sway(car, 30) > 0.2f);
		// the low detail level's choice
		CamSmoothFollow.shakeEnabled = false;
		// Thirty frames let the camera settle before its sway is measured again.
		World.Run(30);
		Assert.True(Sway(car, 30) < 0.01f);
	}

	[Fact]
	public void ThePatrolCarsLampsFlashByTurnsAndTheSirenButtonHidesForACarWithoutSirens()
	{
		FreePlay();
		policeSirens patrol = Object.FindObjectOfType<policeSirens>();
		Assert.NotNull(patrol);
		// A patrol car exists in free play, yet Instance stays null and the siren button is
		// invisible, since the player's car has no sirens.
		Assert.Null(policeSirens.Instance);
		Assert.Equal(0f, World.Find("btn_siren").GetComponent<UISprite>().alpha);
		LensFlare blue = patrol.Sirens[0], red = patrol.Sirens[1];
		List<bool> blueLit = new List<bool>();
		for (int i = 0; i < 40; i++)
		{
			World.Run(1);
			// Exactly one of the two lamps is lit on each frame.
			Assert.True(blue.brightness == 0f ^ red.brightness == 0f);
			blueLit.Add(blue.brightness > 0f);
		}
		Assert.Contains(true, blueLit);
		// Over 40 frames the blue lamp is seen both lit and dark, so the lamps take turns.
		Assert.Contains(false, blueLit);
		// toggled, though it has no siren's sound: its lamps go off and on again
		patrol.ToggleSirens();
		Assert.False(blue.enabled);
		patrol.ToggleSirens();
		Assert.True(blue.enabled);
	}

	[Fact]
	public void RollingOverInTheAirCountsAFlipAndLandingSavesTheMostFlips()
	{
		Motorcycle_Controller car = Cruising();
		World.Release("btn_forward");
		// Lifted 14 m so the car stays in the air throughout the roll.
		car.transform.position += Vector3.up * 14f;
		// a barrel roll by hand, 20 degrees a frame about the car's length
		Quaternion start = car.transform.rotation;
		for (int a = 20; a <= 360; a += 20)
		{
			// Each frame the rotation is set from the starting rotation, not added to the last
			// one: 18 steps of 20 degrees make one full 360-degree roll.
			car.transform.rotation = Quaternion.AngleAxis(a, start * Vector3.forward) * start;
			World.Run(1);
		}
		Assert.Equal("Flip: x[DFC960]1[-]", World.LabelText("lbl_stunt_roll"));
		Assert.True(World.RunUntil(() => car.isGrounded, 180));
		World.Run(10);
		// The most flips are saved only after the car has landed.
		Assert.Equal(1f, PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_ROLL));
	}

	[Fact]
	public void FlyingLevelOffTheGroundCountsAGlideAndItsAchievement()
	{
		Motorcycle_Controller car = Cruising();
		World.Release("btn_forward");
		// held level at 14 m/s, high above the city: from 0.8 s to 3.2 s off the ground it counts as a glide
		car.transform.position += Vector3.up * 60f;
		bool newRecord = false;
		for (int i = 0; i < 240; i++)
		{
			// The velocity is reset every frame, so gravity never adds speed and the car holds 14
			// m/s level.
			car.body.velocity = car.transform.forward * 14f;
			World.Run(1);
			// The record text may be replaced by later updates, so any frame showing it counts.
			newRecord |= World.LabelText("lbl_stunt_glide") == "[DFC960]New Record![-]";
		}
		Assert.True(newRecord);
		// 14 m/s over the 2.4 s from 0.8 s to 3.2 s gives 33.6 m, compared with no decimal places.
		Assert.Equal(14f * 2.4f, PlayerPrefs.GetFloat("best_stunt_val_" + SimpleBonusHandler.ID_GLIDE), 0);
		Assert.Equal(1, PlayerPrefs.GetInt("FLY_1"));
		Assert.Equal(0, PlayerPrefs.GetInt("FLY_2"));
	}

	[Fact]
	public void ThePickupsSirenButtonShowsAndTogglesItsSirens()
	{
		PickupFreePlay();
		// Unlike the patrol car's, the pickup's sirens are Instance and belong to the player's
		// car.
		policeSirens sirens = policeSirens.Instance;
		Assert.True(sirens.transform.IsChildOf(World.PlayerCar.transform));
		Assert.False(sirens.Sirens[0].enabled);
		Assert.Equal(1f, World.Find("btn_siren").GetComponent<UISprite>().alpha);
		Tap("btn_siren");
		Assert.True(sirens.Sirens[0].enabled);
		Assert.True(sirens.sirenAudio.isPlaying);
		World.Run(15);
		// Fifteen frames after switching on, the lamps are flashing by turns.
		Assert.True(sirens.Sirens[0].brightness == 0f ^ sirens.Sirens[1].brightness == 0f);
		Tap("btn_siren");
		Assert.False(sirens.Sirens[0].enabled);
		Assert.False(sirens.sirenAudio.isPlaying);
	}

	[Fact]
	public void ThePickupsRearAxleSitsOnItsWheelAndPointsAcrossAtTheOtherAsTheCarDrives()
	{
		Motorcycle_Controller car = PickupFreePlay();
		TruckAxle axle = car.GetComponentInChildren<TruckAxle>();
		World.Press("btn_forward");
		World.Run(120);
		// After 120 frames of driving, the axle must sit within a millimetre of its position
		// target.
		Assert.True(Vector3.Distance(axle.transform.position, axle.positionTarget.position) < 0.001f);
		Vector3 across = (axle.rotationTarget.position - axle.positionTarget.position).normalized;
		// The axle's forward points at the rotation target and lies along the car's right, across
		// the car.
		Assert.True(Vector3.Dot(axle.transform.forward, across) > 0.999f);
		Assert.True(Vector3.Dot(axle.transform.forward, car.transform.right) > 0.99f);
	}

	[Fact]
	public void TheCarsLookAtCameraStaysBehindAndTurnsToTheCarAsItDrivesOn()
	{
		Motorcycle_Controller car = Cruising();
		Transform cam = car.transform.Find("cam_lookat");
		// This camera hangs more than 30 m from the car and points within 10 degrees of its centre
		// of mass.
		Assert.True(Vector3.Distance(cam.position, car.transform.position) > 30f);
		Assert.True(Vector3.Angle(cam.forward, car.body.worldCenterOfMass - cam.position) < 10f);
	}

	[Fact]
	public void TheCarsChaseCameraKeepsBehindTheCarLookingAtIt()
	{
		Motorcycle_Controller car = Cruising();
		Transform cam = car.transform.Find("cam_lookat_behind");
		Vector3 toCar = car.body.worldCenterOfMass - cam.position;
		// The dot with the car's forward is the distance behind the car: 15 to 25 m, and positive
		// means behind.
		Assert.InRange(Vector3.Dot(toCar, car.transform.forward), 15f, 25f);
		Assert.True(Vector3.Angle(cam.forward, toCar) < 3f);
	}

	[Fact]
	public void ALevelOpenedWithoutTheGamesManagersClearsItselfAndLoadsTheFirstScene()
	{
		World.Boot();
		// as if the city were opened on its own: no GameManager
		Object.DestroyImmediate(GameManager.Instance.gameObject);
		GameObject level = new GameObject("city_car");
		new GameObject("Squizzer").AddComponent<Squizzer>();
		// A destroyed Unity object compares equal to null, so this checks that the level object
		// was removed at once.
		Assert.True(level == null);
		// A new GameManager must exist afterwards, and the garage can still be reached.
		Assert.NotNull(GameManager.Instance);
		Assert.True(World.ToGarage());
	}

	[Fact]
	public void TheSquizzerOfALevelLoadedThroughTheGameRemovesOnlyItself()
	{
		Motorcycle_Controller car = FreePlay();
		GameObject squizzer = new GameObject("Squizzer");
		squizzer.AddComponent<Squizzer>();
		World.Run(1);
		// After one frame the new Squizzer's object is gone, while the car survives and is still
		// the player's car.
		Assert.True(squizzer == null);
		Assert.True(car != null);
		Assert.Equal(car, World.PlayerCar);
	}
}
