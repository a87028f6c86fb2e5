/*
 * Runs the end-of-race or end-of-mission evaluation screen. popUp resets the timers and sprites,
 * shows the tutorial or normal panel, and loads the star states from the finished mission or race;
 * safePoppingUp then shows only the placard for the player's finishing position and places it at
 * the start marker. While the static doingRaceEval flag is set, safeUpdate calls doEval every
 * frame, which eases the placard toward the end marker and reveals each star once on a fixed timer
 * with a pass or fail sound. evalClose and evalRetry despawn the finished event and close the
 * menu, then either go to the garage or start the same event again.
 */
using UnityEngine;

public class Moo_Eval : MooMenu {

    /// <summary>
    /// Set in popUp; the static evalClose uses it to pop this menu down, so it stays null until the
    /// first popUp.
    /// </summary>
    public static Moo_Eval self;
	/// <summary>
	/// One placard per finishing position, indexed by the position of competitor 0, so it needs at
	/// least RaceManager.MAX_COMPETITORS entries.
	/// </summary>
	public GameObject[] img_eval_sources;
	public GameObject img_eval;
	public GameObject img_eval_start;
	public GameObject img_eval_end;
	private bool gotInitialPosition = false;
	public UILabel bonusText;
	/// <summary>
	/// Seconds since popUp; doEval compares it against fixed thresholds to decide which stars to
	/// reveal.
	/// </summary>
	private float evalTime;
	/// <summary>
	/// Guards for the four stars of this run; each is set when its reveal fires, so the sound and
	/// sprite change happen once per popUp.
	/// </summary>
	bool blippedStar1 = false;
	bool blippedStar2 = false;
	bool blippedStar3 = false;
	bool blippedStar4 = false;
	/// <summary>
	/// The same one-shot guards for the four all-time stars.
	/// </summary>
	bool blippedStar1a = false;
	bool blippedStar2a = false;
	bool blippedStar3a = false;
	bool blippedStar4a = false;
	/// <summary>
	/// Indexed [row][star] and filled in popUp; doEval reads row 2 as this run's result and ORs row
	/// 1 into it for the all-time stars.
	/// </summary>
	bool[][] recentStarVals;
	/// <summary>
	/// Each star has an on/off pair; on reveal exactly one of the pair is activated.
	/// </summary>
	public GameObject[] starSpritesOn, starSpritesOff;
	public GameObject[] alltimeOn, alltimeOff;

	/// <summary>
	/// Fraction of the remaining gap covered per second; at 2 and 60 fps each frame moves the
	/// placard about 3.3% of the way left.
	/// </summary>
	public float img_eval_speed = 2f;

	/// <summary>
	/// Counts popUp calls for the lifetime of the program.
	/// </summary>
	public static int startCount = 0;

	/// <summary>
	/// Copy of the tutorial flag taken in popUp before the flag is cleared; when true, panel 1 is
	/// shown and doEval reveals no stars.
	/// </summary>
	public bool wasFirstRace = false;
	public GameObject[] panels;
	public GameObject[] buttons;



	public static void show(){
		MooManager.show ("moo_eval");
		GoogleAnalytics.Instance.LogScreen ("Evaluation (Race/Mission finished)");
	}

	public static bool nextCloseGoesToGarage = false;

	/// <summary>
	/// Skipped until a race has finished; it activates only the placard at the player's position
	/// and snaps it to the start marker so doEval eases it from there.
	/// </summary>
	public override void safePoppingUp(){

		if (RaceManager.lastRace != null && !gotInitialPosition) {
			FrameTicker.fullUpdateFrames = 25;
			int pos = RaceManager.getPositionForCompetitor (0);
			for (int i = 0; i < RaceManager.MAX_COMPETITORS; i++) {
				if (i == pos) {
					img_eval = img_eval_sources [i];
					img_eval.SetActive (true);
				} else {
					img_eval_sources [i].SetActive (false);
				}
			}
			img_eval.transform.localPosition = img_eval_start.transform.localPosition;
			img_eval.transform.localEulerAngles = img_eval_start.transform.localEulerAngles;
			GetComponent<UIPanel> ().UpdateAnchors ();

		}
		// Base behaviour runs whether or not a placard was set up.
		base.safePoppingUp ();
	}
	public override void safeUpdate (){
		if (doingRaceEval) {
			doEval ();
		}

	}

	public void doEval(){
		// Exponential ease: with a 100-unit gap, speed 2 and deltaTime 0.02 the placard moves 4
		// units, leaving 96, so it approaches the end marker without landing on it exactly.
		img_eval.transform.localPosition += (img_eval_end.transform.localPosition - img_eval.transform.localPosition) * Time.deltaTime * img_eval_speed;
		// Angles ease component by component, using the raw numeric difference.
		img_eval.transform.localEulerAngles += (img_eval_end.transform.localEulerAngles - img_eval.transform.localEulerAngles) * Time.deltaTime * img_eval_speed;

		// Rewritten every frame; empty when no race has finished.
		bonusText.text = RaceManager.lastRace != null ? RaceHandler.stringForBonusType (RaceManager.lastRace.myBonusType) : string.Empty;

		evalTime += Time.deltaTime;

		// The tutorial run reveals no stars at all.
		if (!wasFirstRace) {
			// Reveals fire on the first frame past each threshold: 1.0, 1.25, 1.5 and 1.75 s for
			// this run, then 1.85, 1.95, 2.05 and 2.14 s for all-time; a long frame can fire
			// several in one frame, in this order.
			if (evalTime > 1f && !blippedStar1) {
				blippedStar1 = true;

				bool did_pass = recentStarVals [2] [0];
				GetComponent<AudioSource> ().Play ();
                // A passed star gets a higher pitch (1.1) and a failed one a lower pitch (0.9).
                GetComponent<AudioSource>().pitch = (did_pass ? 1.1f : 0.9f);

				starSpritesOn [0].SetActive (did_pass);
				starSpritesOff [0].SetActive (!did_pass);
				// Both sprites go to full alpha; only the one activated above is visible.
				starSpritesOn [0].GetComponent<UISprite> ().alpha = 1f;
				starSpritesOff [0].GetComponent<UISprite> ().alpha = 1f;


			}

			if (evalTime > 1.25f && !blippedStar2) {
				blippedStar2 = true;

				bool did_pass = recentStarVals [2] [1];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				starSpritesOn [1].SetActive (did_pass);
				starSpritesOff [1].SetActive (!did_pass);
				starSpritesOn [1].GetComponent<UISprite> ().alpha = 1f;
				starSpritesOff [1].GetComponent<UISprite> ().alpha = 1f;


			}
			if (evalTime > 1.5f && !blippedStar3) {
				blippedStar3 = true;

				bool did_pass = recentStarVals [2] [2];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				starSpritesOn [2].SetActive (did_pass);
				starSpritesOff [2].SetActive (!did_pass);
				starSpritesOn [2].GetComponent<UISprite> ().alpha = 1f;
				starSpritesOff [2].GetComponent<UISprite> ().alpha = 1f;


			}
			if (evalTime > 1.75f && !blippedStar4) {
				blippedStar4 = true;

				bool did_pass = recentStarVals [2] [3];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				starSpritesOn [3].SetActive (did_pass);
				starSpritesOff [3].SetActive (!did_pass);
				starSpritesOn [3].GetComponent<UISprite> ().alpha = 1f;
				starSpritesOff [3].GetComponent<UISprite> ().alpha = 1f;


			}





			if (evalTime > 1.85f && !blippedStar1a) {
				blippedStar1a = true;

				// An all-time star counts as earned if this run earned it or row 1 already holds
				// it.
				bool did_pass = recentStarVals [2] [0] || recentStarVals [1] [0];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				alltimeOn [0].SetActive (did_pass);
				alltimeOff [0].SetActive (!did_pass);
				alltimeOn [0].GetComponent<UISprite> ().alpha = 1f;
				alltimeOff [0].GetComponent<UISprite> ().alpha = 1f;


			}

			if (evalTime > 1.95f && !blippedStar2a) {
				blippedStar2a = true;

				bool did_pass = recentStarVals [2] [1] || recentStarVals [1] [1];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				alltimeOn [1].SetActive (did_pass);
				alltimeOff [1].SetActive (!did_pass);
				alltimeOn [1].GetComponent<UISprite> ().alpha = 1f;
				alltimeOff [1].GetComponent<UISprite> ().alpha = 1f;


			}
			if (evalTime > 2.05f && !blippedStar3a) {
				blippedStar3a = true;

				bool did_pass = recentStarVals [2] [2] || recentStarVals [1] [2];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				alltimeOn [2].SetActive (did_pass);
				alltimeOff [2].SetActive (!did_pass);
				alltimeOn [2].GetComponent<UISprite> ().alpha = 1f;
				alltimeOff [2].GetComponent<UISprite> ().alpha = 1f;


			}
			if (evalTime > 2.14f && !blippedStar4a) {
				blippedStar4a = true;

				bool did_pass = recentStarVals [2] [3] || recentStarVals [1] [3];
				GetComponent<AudioSource> ().Play ();
				GetComponent<AudioSource> ().pitch = (did_pass ? 1.1f : 0.9f);

				alltimeOn [3].SetActive (did_pass);
				alltimeOff [3].SetActive (!did_pass);
				alltimeOn [3].GetComponent<UISprite> ().alpha = 1f;
				alltimeOff [3].GetComponent<UISprite> ().alpha = 1f;


			}


		}

	}

	/// <summary>
	/// Activates only panels[inVal] and hides every other panel; an index outside the array hides
	/// them all.
	/// </summary>
	public void gotoPanel(int inVal){
		for (int i = 0; i < panels.Length; i++) {
			if (i != inVal) {
				panels [i].SetActive (false);
			} else {
				panels [i].SetActive (true);
			}
		}
	}

	/// <summary>
	/// The tutorial flag must be read before it is cleared below, because gotoPanel and doEval
	/// depend on the copy.
	/// </summary>
	public override void popUp(){
		foreach (GameObject button in buttons) {
			button.SetActive (true);
		}
		wasFirstRace = RaceManager.isTutorialRace; // You WERE but you AREN'T!
		RaceManager.isTutorialRace = false;

		// Panel 1 for the tutorial run, panel 0 otherwise.
		gotoPanel (wasFirstRace ? 1 : 0);
		startCount++;

		Instructor.flash (string.Empty, false, false);
		Instructor.flash (string.Empty, false, false);
		Instructor.flash (string.Empty, false, false);



		// The animation runs only when a race or mission is still current; otherwise safeUpdate
		// does nothing.
		doingRaceEval = (RaceManager.currentRace != null || MissionManager.currentMission != null);
		self = this;
		GameManager.Instance.hideAllPrefabs ();
		// Turns the sirens off through their toggle, but only if they are currently on.
		if (policeSirens.Instance != null
		    && policeSirens.Instance.moop_enabled) {
			policeSirens.Instance.ToggleSirens ();
		}
		StateManager.evalOpened ();

		// Resetting the clock and guards lets the star reveal replay on every popUp.
		evalTime = 0f;
		blippedStar1 = false;
		blippedStar2 = false;
		blippedStar3 = false;
		blippedStar4 = false;

		starSpritesOn [0].SetActive (false);
		starSpritesOn [1].SetActive (false);
		starSpritesOn [2].SetActive (false);
		starSpritesOn [3].SetActive (false);
		starSpritesOff [0].SetActive (false);
		starSpritesOff [1].SetActive (false);
		starSpritesOff [2].SetActive (false);
		starSpritesOff [3].SetActive (false);

		blippedStar1a = false;
		blippedStar2a = false;
		blippedStar3a = false;
		blippedStar4a = false;
		alltimeOn [0].SetActive (false);
		alltimeOff [0].SetActive (false);
		alltimeOn [1].SetActive (false);
		alltimeOff [1].SetActive (false);
		alltimeOn [2].SetActive (false);
		alltimeOff [2].SetActive (false);
		alltimeOn [3].SetActive (false);
		alltimeOff [3].SetActive (false);

		// Every star starts hidden at half alpha; doEval activates one sprite of each pair and
		// raises it to 1.
		float base_alpha = 0.5f;
		starSpritesOn [0].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOff [0].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOn [1].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOff [1].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOn [2].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOff [2].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOn [3].GetComponent<UISprite> ().alpha = base_alpha;
		starSpritesOff [3].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOn [0].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOff [0].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOn [1].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOff [1].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOn [2].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOff [2].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOn [3].GetComponent<UISprite> ().alpha = base_alpha;
		alltimeOff [3].GetComponent<UISprite> ().alpha = base_alpha;



		// Mission results take precedence over race results; if neither branch matches,
		// recentStarVals keeps its previous contents.
		if (MissionManager.lastMission != null) {
			recentStarVals = MissionManager.currentMission.getStarStates ();
			Debug.Log ("Mission mode = true");
		} else if (RaceManager.currentRace != null) {
			recentStarVals = RaceManager.currentRace.getStarStates ();
			Debug.Log ("Mission mode = false");
		}

		SoundHandler.playClip (SoundHandler.Sounds.woo);
		base.popUp ();


	}

	/// <summary>
	/// Re-anchors once the menu is fully shown, then starts loading an interstitial ad.
	/// </summary>
	public override void didPopUp ()
	{
		FrameTicker.fullUpdateFrames = 25;
		GetComponent<UIPanel> ().UpdateAnchors ();
		base.didPopUp ();
        AdHandler.loadInterstitial();
    }

	/// <summary>
	/// Despawns the last mission if there is one, otherwise the last race. It clears doingRaceEval
	/// before popping down so doEval stops, hides the HUD when returnToMenu is false, and always
	/// ends by going to the garage.
	/// </summary>
	public static void evalClose(bool returnToMenu = true){
		bool missionMode = MissionManager.lastMission != null;
		Debug.Log ("MissionMode? " + missionMode);
		if (missionMode) {
			MissionManager.lastMission.deSpawn ();
			// Logs an error when a close arrives while the evaluation is not running.
			if (!doingRaceEval) {
				Debug.LogError ("Mission starter recieved a press while no menu visible");
			}
		} else if (RaceManager.lastRace != null) {
			RaceManager.lastRace.deSpawn ();
		} else {
			Debug.Log ("Can't wipe last race");
		}
		doingRaceEval = false;
		if (self) {
			self.popDown (false);
		}
		StateManager.evalClosed ();
		if (!returnToMenu) {
			Screen_Manager.Instance.ShowHud (false);
		}

		Screen_Manager.Instance.GotoGarage (false);


	}

	/// <summary>
	/// Static so the static evalClose can clear it; popUp sets it and every close path clears it.
	/// </summary>
	public static bool doingRaceEval = false;

	public override void popDown (bool forced = false)
	{
		// Cleared before the base pop-down so doEval stops at once.
		doingRaceEval = false;
		base.popDown (forced);
	}
	public override void didPopDown (bool forced = false)
	{
		doingRaceEval = false;
		base.didPopDown (forced);
	}
	/// <summary>
	/// Matches the pressed button's name string.
	/// </summary>
	public override void buttonPressed (string inString)
	{
		if (inString == "btn_eval_retry") {
			evalRetry ();
		}
		if (inString == "btn_eval_close") {
			evalClose ();
		}


	}

	/// <summary>
	/// Despawns the finished event and closes the menu through self, then restarts: a mission
	/// through MissionManager.startMission, refreshing the MissionStarter UI if one exists, or a
	/// race by passing lastRace to startRace.
	/// </summary>
	public void evalRetry(){
		bool missionMode = MissionManager.lastMission != null;
		if (missionMode) {
			MissionManager.lastMission.deSpawn ();
			if (!doingRaceEval) {
				Debug.LogError ("Moo_Eval recieved a press while no menu visible");
			}
		} else {
			RaceManager.lastRace.deSpawn ();
		}
		self.popDown (false);
		StateManager.evalClosed ();
		if (missionMode) {
			MissionManager.startMission (MissionStarter.currentMisison, true);
			if (MissionStarter.self != null) {
				MissionStarter.self.refreshUIElements ();
				MissionStarter.self.showGO ();
			}
		} else {
			RaceManager.startRace (RaceManager.lastRace);
		}
		nextCloseGoesToGarage = false;

	}

}
