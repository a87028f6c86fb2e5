/*
 * Each test starts with World.Boot() and drives the game as a player would: it clicks buttons by
 * name, runs frames until a condition holds, then asserts on menus, labels, PlayerPrefs and the
 * static managers. The helpers find widgets by name and test whether they are visible or whether a
 * menu is fully up. ToGarageMain builds on World.ToGarage, which lands on the garage's car select,
 * and backs out to the garage's main screen that most navigation tests start from. Several tests
 * change static state such as PlayerPrefs, purchases or vehicle unlock settings, and then read it
 * back through the game's own code.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Menus, the garage (browse, paint, select, buy), unlocks and the screens' navigation, as a player gets to them.
public class MenuGarageTests : WorldTest
{
	/// <summary>
	/// Gives null when no object has the name, and otherwise whatever GetComponent returns. Callers
	/// that read .text straight away fail with an exception instead of an assertion if the widget
	/// is missing.
	/// </summary>
	static T Widget<T>(string name) where T : Component
	{
		GameObject go = World.Find(name);
		return go == null ? null : go.GetComponent<T>();
	}

	/// <summary>
	/// A missing object counts as hidden. So does an object that is active itself but sits under an
	/// inactive parent, because activeInHierarchy is checked.
	/// </summary>
	static bool Shows(string name)
	{
		GameObject go = World.Find(name);
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// All three conditions must hold. A menu that is still popping_up gives false, so RunUntil(()
	/// =&gt; Up(...)) waits out the whole opening animation.
	/// </summary>
	static bool Up(string menu)
	{
		return World.CurrentMenu != null && World.CurrentMenu.name == menu && World.CurrentMenu.state == MooMenu.stateType.state_up;
	}

	// The car on the garage's turntable.
	static Motorcycle_Controller PreviewCar()
	{
		// Throws if the scene has no named_turntable_spawnpoint. The car is searched for among all
		// children of the spawn point's parent, not only under the spawn point.
		return GameObject.Find("named_turntable_spawnpoint").transform.parent.GetComponentInChildren<Motorcycle_Controller>();
	}

	// From the garage's car select to its main screen (Back).
	static void ToGarageMain()
	{
		// Car select and the main screen are both moo_purchase. Only the visible btn_play tells
		// the main screen apart, so both checks are needed.
		Assert.True(World.ToGarage());
		World.Click("btn_cancelcar");
		Assert.True(World.RunUntil(() => Up("moo_purchase") && Shows("btn_play")));
	}

	// ---- 1. the menu framework ----------------------------------------------------------------------------------
	[Fact]
	public void SettingsPopUpOverFramesOverTheGarageAndItsBackReturnsThere()
	{
		// Clicking Settings pops moo_settings up over the garage. This test checks the animation
		// step by step: popping_up at once, a partial scale after two frames, then state_up with
		// full scale.
		World.Boot();
		ToGarageMain();
		MooMenu garage = World.CurrentMenu;
		World.Click("btn_settings");
		MooMenu settings = World.CurrentMenu;
		Assert.Equal("moo_settings", settings.name);
		Assert.Equal(MooMenu.stateType.popping_up, settings.state);
		World.Run(2);
		Assert.InRange(settings.transform.localScale.x, 0.01f, 0.99f);
		Assert.True(World.RunUntil(() => settings.state == MooMenu.stateType.state_up, 120));
		Assert.True(settings.transform.localScale.x > 0.99f);
		// lastOpenedBy records the garage, and this is what the later Back click returns to. While
		// the settings are up, the garage is both state_down and deactivated.
		Assert.Equal("moo_purchase", settings.lastOpenedBy);
		Assert.Equal(MooMenu.stateType.state_down, garage.state);
		Assert.False(garage.gameObject.activeSelf);

		// Back brings the garage up again and deactivates the settings object.
		World.Click("btn_back");
		Assert.True(World.RunUntil(() => Up("moo_purchase"), 120));
		Assert.False(settings.gameObject.activeSelf);
	}

	[Fact]
	public void AnUnknownMenuIsLoggedAndClearEverythingLeavesNoMenu()
	{
		// Showing an unknown name only logs it and leaves the garage as the current menu.
		World.Boot();
		Assert.True(World.ToGarage());
		List<string> log = Log();
		MooManager.show("moo_nosuch");
		Assert.Contains("No such menu: moo_nosuch", log);
		Assert.Equal("moo_purchase", World.CurrentMenu.name);

		// After clearEverything and 30 frames there is no current menu. GameObject.Find only sees
		// active objects, so the last check proves that no active moo_purchase remains.
		MooManager.clearEverything();
		World.Run(30);
		Assert.Null(World.CurrentMenu);
		Assert.False(MooManager.showingMenu);
		Assert.Null(GameObject.Find("moo_purchase"));
	}

	[Fact]
	public void TheMainSceneLoadedAgainKeepsOnlyTheFirstGameManager()
	{
		// Going back to the main menu loads the main scene again. The assertion checks two things:
		// any GameManager the scene brings is gone, and the surviving one is the original
		// instance.
		World.Boot();
		Assert.True(World.ToGarage());
		GameManager first = GameManager.Instance;
		Screen_Manager.Instance.GotoMainMenu();
		Assert.True(World.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Screen_Manager.SCENE_NAME_MAIN));
		Assert.Equal(new[] { first }, Object.FindObjectsOfType<GameManager>());
	}

	[Fact]
	public void ShowLastMenuReopensTheMenuThatOpenedTheCurrentOne()
	{
		// showLastMenu steps back from settings to the garage. The stack must then hold exactly
		// one entry, so the step back pops an entry and does not push a new one.
		World.Boot();
		ToGarageMain();
		World.Click("btn_settings");
		Assert.True(World.RunUntil(() => Up("moo_settings"), 120));
		MooManager.self.showLastMenu();
		Assert.True(World.RunUntil(() => Up("moo_purchase"), 120));
		Assert.Single(MooManager.self.menuStack);
	}

	// ---- 2. the message box --------------------------------------------------------------------------------------
	[Fact]
	public void YesNoBoxShowsItsTextsAndYesCallsOnlyItsFunction()
	{
		// The argument order is title, body, no-callback, no-label, yes-callback, yes-label, as
		// the label checks show ("Stay" on btn_no, "Leave" on btn_yes). The OK button is hidden
		// for this kind of box.
		World.Boot();
		Assert.True(World.ToGarage());
		bool yes = false, no = false;
		MooManager.self.messageBoxYesNo("Leave?", "Your run ends here.", () => no = true, "Stay", () => yes = true, "Leave");
		Assert.True(World.RunUntil(() => Up("moo_messagebox"), 120));
		Assert.Equal("Leave?", World.LabelText("lbl_title"));
		Assert.Equal("Your run ends here.", World.LabelText("lbl_body"));
		Assert.Equal("Leave", Widget<UILabel>("btn_yes/label").text);
		Assert.Equal("Stay", Widget<UILabel>("btn_no/label").text);
		Assert.False(Shows("btn_ok"));

		// Yes must run only its own callback and then let the box go down.
		World.Click("btn_yes");
		Assert.True(yes);
		Assert.False(no);
		Assert.True(World.RunUntil(() => World.CurrentMenu.state == MooMenu.stateType.state_down, 120));
	}

	[Fact]
	public void OkBoxShowsOnlyOkAndOkCallsItsFunction()
	{
		// The OK box hides both yes and no. One click must call the callback exactly once, so oks
		// ends at 1.
		World.Boot();
		Assert.True(World.ToGarage());
		int oks = 0;
		MooManager.self.messageBoxOK("Saved", "Your car is kept.", () => oks++, "Fine");
		Assert.True(World.RunUntil(() => Up("moo_messagebox"), 120));
		Assert.Equal("Fine", Widget<UILabel>("btn_ok/label").text);
		Assert.False(Shows("btn_yes"));
		Assert.False(Shows("btn_no"));
		World.Click("btn_ok");
		Assert.Equal(1, oks);
	}

	// ---- 3. the garage ------------------------------------------------------------------------------------------
	[Fact]
	public void GarageBrowsesTheCarsWrappingEachOnTheTurntableWithItsStatsAndInfo()
	{
		// The cars are indexed 0 hatchback, 1 pickup, 2 muscle. The first car is free, and Prev
		// from index 0 wraps to index 2. The 120 frames let the muscle car settle, so only x and z
		// are compared with the spawn point. The speed slider must match _garageSliderSpeed to two
		// decimals.
		World.Boot();
		Assert.True(World.ToGarage());
		Assert.Equal("This one's a freebie!", World.LabelText("lbl_info"));

		World.Click("btn_prev");
		World.Run(120);
		Motorcycle_Controller car = PreviewCar();
		Assert.Contains("vehicle_muscle", car.name);
		Vector3 spawn = GameObject.Find("named_turntable_spawnpoint").transform.position;
		Assert.Equal(new Vector2(spawn.x, spawn.z), new Vector2(car.transform.position.x, car.transform.position.z));
		Assert.Equal(car._garageSliderSpeed, Widget<UISlider>("slider_speed").value, 2);
		// For a locked car, the info text reads "Drive …" and ends with the buy hint, Buy is shown
		// and Select is hidden.
		Assert.StartsWith("Drive ", World.LabelText("lbl_info"));
		Assert.EndsWith("\n(Or buy now!)", World.LabelText("lbl_info"));
		Assert.True(Shows("btn_buy"));
		Assert.False(Shows("btn_selectcar"));

		// Next from index 2 wraps back to index 0. A single controller in the scene proves the old
		// preview car was removed. btn_car_1 jumps straight to the pickup, which is unlocked and
		// so selectable.
		World.Click("btn_next");
		World.Run(5);
		Assert.Contains("vehicle_hatchback", PreviewCar().name);
		Assert.Single(Object.FindObjectsOfType<Motorcycle_Controller>());
		World.Click("btn_car_1");
		World.Run(5);
		Assert.Contains("vehicle_pickup", PreviewCar().name);
		Assert.Equal("Unlocked!", World.LabelText("lbl_info"));
		Assert.True(Shows("btn_selectcar"));
	}

	[Fact]
	public void PaintFromTheSlidersIsSavedForThatCarAndComesBackOnTheTurntable()
	{
		// Next selects car 1, so every saved key ends in _1. Setting a slider saves at once and
		// tints the material at colourMaterialIndex through _DiffuseColor. Blue is checked only on
		// the material.
		World.Boot();
		Assert.True(World.ToGarage());
		World.Click("btn_next");
		World.Run(5);
		Widget<UISlider>("slider_red").value = 0.1f;
		Widget<UISlider>("slider_green").value = 0.9f;
		Widget<UISlider>("slider_blue").value = 0.3f;
		Assert.Equal(0.1f, PlayerPrefs.GetFloat("saved_color_red_1"));
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("saved_color_green_1"));
		Assert.Equal(1, PlayerPrefs.GetInt("has_saved_colour_1"));
		Material paint = PreviewCar().colourRenderer.materials[PreviewCar().colourMaterialIndex];
		Assert.Equal(new Color(0.1f, 0.9f, 0.3f), paint.GetColor("_DiffuseColor"));

		// Browsing away and back loads the saved values into the sliders again.
		World.Click("btn_next");
		World.Run(5);
		World.Click("btn_prev");
		World.Run(5);
		Assert.Equal(0.1f, Widget<UISlider>("slider_red").value);
		Assert.Equal(0.9f, Widget<UISlider>("slider_green").value);

		// the random colour key
		World.Key("h", true);
		World.Run(1);
		World.Key("h", false);
		// Holding h for one frame picks a random colour and saves it over the red value set above.
		Assert.NotEqual(0.1f, PlayerPrefs.GetFloat("saved_color_red_1"));
	}

	[Fact]
	public void TheSelectedCarIsKeptAndFreePlayDrivesIt()
	{
		// Select writes cached_vehicle_id = 1 on the click itself, before the garage returns. Play
		// then spawns the pickup, takes the menu down and shows the HUD speed label.
		World.Boot();
		Assert.True(World.ToGarage());
		World.Click("btn_next");
		World.Run(5);
		World.Click("btn_selectcar");
		Assert.Equal(1, PlayerPrefs.GetInt("cached_vehicle_id"));
		Assert.True(World.RunUntil(() => Up("moo_purchase") && Shows("btn_play"), 120));
		World.Click("btn_play");
		World.Run(60);
		Assert.Contains("vehicle_pickup", World.PlayerCar.name);
		Assert.Equal(MooMenu.stateType.state_down, World.CurrentMenu.state);
		Assert.NotNull(World.LabelText("lbl_speed"));
	}

	[Fact]
	public void BuyingALockedCarWithBillingUnpaidSaysSoAndTheCarStaysLocked()
	{
		// Prev from the start lands on car 2, so the purchase asks for bought_car_2. With billing
		// unpaid, an error containing "failed" appears.
		World.Boot();
		Assert.True(World.ToGarage());
		List<string> log = Log();
		World.Click("btn_prev");
		World.Run(5);
		World.Click("btn_buy");
		Assert.Contains("IAB_Manager.PurchaseItem: bought_car_2", log);
		Assert.True(World.RunUntil(() => Shows("txt_error"), 60));
		Assert.Contains("failed", World.LabelText("txt_error"));

		// After leaving the error and reopening car select, car 2 is still locked.
		// cached_vehicle_id still reads 0, the value from the start, because nothing was selected.
		World.Click("btn_back_error");
		World.Run(5);
		World.Click("btn_gotocars");
		World.Run(5);
		World.Click("btn_prev");
		World.Run(5);
		Assert.True(Shows("btn_buy"));
		Assert.False(Shows("btn_selectcar"));
		Assert.Equal(0, PlayerPrefs.GetInt("cached_vehicle_id"));
	}

	[Fact]
	public void ABoughtCarShowsBoughtAndCanBeSelected()
	{
		// The mark is static and outlives the test, so finally clears it whether or not the
		// asserts pass. A bought car shows both Unlocked and Bought, hides Buy, and selecting it
		// saves id 2.
		World.Boot();
		IAB_Manager.MarkBoughtForTest("bought_car_2");
		try
		{
			Assert.True(World.ToGarage());
			World.Click("btn_prev");
			World.Run(5);
			Assert.Equal("Unlocked!", World.LabelText("lbl_info"));
			Assert.Equal("Bought!", World.LabelText("txt_bought"));
			Assert.False(Shows("btn_buy"));
			World.Click("btn_selectcar");
			Assert.Equal(2, PlayerPrefs.GetInt("cached_vehicle_id"));
		}
		finally
		{
			IAB_Manager.ClearBoughtForTest();
		}
	}

	// ---- 4. unlocks ---------------------------------------------------------------------------------------------
	[Fact]
	public void TheDistanceCarShowsItsLockUntilDrivenFarEnough()
	{
		// Car 2's lock icon shows at first and car 1 has none. With stat_distance raised to 5000,
		// the lock hides within 60 frames without leaving the screen, and Prev then finds car 2
		// selectable.
		World.Boot();
		Assert.True(World.ToGarage());
		World.Run(5);
		Assert.True(Shows("sub_cars/btn_car_2/lock"));
		Assert.False(Shows("sub_cars/btn_car_1/lock"));

		CheevieManager.stat_distance = 5000f;
		World.Run(60);
		Assert.False(Shows("sub_cars/btn_car_2/lock"));
		World.Click("btn_prev");
		World.Run(5);
		Assert.Equal("Unlocked!", World.LabelText("lbl_info"));
		Assert.True(Shows("btn_selectcar"));
	}

	[Fact]
	public void CollectableAndAchievementCarsUnlockFromTheirCounts()
	{
		// This test reconfigures car 2 directly. For collectables, nosUnlockValue is the required
		// count. With 2 of 3 the car stays locked and the text reads "Collect 3 … (2/3)" in blue;
		// exactly 3 unlocks it.
		World.Boot();
		Motorcycle_Controller muscle = VehicleManager.self.availableVehicles[2];
		muscle.myUnlockType = Motorcycle_Controller.UNLOCKTYPE.COLLECTABLES;
		muscle.collectableUnlockType = CollectableManager.COLLECTABLE_TYPES.PACKAGE_1;
		muscle.nosUnlockValue = 3;
		CollectableManager.setCollCache(CollectableManager.COLLECTABLE_TYPES.PACKAGE_1, 2);
		Assert.False(VehicleManager.isVehicleUnlocked(2));
		Assert.StartsWith("Collect " + TT.blue("3"), VehicleManager.vehicleUnlockString(2));
		Assert.EndsWith("(" + TT.blue("2") + "/" + TT.blue("3") + ")", VehicleManager.vehicleUnlockString(2));
		CollectableManager.setCollCache(CollectableManager.COLLECTABLE_TYPES.PACKAGE_1, 3);
		Assert.True(VehicleManager.isVehicleUnlocked(2));

		// Switched to an achievement unlock, the car locks again until JUMP_1 is set. The text is
		// "Achievement: " followed by the achievement name in yellow.
		muscle.myUnlockType = Motorcycle_Controller.UNLOCKTYPE.CHEEVIES;
		muscle.cheevieUnlockType = CheevieManager.CHEEVIE_TYPES.JUMP_1;
		Assert.False(VehicleManager.isVehicleUnlocked(2));
		Assert.Equal("Achievement: " + TT.yellow(CheevieManager.nameForCheevie(CheevieManager.CHEEVIE_TYPES.JUMP_1)), VehicleManager.vehicleUnlockString(2));
		CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.JUMP_1);
		Assert.True(VehicleManager.isVehicleUnlocked(2));
	}

	[Fact]
	public void TheRaceGridShowsLockedLevelsInRedAndStartsTheFirstRace()
	{
		// The grid has one cell per level. Level 1's label is plain "01", while locked level 2 is
		// wrapped by TT.red. The fourth cell's local position pins down the grid layout, and each
		// cell shows either a mission or a race icon.
		World.Boot();
		ToGarageMain();
		World.Click("btn_gotoraces");
		Assert.True(World.RunUntil(() => Up("moo_select"), 120));
		Transform grid = World.Find("grid").transform;
		Assert.Equal(LevelManager.maxLevels, grid.childCount);
		Assert.Equal("01", Widget<UILabel>("grid/vs0/label").text);
		Assert.Equal(TT.red("02"), Widget<UILabel>("grid/vs1/label").text);
		Assert.Equal(new Vector3(200f, -200f, 0f), World.Find("grid/vs3").transform.localPosition);
		Assert.True(Shows("grid/vs1/icon_mission"));
		Assert.False(Shows("grid/vs1/icon_race"));
		Assert.True(Shows("grid/vs2/icon_race"));

		// In the grid's default mode, the first cell sets a current race before the mission-start
		// menu comes up.
		World.Click("vs0");
		Assert.True(World.RunUntil(() => Up("moo_missionstart"), 120));
		Assert.NotNull(RaceManager.currentRace);
	}

	[Fact]
	public void ALevelIsUnlockedByItsSavedFlagAndTheFirstAlways()
	{
		// Level 0 counts as unlocked with no flag saved. Other levels read raceunlockedx_N, which
		// setLevelUnlocked writes as 1, and passing false locks the level again.
		World.Boot();
		Assert.True(LevelManager.isLevelUnlocked(0));
		Assert.False(LevelManager.isLevelUnlocked(3));
		LevelManager.setLevelUnlocked(3);
		Assert.Equal(1, PlayerPrefs.GetInt("raceunlockedx_3"));
		Assert.True(LevelManager.isLevelUnlocked(3));
		LevelManager.setLevelUnlocked(3, false);
		Assert.False(LevelManager.isLevelUnlocked(3));
	}

	// ---- 5. screen navigation -----------------------------------------------------------------------------------
	[Fact]
	public void MoreGamesOpensTheStorePageAndTheHudExitReturnsToTheGarage()
	{
		// More Games only logs OpenURL with the configured URL and stays in the garage, so Play
		// still works afterwards.
		World.Boot();
		ToGarageMain();
		List<string> log = Log();
		World.Click("btn_moregames");
		Assert.Contains("OpenURL: " + GameManager.Instance.MoreGames_URL, log);

		World.Click("btn_play");
		World.Run(60);
		// The car is kept to check it after exit. car == null uses Unity's overloaded equality,
		// which is true for a destroyed object, whereas Assert.Null would not be.
		Motorcycle_Controller car = World.PlayerCar;
		Assert.True(World.Press("btn_exit"));
		Assert.True(World.RunUntil(() => Up("moo_purchase"), 120));
		Assert.True(car == null);
		Assert.Null(World.LabelText("lbl_speed"));
	}

	[Fact]
	public void TheHudLevelEndAsksOnceToConfirmAndItsYesReturnsToTheGarage()
	{
		// The first level-end click asks for confirmation. A second click must not add a second
		// confirm label.
		World.Boot();
		ToGarageMain();
		World.Click("btn_play");
		World.Run(60);
		Motorcycle_Controller car = World.PlayerCar;
		World.Click("btn_levelend");
		World.Run(5);
		Assert.Equal("Back to the garage?", World.LabelText("lbl_confirm"));
		World.Click("btn_levelend");
		World.Run(5);
		Assert.Single(World.VisibleLabels().FindAll(l => l.name == "lbl_confirm"));

		// Yes goes back to the garage, destroys the car and removes the confirm label.
		World.Click("btn_confirm_garage");
		Assert.True(World.RunUntil(() => Up("moo_purchase"), 120));
		Assert.True(car == null);
		Assert.Null(World.LabelText("lbl_confirm"));
	}

	[Fact]
	public void TheHudRacesButtonOpensTheLevelSelectOverTheGameAndBackReturnsToDriving()
	{
		// The level select hides the HUD while it is up. Back closes every menu and returns to the
		// same drive, with the HUD and car still there.
		World.Boot();
		ToGarageMain();
		World.Click("btn_play");
		World.Run(60);
		World.Click("btn_select");
		Assert.True(World.RunUntil(() => Up("moo_select"), 120));
		Assert.Null(World.LabelText("lbl_speed"));
		World.Click("btn_back");
		Assert.True(World.RunUntil(() => !MooManager.showingMenu, 120));
		Assert.NotNull(World.LabelText("lbl_speed"));
		Assert.NotNull(World.PlayerCar);
	}

	[Fact]
	public void InMissionsModeTheGridStartsTheChosenMission()
	{
		// btn_missions switches the grid to missions. The same first cell then sets the level-0
		// handler as the current mission and no race.
		World.Boot();
		ToGarageMain();
		World.Click("btn_gotoraces");
		Assert.True(World.RunUntil(() => Up("moo_select"), 120));
		World.Click("btn_missions");
		World.Click("vs0");
		Assert.True(World.RunUntil(() => Up("moo_missionstart"), 120));
		Assert.Null(RaceManager.currentRace);
		Assert.Equal(LevelManager.handlerForLevel(0), MissionManager.currentMission);
	}

	[Fact]
	public void TheHudExitDuringARaceEndsItIntoTheEvaluation()
	{
		// A race intro can take long, hence the 600-frame wait for the HUD's exit button. Exiting
		// mid-race leads to the evaluation, not to the garage as in free play.
		World.Boot();
		ToGarageMain();
		World.Click("btn_gotoraces");
		Assert.True(World.RunUntil(() => Up("moo_select"), 120));
		World.Click("vs0");
		Assert.True(World.RunUntil(() => Shows("btn_exit"), 600));
		Assert.NotNull(RaceManager.currentRace);
		World.Press("btn_exit");
		Assert.True(World.RunUntil(() => Up("moo_eval"), 120));
	}
}
