/*
 * Drives the booted game through the frame-rate measurement, the settings menu, ad banners and
 * interstitials, analytics events, the hidden debug log, billboards and HUD labels. Most tests
 * boot the world and step it until a condition holds. They then read the results from labels,
 * PlayerPrefs, static fields, drawn GUI text or a log captured with Log(). Log() is called just
 * before the step under test, so the expected lines come from that step and not from the boot.
 * Static switches such as Engine.FrameTime, ClearSettings.forceClear and DebugLogger.forceOpen are
 * changed only for the steps that need them.
 */
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

public class SettingsAdsTests : WorldTest
{
	/// <summary>
	/// A menu counts as up only when it is the current menu and has finished moving into state_up.
	/// Checking the type alone would let a test click while the menu is still coming in.
	/// </summary>
	static bool MenuUp<T>() where T : MooMenu
	{
		return World.RunUntil(() => World.CurrentMenu is T && World.CurrentMenu.state == MooMenu.stateType.state_up);
	}

	/// <summary>
	/// Measurement is done once Moo_Detect exists, reports doneMeasure and its "no" button can be
	/// found. That is the point where the detected rate and the buttons are on screen.
	/// </summary>
	static bool Measured()
	{
		return World.RunUntil(() => Moo_Detect.self != null && Moo_Detect.self.doneMeasure && World.Find("btn_no") != null);
	}

	// From a new world through the garage into free play, the HUD up.
	static void ToFreePlay()
	{
		SelectFirstCar();
		World.Click("btn_play");
		World.Run(120);
	}

	[Fact]
	public void FrameRateDetectionShowsTheMeasuredRateAndItsNoOpensTheSettings()
	{
		World.Boot();
		Assert.True(Measured());
		Assert.Equal("1.02(60.00 FPS)", World.LabelText("lbl_fps"));
		Assert.Equal("Done! Use these settings?", World.LabelText("lbl_detected"));
		World.Click("btn_no");
		Assert.True(MenuUp<Moo_Settings>());
	}

	[Theory]
	[InlineData(60, 0, 400f, "HIGH")]
	[InlineData(40, 1, 300f, "MED")]
	[InlineData(30, 2, 182.44f, "SLOW")]
	public void TheMeasuredRateChoosesTheQualityAbove48And34Fps(int fps, int quality, float farClip, string rate)
	{
		// The simulated frame time is set before booting so the detector measures the chosen rate.
		// It is restored in finally so a failed boot does not leave the changed rate for later
		// tests.
		float frameTime = Engine.FrameTime;
		Engine.FrameTime = 1f / fps;
		List<string> log = Log();
		try
		{
			World.Boot();
			Assert.True(Measured());
		}
		finally { Engine.FrameTime = frameTime; }
		// Each row traces one quality level. 60 fps gives level 0, far clip 400 and "HIGH". 40 fps
		// gives level 1, far clip 300 and "MED". 30 fps gives level 2, far clip 182.44, no sun
		// shadows and "SLOW".
		Assert.Equal(quality, Moo_Detect.qualityLevel);
		Assert.Equal(quality, QualitySettings.GetQualityLevel());
		Assert.Equal(farClip, CamEffects.currentCamera.farClipPlane);
		Assert.Equal(quality == 2 ? LightShadows.None : LightShadows.Hard, GameObject.Find("Sun").GetComponent<Light>().shadows);
		Assert.Contains(log, l => l.StartsWith("GoogleAnalytics.LogEvent: FPS, " + rate + ", "));
	}

	[Fact]
	public void SettingsStoreEachChoiceAndMarkTheCurrentOne()
	{
		World.Boot();
		Assert.True(Measured());
		World.Click("btn_no");
		Assert.True(MenuUp<Moo_Settings>());

		// Each popup choice is expected to be stored or applied at once. Choosing "Low" sets
		// quality level 2 and the same 182.44 far clip as the slow case above.
		World.Choose("popup_quality", "Low");
		Assert.Equal(2, Moo_Detect.qualityLevel);
		Assert.Equal(182.44f, CamEffects.currentCamera.farClipPlane);
		World.Choose("popup_detail", "Full detail");
		Assert.Equal(0, PlayerPrefs.GetInt("detailLevel", -1));
		World.Choose("popup_sensitivity", "High");
		Assert.Equal(2, PlayerPrefs.GetInt("SteerSensitivity"));
		World.Click("btn_touch");
		World.Run(2);
		Assert.Equal(0, PlayerPrefs.GetInt("usingAccelerometer", -1));
		Assert.False(CarMain.accelerometerControls);
		// The active control button shows at full alpha and the other one at half alpha. That is
		// how the menu marks the current choice.
		Assert.Equal(1f, World.Find("btn_touch").GetComponent<UILabel>().alpha);
		Assert.Equal(0.5f, World.Find("btn_tilt").GetComponent<UILabel>().alpha);

		// Each visible label is keyed by its parent's name, so a check such as "popup_quality=Low"
		// reads the text that popup currently shows.
		List<string> labels = World.VisibleLabels().ConvertAll(l => l.transform.parent.name + "=" + l.text);
		Assert.Contains("popup_quality=Low", labels);
		Assert.Contains("popup_detail=Full detail", labels);
		Assert.Contains("popup_sensitivity=High", labels);
	}

	[Fact]
	public void MenusAskForTheBannerTheRaceIntroShowsTheLoadedInterstitialAndTheGameHidesThem()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		Assert.True(World.RunUntil(() => BannerView.OnScreen.Length == 1));
		World.Click("btn_selectcar");
		World.Run(60);
		// Waiting for the interstitial to load before opening the race list means the race intro
		// has a loaded ad to show.
		Assert.True(World.RunUntil(() => AdHandler.isInterstitialReady));
		List<string> log = Log();
		World.Click("btn_gotoraces");
		Assert.True(MenuUp<Moo_Select>());
		Assert.True(World.RunUntil(() => BannerView.OnScreen.Length == 1));
		World.Click("vs0");
		Assert.True(MenuUp<Moo_MissionStart>());
		// The log is captured before the race list opens, so it records the interstitial being
		// shown during the race intro.
		Assert.Contains("InterstitialAd.Show: ca-app-pub-placeholder/interstitial", log);
		Assert.True(World.RunUntil(() => World.CurrentMenu.state == MooMenu.stateType.state_down));
		Assert.Empty(BannerView.OnScreen);
	}

	[Fact]
	public void AMenuWithoutBannersHidesTheBanner()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		Assert.True(World.RunUntil(() => BannerView.OnScreen.Length == 1));
		// The menu's topBanner is cleared before the menu opens. When Moo_Select comes up, it
		// should then hide the banner the garage asked for.
		MooManager.self.GetComponentsInChildren<Moo_Select>(true)[0].topBanner = false;
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_gotoraces");
		Assert.True(MenuUp<Moo_Select>());
		World.Run(30);
		Assert.Empty(BannerView.OnScreen);
	}

	[Fact]
	public void RestoringTheCarSendsItsRestoreToAnalytics()
	{
		World.Boot();
		ToFreePlay();
		Vector3 p = World.PlayerCar.transform.position;
		List<string> log = Log();
		World.Press("btn_flip");
		World.Release("btn_flip");
		// The event text includes the car's x position at the moment of restoring, formatted with
		// two decimals, so p is read before the button is pressed.
		Assert.Contains(log, l => l.StartsWith("GoogleAnalytics.LogEvent: CarRestoredNormal0, ||[[" + p.x.ToString("F2") + "||"));
	}

	[Fact]
	public void AnUpsideDownCarIsSentAsFlipped()
	{
		World.Boot();
		ToFreePlay();
		// Rolling the car 180 degrees about z turns it upside down, which should change the event
		// name from Normal to Flipped.
		World.PlayerCar.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		List<string> log = Log();
		World.Press("btn_flip");
		Assert.Contains(log, l => l.StartsWith("GoogleAnalytics.LogEvent: CarRestoredFlipped0, ||[["));
	}

	[Fact]
	public void ClearingTheSettingsDeletesEveryKeyAndOpensTheLog()
	{
		World.Boot();
		Assert.True(Measured());
		World.Click("btn_no");
		Assert.True(MenuUp<Moo_Settings>());
		World.Choose("popup_sensitivity", "High");
		Assert.True(PlayerPrefs.HasKey("SteerSensitivity"));
		List<string> log = Log();
		// forceClear is raised for one frame only and then reset in finally. Later frames and
		// tests would clear the settings again if it stayed on.
		ClearSettings.forceClear = true;
		try { World.Run(1); }
		finally { ClearSettings.forceClear = false; }
		Assert.False(PlayerPrefs.HasKey("SteerSensitivity"));
		Assert.Contains("Settings cleared...", log);
		Assert.True(DebugLogger.Instance.IsVisible);
	}

	[Fact]
	public void TheOpenedLogDrawsItsLinesAndButtonsAndCutsARepeatedMessage()
	{
		World.Boot();
		World.Run(5);
		Debug.Log("first line");
		for (int i = 0; i < 15; i++) Debug.Log("again");
		DebugLogger.forceOpen();
		World.Run(1);
		Assert.Contains("Logger active. Click for detailed information.", GUI.Drawn);
		Assert.Contains(GUI.Drawn, d => d.EndsWith("Log first line"));
		// Fifteen identical messages are cut to ten. Each of the ten kept lines is expected twice
		// among the drawn strings, giving 20, and a clamp notice follows them.
		Assert.Equal(2 * 10, System.Linq.Enumerable.Count(GUI.Drawn, d => d.EndsWith("Log again")));
		Assert.Contains("Repeated message clamped! x 10", GUI.Drawn);
		Assert.Contains("Close", GUI.Drawn);
		Assert.Contains("Clear", GUI.Drawn);
	}

	[Fact]
	public void TheLogOpensOnItsTapCodeOnly()
	{
		World.Boot();
		World.Run(5);
		// The four tap points are the corners of a square in screen fractions, in the order
		// top-left, top-right, bottom-left, bottom-right.
		Vector2[] corners = { new Vector2(0.6f, 0.9f), new Vector2(0.9f, 0.9f), new Vector2(0.6f, 0.6f), new Vector2(0.9f, 0.6f) };
		string code = "1234223432344234";
		for (int i = 0; i < code.Length; i++)
		{
			Assert.False(DebugLogger.Instance.IsVisible);
			// Digit '1' indexes corner 0 and '4' indexes corner 3. The log must stay hidden before
			// every tap and may open only after the last tap of the sequence.
			Vector2 c = corners[code[i] - '1'];
			World.Tap(c.x, c.y);
		}
		Assert.True(DebugLogger.Instance.IsVisible);
	}

	[Fact]
	public void TheBillboardShowsAHouseAdAndHidesFor8SecondsWhenDrivenThrough()
	{
		World.Boot();
		ToFreePlay();
		GameObject face = GameObject.Find("billboard_face");
		Renderer r = face.GetComponent<Renderer>();
		Assert.Equal("IAS main/2", r.material.mainTexture.name);
		Rigidbody car = World.PlayerCar.GetComponent<Rigidbody>();
		// The Rigidbody position and the transform position are both set, so the physics step
		// cannot move the car back before the billboard notices it.
		car.position = face.transform.position;
		car.transform.position = face.transform.position;
		World.Run(2);
		Assert.False(r.enabled);
		// 7.5 s after being hidden the face is still off, and 8.5 s after it is back on. This pins
		// the hiding time between those two points.
		Engine.Run(7.5f);
		Assert.False(r.enabled);
		Engine.Run(1f);
		Assert.True(r.enabled);
	}

	[Fact]
	public void AFlatPictureKeepsFacingTheCamera()
	{
		World.Boot();
		ToFreePlay();
		Transform cam = CamEffects.currentCamera.transform;
		Assert.True(Vector3.Angle(cam.forward, GameObject.Find("tree_picture").transform.forward) < 2f);
	}

	[Fact]
	public void TheHudsFpsLabelShowsTheRateEachHalfSecondWithTheLastFive()
	{
		World.Boot();
		ToFreePlay();
		Engine.Run(3f);
		// After 3 s of simulated play the label holds five samples of 60.00 fps. Each sample shows
		// its frame time, 1/60 = 0.0167, and the samples are joined by " | ".
		Assert.Equal(string.Join(" | ", System.Linq.Enumerable.Repeat("60.00 (0.0167) ", 5)), World.LabelText("lbl_hudfps"));
	}

	[Fact]
	public void TheCarDebuggerShowsATrafficCarsDetailByDistance()
	{
		World.Boot();
		ToFreePlay();
		CarDebugger cd = Object.FindObjectOfType<CarDebugger>();
		Assert.True(cd.objEnabled.activeSelf);
		Assert.True(cd.objSub.activeSelf);
		// the player 80 m behind it: the traffic car on, in low detail
		Vector3 behind = cd.transform.position - new Vector3(0f, 0f, 80f);
		World.PlayerCar.GetComponent<Rigidbody>().position = behind;
		World.PlayerCar.transform.position = behind;
		World.Run(30);
		Assert.True(cd.objEnabled.activeSelf);
		Assert.False(cd.objSub.activeSelf);
	}

	[Fact]
	public void TheDriverIsLeftOutOfTheGaragesPreviewAndDrivesInPlay()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		// The preview car is found under the turntable spawn point's parent. It should have no
		// "driver" child, while the car spawned for play should have one.
		Transform preview = GameObject.Find("named_turntable_spawnpoint").transform.parent.GetComponentInChildren<Motorcycle_Controller>().transform;
		Assert.Null(preview.Find("driver"));
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_play");
		World.Run(60);
		Assert.NotNull(World.PlayerCar.transform.Find("driver"));
	}

	[Fact]
	public void TheRetiredIntroClickAndAdvertPleaseOnlyLogTheirTodo()
	{
		List<string> log = Log();
		// Adding both components to one object and running a frame is enough for each to write its
		// own log line.
		new GameObject("intro", typeof(IntroClick), typeof(AdvertPlease));
		Engine.Frame();
		Assert.Contains("TODO: get rid of introclick", log);
		Assert.Contains("TODO: deprecate AdvertPlease", log);
	}
}
