/*
 * Drives the racing HUD each frame. Update sets the panel alpha, keeps a per-second frame-count
 * label in lite mode, shows tutorial boost and drift hints, and swaps pause-menu and in-game
 * objects to follow FrameTicker.doingPause, then calls UpdateUI. UpdateUI decides whether the HUD
 * is hidden, then refreshes lap and position labels, rival markers, the boost fuel bar, online
 * match status and mission or free-roam labels, mostly writing a widget only when its state
 * differs. The static flash, stopFlashing and forceCheck helpers reach the single instance in
 * self, which Start assigns. Flashed messages scroll through three lines and hide when currentTime
 * counts down to zero.
 */
using UnityEngine;

public class Instructor : MonoBehaviour
{
	/// <summary>
	/// Score sum last written to the mission label; -1 forces the next comparison to differ, so a
	/// new mission's score line is written.
	/// </summary>
	public static float lastTotalScore = -1;

	/// <summary>
	/// While true, doFlash drops every message not passed with isUnlock, so the unlock notice stays
	/// on screen until Start clears it.
	/// </summary>
	public static bool showingUnlock;

	/// <summary>
	/// Assigned in Start; the static helpers do nothing with the instance while it is null.
	/// </summary>
	public static Instructor self;
	/// <summary>
	/// Seconds a flashed message stays visible; doFlash copies it into currentTime.
	/// </summary>
	float displayTime = 3.14f;

	/// <summary>
	/// pauseMenuStuff and inGameStuff are opposite sets swapped by showPauseMenuStuff and
	/// hidePauseMenuStuff; null entries are skipped.
	/// </summary>
	[Header("Hiding")]
	[Space(4)]
	public GameObject[] pauseMenuStuff;
	public GameObject[] inGameStuff;
	/// <summary>
	/// touchOnlyObjects are active exactly when accelerometer controls are off, tiltOnlyObjects
	/// exactly when they are on.
	/// </summary>
	public GameObject[] touchOnlyObjects;
	public GameObject[] tiltOnlyObjects;

	/// <summary>
	/// The fips label is only maintained in lite mode and is deactivated otherwise.
	/// </summary>
	[Header("FPS")]
	[Space(4)]
	public UILabel fips;
	/// <summary>
	/// lastFipsFrame counts frames in the current one-second window; lastFipsFrame1 to
	/// lastFipsFrame5 hold the five previous windows, oldest in 5.
	/// </summary>
	float lastFipsTime;
	int lastFipsFrame;
	int lastFipsFrame1;
	int lastFipsFrame2;
	int lastFipsFrame3;
	int lastFipsFrame4;
	int lastFipsFrame5;

	/// <summary>
	/// Mirrors the pause state last applied, so updateHideyStuff toggles objects only on a change;
	/// UpdateUI also hides the flash lines while it is true.
	/// </summary>
	bool showingPauseMenuStuff;
	/// <summary>
	/// Stores the vehicle id in Moo_Purchase.autoLoadCarID, then asks Screen_Manager for the
	/// "global_garage" screen.
	/// </summary>
	public void setCar(int inVal)
	{
		Debug.LogError("SETCAR IN INSTRUCTOR");
		Moo_Purchase.autoLoadCarID = inVal;
		Screen_Manager.Instance.buttonPressed("global_garage");
	}


	/// <summary>
	/// SetActive is called only where an object's state differs from the target.
	/// </summary>
	void showPauseMenuStuff()
	{
		showingPauseMenuStuff = true;

		foreach(GameObject g in pauseMenuStuff)
		{
			if(g != null)
			{
				if(!g.gameObject.activeSelf)
					g.gameObject.SetActive(true);
			}
		}

		foreach(GameObject g in inGameStuff)
		{
			if(g != null)
			{
				if(g.gameObject.activeSelf)
					g.gameObject.SetActive(false);
			}
		}
	}

	public void hidePauseMenuStuff()
	{
		showingPauseMenuStuff = false;

		foreach(GameObject g in pauseMenuStuff)
		{
			if(g != null)
			{
				if(g.gameObject.activeSelf)
					g.gameObject.SetActive(false);
			}
		}

		foreach(GameObject g in inGameStuff)
		{
			if(g != null)
			{
				if(!g.gameObject.activeSelf)
					g.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Called only from Update when no tutorial hint is running, so pause objects keep their state
	/// during hints.
	/// </summary>
	void updateHideyStuff()
	{
		if(FrameTicker.doingPause != showingPauseMenuStuff)
		{
			if(FrameTicker.doingPause)
			{
				showPauseMenuStuff();
			}
			else
			{
				hidePauseMenuStuff();
			}
		}
	}
	
	/// <summary>
	/// Only writes a log line; changes no state.
	/// </summary>
	public void hideyOnClick()
	{
		Debug.Log("remove hideyonclick");
	}
	
	public GameObject boostText_Touch;
	public GameObject boostText2_Touch;
	public GameObject driftText_Touch;
	public GameObject driftText2_Touch;
	
	/// <summary>
	/// Unscaled seconds since the last hint pulse; positive only after a pulse, which tells Update
	/// to hide the hints once when the examples end.
	/// </summary>
	float exampleCounter;

	public void Update()
	{
		// The whole panel goes transparent while the settings or net-eval screen is showing.
		float realParentPanelAlpha = 1;

		if(Moo_Settings.showing)
			realParentPanelAlpha = 0;
			
		if(Moo_NetEval.showing)
			realParentPanelAlpha = 0;
			
		if(parentPanel.alpha != realParentPanelAlpha)
			parentPanel.alpha = realParentPanelAlpha;

		if(GameManager.liteMode)
		{
			// Once a second passes, the label shows the current count and the five previous ones,
			// then the history shifts; the reset count is incremented at once, so this frame
			// counts toward the new window.
			if(Time.time > lastFipsTime + 1)
			{
				lastFipsTime = Time.time;

				fips.text = "FiPS"+lastFipsFrame+","+lastFipsFrame1+","+lastFipsFrame2+","+lastFipsFrame3+","+lastFipsFrame4+","+lastFipsFrame5;
				
				lastFipsFrame5 = lastFipsFrame4;
				lastFipsFrame4 = lastFipsFrame3;
				lastFipsFrame3 = lastFipsFrame2;
				lastFipsFrame2 = lastFipsFrame1;
				lastFipsFrame1 = lastFipsFrame;
				lastFipsFrame = 0;
			}
			
			lastFipsFrame++;
		}
		else
		{
			if(fips.gameObject.activeSelf)
				fips.gameObject.SetActive(false);
		}

		UpdateUI();

		// Each quarter second of unscaled time the active hints are set active again; counter
		// restarts at 0.001 rather than 0 so it stays positive.
		if(RaceManager.doingBoostExample ||RaceManager.doingBoostExample2 || RaceManager.doingDriftExample || RaceManager.doingDriftExample2)
		{
			exampleCounter += Time.unscaledDeltaTime;

			if(exampleCounter > .25f)
			{
				exampleCounter = 0.001f;
				
				if(RaceManager.doingBoostExample)
					showBoostHint();
				
				if(RaceManager.doingBoostExample2)
					showBoostHint2();

				if(RaceManager.doingDriftExample)
					showDriftHint();
				
				if(RaceManager.doingDriftExample2)
					showDriftHint2();
			}
		}
		else
		{
			// Runs once after hints were pulsed, then the counter is 0 and later frames skip it.
			if(exampleCounter > 0)
			{
				exampleCounter = 0;
						
				hideBoostHint();
				hideBoostHint2();
				hideDriftHint();
				hideDriftHint2();
			}
			
			updateHideyStuff();
		}
	}
	
	/// <summary>
	/// Each show/hide pair toggles one touch hint object, which must be assigned.
	/// </summary>
	public void showBoostHint()
	{
		boostText_Touch.gameObject.SetActive(true);
	}

	public void hideBoostHint()
	{
		boostText_Touch.gameObject.SetActive(false);
	}
	
	public void showBoostHint2()
	{
		boostText2_Touch.gameObject.SetActive(true);
	}

	public void hideBoostHint2()
	{
		boostText2_Touch.gameObject.SetActive(false);
	}
	

	public void showDriftHint()
	{
		driftText_Touch.gameObject.SetActive(true);
	}

	public void hideDriftHint()
	{
		driftText_Touch.gameObject.SetActive(false);
	}
	

	public void showDriftHint2()
	{
		driftText2_Touch.gameObject.SetActive(true);
	}

	public void hideDriftHint2()
	{
		driftText2_Touch.gameObject.SetActive(false);
	}

	/// <summary>
	/// Until this time the back fuel bar holds its fill at full alpha, marking fuel just spent.
	/// </summary>
	public float fuelConsumptionTime;

	/// <summary>
	/// Holds the back bar for one second from now.
	/// </summary>
	public void fuelConsumed(float inVal = 0.1f)
	{
		fuelConsumptionTime = Time.time + 1;
	}

	/// <summary>
	/// BG is the container that is shown, hidden and tilted; Real eases toward the fuel level; Back
	/// trails it after fuelConsumptionTime.
	/// </summary>
	public UISprite fuelSpriteBG;
	public UISprite fuelSpriteReal;
	public UISprite fuelSpriteBack;

	/// <summary>
	/// Seconds left for the flashed lines; 0 means no countdown is running.
	/// </summary>
	public float currentTime
	{
		get
		{
			return _currentTime;
		}
		set
		{
			_currentTime = value;
		}
	}
	public float _currentTime;
	
	/// <summary>
	/// line1 shows the newest message, line3 the oldest, faded by TT.alpha.
	/// </summary>
	[Header("Instructor Lines")]
	[Space(4)]
	public UILabel line1;
	public UILabel line2;
	public UILabel line3;
	
	/// <summary>
	/// Shared by lap and position, online status, mission time and free-roam counts; later writes
	/// in one UpdateUI call overwrite earlier ones.
	/// </summary>
	public UILabel lbl_LEFT;
	public UILabel lbl_RIGHT;
	
	/// <summary>
	/// Indexed by competitor slot, slot 0 being the player; UpdateUI indexes up to
	/// RaceManager.MAX_COMPETITORS - 1.
	/// </summary>
	[Header("Other Racers Marker Sprites")]
	[Space(4)]
	public UISprite[] markerSprites;
	public UIFollowTarget[] anchorSprites;
	public UISprite driftBG;

	private Vector3 lastPos = Vector3.zero;
	/// <summary>
	/// -1 means unknown, so the next reading counts as a change and the LAST LAP check skips the
	/// first reading.
	/// </summary>
	private float lastLap = -1;
	private float lastPlace = -1;

	private float lastServerTime = -1;	
	/// <summary>
	/// Copy of NetplayDispatcher.predictedServerMode after each UpdateUI.
	/// </summary>
	public int lastServerMode = -1;

	void Start()
	{
		self = this;
		firstFrame = true;
		// init true writes blank lines without activating them or starting a countdown; it runs
		// before showingUnlock is reset, so a still-set flag skips it.
		doFlash(string.Empty, true, false);
		showingUnlock = false;
	}

	/// <summary>
	/// Lets the mission branch record lastPos even while the clock is paused.
	/// </summary>
	private bool firstFrame;
	/// <summary>
	/// Sets forceTick and runs UpdateUI immediately so labels refresh without waiting for a frame.
	/// </summary>
	public static void forceCheck()
	{
		if(self != null)
		{
			forceTick = true;
			self.UpdateUI();
		}
	}

	public void Awake()
	{
		// forceTick stays set even when self is not yet assigned, so the first UpdateUI does a
		// full refresh.
		forceTick = true;
		forceCheck();
	}

	public void OnEnable()
	{
		// Fuel container stays hidden until UpdateUI decides to show it.
		fuelSpriteBG.gameObject.SetActive(false);
		updateTouchObjs();
		forceTick = true;
		forceCheck();
	}

	int lastNosCount;

	public void updateTouchObjs()
	{
		if(touchOnlyObjects != null && touchOnlyObjects.Length > 0)
		{
			for(int i = 0; i < touchOnlyObjects.Length; i++)
			{
				if(touchOnlyObjects[i] != null)
				{
					bool realVal = !CarMain.accelerometerControls;
				
					if(touchOnlyObjects[i].activeSelf != realVal)
						touchOnlyObjects[i].SetActive(realVal);
				}
			}
		}
		
		if(tiltOnlyObjects != null && tiltOnlyObjects.Length > 0)
		{
			for(int i = 0; i < tiltOnlyObjects.Length; i++)
			{
				if(tiltOnlyObjects[i] != null)
				{
					bool realVal = CarMain.accelerometerControls;
				
					if(tiltOnlyObjects[i].activeSelf != realVal)
						tiltOnlyObjects[i].SetActive(realVal);
				}
			}
		}
	}
	
	int updateUICount;
	
	/// <summary>
	/// Set by flashes, countdown end and forceCheck; UpdateUI turns it into doForceOut and clears
	/// it.
	/// </summary>
	public static bool forceTick;

	public UIPanel parentPanel;
	/// <summary>
	/// Previous hide decision; a change forces a full label refresh.
	/// </summary>
	bool lastDoHide;

	public void UpdateUI()
	{
		updateUICount++;
		// Any one condition below hides the HUD: screenshot mode, mission intro, finished race, no
		// player vehicle, settings, tutorial, time effects or cinematic.
		bool doHideStuff = false;

		if(ClearSettings.inScreenieMode)
		{
			doHideStuff = true;
		}
		
		if(Moo_MissionStart.doingIntro)
		{
			doHideStuff = true;
		}
		
		if(RaceManager.lastRace != null && !RaceManager.midRace)
		{
			doHideStuff = true;
		}
		
		if(Motorcycle_Controller.playerCar == null)
		{
			doHideStuff = true;
		}
		if(Moo_Settings.showing)
		{
			doHideStuff = true;
		}
		if(FrameTicker.doingTutorial)
		{
			doHideStuff = true;
		}
		
		if(RaceManager.doingTutorialEffect)
		{
			doHideStuff = true;
		}
		
		if(Motorcycle_Controller.playerCar != null)
		{
			if(Motorcycle_Controller.playerCar.doingTimeeffects)
			{
				doHideStuff = true;
			}
			
			if(Motorcycle_Controller.playerCar.doingCinematic)
			{
				doHideStuff = true;
			}
		}

		// Makes the free-roam labels rewrite once settings close.
		if(Moo_Settings.showing)
			doneNosLabel = false;

		bool tickTime = false;
		
		// Example: currentTime 0.02 with a 0.033 s frame reaches -0.013, so tickTime is set and
		// the time clamps to 0.
		if(currentTime > 0)
		{
			currentTime -= Time.unscaledDeltaTime;
			
			if(currentTime <= 0)
			{
				tickTime = true;
				currentTime = 0;
			}
		}

		// Flash lines are also hidden every frame during race eval, tutorial effects or the pause
		// menu.
		if(Moo_Eval.doingRaceEval || RaceManager.doingTutorialEffect || showingPauseMenuStuff)
		{
			tickTime = true;
		}
		
		if(tickTime)
		{
			if(line1.gameObject.activeSelf)
				line1.gameObject.SetActive(false);
			if(line2.gameObject.activeSelf)
				line2.gameObject.SetActive(false);
			if(line3.gameObject.activeSelf)
				line3.gameObject.SetActive(false);
				
			// Read and cleared a few lines below in this same call, so labels are rewritten this
			// frame.
			forceTick = true;
		}
		
		// Rival anchors are disabled when hidden; slot 0 is the player and skipped.
		if(doHideStuff && RaceManager.lastRace != null)
		{
			for(int i = 1; i < RaceManager.MAX_COMPETITORS; i++)
			{
				if(anchorSprites[i] == null)
					continue;
					
				if(anchorSprites[i].enabled)
					anchorSprites[i].enabled = false;
			}
		}
		
		if(!doHideStuff)
		{
			updateTouchObjs();
		}

		bool doForceOut = (lastDoHide != doHideStuff) || forceTick;
		
		forceTick = false;
		lastDoHide = doHideStuff;
			
		Vector3 curPos = Vector3.zero;

		if(Motorcycle_Controller.playerCar == null)
		{
			Debug.LogError("HUD enabled with no player vehicle...");
		}
		else
		{
			curPos = Motorcycle_Controller.playerCar.transform.position;
			// Seeds lastPos with the first known position instead of the origin.
			if(lastPos == Vector3.zero)
				lastPos = curPos;
		}

		if(RaceManager.midRace || doForceOut)
		{
			if(RaceManager.lastRace != null)
			{
				if(Motorcycle_Controller.playerCar != null 
				   && Motorcycle_Controller.playerCar.competitor != null)
				{
					Competitor playerComp = Motorcycle_Controller.playerCar.competitor;
					
					int curLap = playerComp.currentLap;
					// Zero-based place of the player's slot, shown plus one.
					int curPlace = RaceManager.getPositionForCompetitor(0);
					
					if(curLap != lastLap || doForceOut)
					{
						// Example: currentLap 0 shows "LAP 1/" plus MAX_LAPS; the value never
						// exceeds MAX_LAPS.
						int adjustedLap = curLap + 1;
						
						if(adjustedLap > RaceManager.MAX_LAPS)
							adjustedLap = RaceManager.MAX_LAPS;
						
						// Fires once, on the frame the lap changes to 2; the two blank flashes
						// scroll older messages out so LAST LAP! stands alone.
						if(curLap != lastLap && curLap == 2 && lastLap != -1)
						{
							Debug.Log("lastlap");
							flash(" ", false, false);
							flash(" ", false, false);
							flash(TT.red("LAST LAP!"));
							adjustedLap = RaceManager.MAX_LAPS;
						}
						
						if(Moo_MissionStart.doingIntro)
						{
							lbl_RIGHT.text = string.Empty;
							// Storing -1 makes the label rewrite as soon as the intro ends.
							curLap = -1;
						}
						else
						{
							if(RaceManager.isTutorialRace)
							{
								lbl_RIGHT.text = "LAP 1/1";
							}
							else
							{
								lbl_RIGHT.text = "LAP " + adjustedLap + "/" + RaceManager.MAX_LAPS;
							}
						}
						if(lbl_RIGHT.gameObject.activeSelf != !doHideStuff)
							lbl_RIGHT.gameObject.SetActive(!doHideStuff);
					}
					
					lastLap = curLap;

					if(curPlace != lastPlace || doForceOut)
					{
						int adjustedPlace = curPlace + 1;
						
						if(Moo_MissionStart.doingIntro)
						{
							lbl_LEFT.text = string.Empty;
							curPlace = -1;
						}
						else
						{
							if(RaceManager.isTutorialRace)
							{
								lbl_LEFT.text = "POS 1/1";
							}
							else
							{
								lbl_LEFT.text = "POS " + adjustedPlace + "/" + RaceManager.MAX_COMPETITORS;
							}
						}
						if(lbl_LEFT.gameObject.activeSelf != !doHideStuff)
							lbl_LEFT.gameObject.SetActive(!doHideStuff);
					}
					
					lastPlace = curPlace;
					
					// Markers only consider rivals between 4 and 400 distance units away.
					const float racerDisplayMin = 4f;
					const float racerDisplayMax = 400;
					
					if(anchorSprites[0].gameObject.activeSelf)
						anchorSprites[0].gameObject.SetActive(false);
					
					for(int i = 1; i < RaceManager.MAX_COMPETITORS; i++)
					{
						if(markerSprites[i] == null)
							continue;
						
						if(anchorSprites[i] == null)
							continue;
						
						bool doAnimate = false;
						
						if(playerComp.cachedVehicleDistances[i] > racerDisplayMin && playerComp.cachedVehicleDistances[i] < racerDisplayMax)
						{
							// A rival beyond 0.3 in angle gets showTime 1; otherwise showTime
							// halves each refresh (1, 0.5, 0.25), fading and shrinking the marker;
							// out of range it is left unchanged.
							if(Mathf.Abs(playerComp.cachedVehicleAngles[i]) > 0.3f)
							{
								doAnimate = true;
								anchorSprites[i].showTime = 1;
							}
							else
							{
								doAnimate = false;
								anchorSprites[i].showTime *= 0.5f;
							}
							
						}

						bool showMarker = !doHideStuff && !RaceManager.isTutorialRace && (doAnimate || anchorSprites[i].showTime > 0) && Motorcycle_Controller.playerCar.competitor.doShowMarkers;
							
						if(markerSprites[i].enabled != showMarker)
						{
							markerSprites[i].enabled = showMarker;
						}
						
						if(markerSprites[i].gameObject.activeSelf != showMarker)
						{
							markerSprites[i].gameObject.SetActive(showMarker);
						}
						
						if(anchorSprites[i].enabled != showMarker)
						{
							anchorSprites[i].enabled = showMarker;
						}
						
						if(showMarker)
						{
							// Marker alpha and scale both equal showTime clamped to 0..1.
							float realA = Mathf.Clamp01(anchorSprites[i].showTime);
							
							markerSprites[i].alpha = realA;
							markerSprites[i].transform.localScale = Vector3.one * realA;
							
							// The anchor is bound to the rival's transform only the first time it
							// shows, then XStart runs.
							if(anchorSprites[i].target == null)
							{
								anchorSprites[i].target = playerComp.cachedVehicleTransforms[i];
								anchorSprites[i].XStart();
							}
						}
					}
				}
				else
				{
					// Resetting to -1 makes the labels rewrite when a competitor appears.
					lastLap = -1;
					lastPlace = -1;
				}
			}
		}
		
		// The fuel bar updates mid-race or outside races, and needs a player vehicle.
		bool doNosStuff = true;
		if(RaceManager.lastRace != null && !RaceManager.midRace)
		{
			doNosStuff = false;
		}
		if(Motorcycle_Controller.playerCar == null)
		{
			doNosStuff = false;
		}

		if(doNosStuff)
		{
			// Maps fuel into 0.1..1 so the bar never looks empty: 0 gives 0.1, 0.5 gives 0.55.
			float boostFuel = Motorcycle_Controller.playerCar.boostFuel * 0.9f + 0.1f;

			float curReal = fuelSpriteReal.fillAmount;
			float curBack = fuelSpriteBack.fillAmount;

			// Closes the gap by a fraction equal to elapsed unscaled seconds, about a sixtieth per
			// frame at 60 fps.
			curReal += (boostFuel - curReal) * Time.unscaledDeltaTime;
			
			if(Time.time > fuelConsumptionTime)
			{
				curBack += (boostFuel - curBack) * Time.unscaledDeltaTime;

				float currentAlpha = fuelSpriteBack.alpha;
				float realAlpha = 0;
				currentAlpha += (realAlpha - currentAlpha) * Time.unscaledDeltaTime;
				
				if(fuelSpriteBack.alpha != currentAlpha)
					fuelSpriteBack.alpha = currentAlpha;
			}
			else
			{
				if(fuelSpriteBack.alpha != 1)
					fuelSpriteBack.alpha = 1;
			}

			if(!fuelSpriteBG.gameObject.activeSelf)
				fuelSpriteBG.gameObject.SetActive(true);

			if(fuelSpriteReal.fillAmount != curReal)
				fuelSpriteReal.fillAmount = curReal;
				
			if(fuelSpriteBack.fillAmount != curBack)
				fuelSpriteBack.fillAmount = curBack;

			// Rotates the container by weightedXPos times 30 degrees around z.
			if(CarMain.accelerometerControls && TiltQuat.self != null)
			{
				fuelSpriteBG.transform.localEulerAngles = new Vector3(0, 0, TiltQuat.self.weightedXPos * 30);
			}
				
			// The final state is !doHideStuff even after the activation above.
			if(fuelSpriteBG.gameObject.activeSelf != !doHideStuff)
				fuelSpriteBG.gameObject.SetActive(!doHideStuff);
		}
		
		float serverTime = -1;

		// Online status overwrites both labels, in priority order: spectator wait, finished,
		// countdown, buffer, playable, else starting.
		if(NetplayManager.onlineMode)
		{
			// Compares modes numerically, so any mode at or past MODE_PLAYINGBUFFER counts as
			// finished.
			bool didFinish = NetplayDispatcher.predictedServerMode >= NetplayDispatcher.MODE_PLAYINGBUFFER;
		
			// modeTimeLeft is scaled by 0.001 before formatting.
			serverTime = NetplayDispatcher.modeTimeLeft * 0.001f;
			
			if(Game_Race.playing && !Game_Race.playerIsInTheCurrentRace)
			{
				lbl_LEFT.text = TT.green("Wait: ");
				lbl_RIGHT.text = TT.green(TT.formatTime(serverTime));
			}
			else if(didFinish)
			{
				lbl_LEFT.text = TT.green("Game");
				lbl_RIGHT.text = TT.green("Finished!");
			}
			else if(NetplayDispatcher.inCountdownMode)
			{
				lbl_LEFT.text = TT.green("Ready!");
				lbl_RIGHT.text = TT.green("Wait!");
			}
			else if(NetplayDispatcher.inBufferMode)
			{
				if(Game_Race.active)
				{
					lbl_LEFT.text = TT.green("Get");
					lbl_RIGHT.text = TT.green("Ready");
				}
				else if(Game_Scavenge.active)
				{
					lbl_LEFT.text = TT.green("Collect [");
					lbl_RIGHT.text = TT.green("] Packages!");
				}
				else
				{
					lbl_LEFT.text = TT.green("Free ");
					lbl_RIGHT.text = TT.green(" Play!");
				}
			}
			else if(NetplayDispatcher.inPlayableMode)
			{
				if(Game_Race.active)
				{
					lbl_LEFT.text = TT.green("Race #")+NetplayDispatcher.predictedGameNumber;
					lbl_RIGHT.text = TT.green(TT.formatTime(serverTime));
				}
				else if(Game_Scavenge.active)
				{
					lbl_LEFT.text = TT.green("Game #")+NetplayDispatcher.predictedGameNumber;
					lbl_RIGHT.text = TT.green(TT.formatTime(serverTime));
				}
				else
				{
					lbl_LEFT.text = TT.green("Game #")+NetplayDispatcher.predictedGameNumber;
					lbl_RIGHT.text = TT.green("Freeplay");
			
					// Freeplay shows the clock only in its last 10 seconds.
					if(serverTime < 10)
					{
						lbl_RIGHT.text = TT.green(TT.formatTime(serverTime));
					}
				}
			}
			else
			{
				lbl_LEFT.text = "Starting";
				lbl_RIGHT.text = "Game";
			}
		}
		
		lastServerTime = serverTime;
		lastServerMode = NetplayDispatcher.predictedServerMode;
		
		if(MissionManager.midMission || doForceOut)
		{
			// Mission and free-roam labels apply only offline and outside a race.
			if(RaceManager.currentRace == null && !NetplayManager.onlineMode)
			{
				if(MissionManager.lastMission != null)
				{
					float preTime = 0;
					
					// During race eval the mission's pre-finish time is shown instead of time
					// left.
					if(Moo_Eval.doingRaceEval)
					{
						preTime = MissionManager.lastMission.preFinishTime();
					}
					else
					{
						preTime = MissionManager.lastMission.getTimeLeft();
					}
					
					string timeStringToShow = "Time: ";
					
					string timeStringToShowReal = TT.formatTime(preTime);
					
					// Example: 12 seconds left is above 10 but not 20, so it is green.
					if(preTime > 20)
						timeStringToShow += TT.blue(timeStringToShowReal);
					else if(preTime > 10)
						timeStringToShow += TT.green(timeStringToShowReal);
					else if(preTime > 5)
						timeStringToShow += TT.yellow(timeStringToShowReal);
					else
						timeStringToShow += TT.red(timeStringToShowReal);
					
					lbl_LEFT.text = timeStringToShow;
					
					if(!lbl_LEFT.gameObject.activeSelf)
						lbl_LEFT.gameObject.SetActive(true);
				}
				
				int completeMissions = MissionManager.numCompleteMissions;

				// Free roam shows distance on the left and collectables on the right.
				if(MissionManager.currentMission == null && RaceManager.currentRace == null)
				{
					int collMax = CollectableManager.getMaxCache(0);
					int collCol = CollectableManager.getCollCache(0);
					
					// Reset so a mission started later rewrites its score line.
					lastTotalScore = -1;
					
					// Example: stat_distance 12345.6 floors to 12345, passed as 12.345 to
					// TT.newFormatDistance.
					float dist = Mathf.FloorToInt(CheevieManager.stat_distance);							
					string distString = TT.white(TT.newFormatDistance(dist / 1000f) + " km" );		
				
					// Rewrites on a count or distance change, a forced refresh, pending
					// collectable changes, or when not yet written.
					if(		collCol != lastNosCount
					   || (lbl_LEFT.text != distString)
                       || doneNosLabel == false
					   || doForceOut
					   || !doneNosLabel
					   || CollectableManager.doProcessChanges
					   )
					{
						if(lbl_RIGHT != null)
						{
							if(!lbl_RIGHT.gameObject.activeSelf)
								lbl_RIGHT.gameObject.SetActive(true);
						
							lbl_RIGHT.text = collCol + string.Empty + TT.blue("/") + collMax + string.Empty;
						}
						
						if(lbl_LEFT != null)
						{
							if(!lbl_LEFT.gameObject.activeSelf)
								lbl_LEFT.gameObject.SetActive(true);

							lbl_LEFT.text = distString;
						}						
					}
					// Later frames then rewrite only on a change.
					doneNosLabel = true;
				}
				
				// Score missions show player and enemy counts out of pickup_locations.Length,
				// rewritten when their sum changes; the label is activated only when
				// Screen_Manager.currentlyStunt.
				if(MissionManager.currentMission != null && !MissionManager.currentMission.chaseMode)
				{
					int totalScore = MissionManager.currentMission.playerScore + MissionManager.currentMission.enemyScore;
					
					if(totalScore != lastTotalScore)
					{
						int count = MissionManager.currentMission.pickup_locations.Length;
						lbl_RIGHT.text = string.Empty + TT.realBlue("YOU: ") + MissionManager.currentMission.playerScore + TT.blue("/") + count +"\n" + MissionHandler.otherTeamName + TT.red(": ") + MissionManager.currentMission.enemyScore + TT.blue("/") + count + "";
					
						if(!lbl_RIGHT.gameObject.activeSelf && Screen_Manager.currentlyStunt)
							lbl_RIGHT.gameObject.SetActive(true);
					}
						
					lastTotalScore = totalScore;
					// Lets the free-roam labels rewrite once the mission ends.
					doneNosLabel = false;
				}
				
				// lastPos follows the player only while the mission clock runs, or on firstFrame.
				bool pauseClock = Moo_Eval.doingRaceEval || Moo_MissionStart.doingIntro || !StateManager.shouldThingsTick;
				
				if(firstFrame || !pauseClock)
				{
					lastPos = curPos;
				}
			}
		}
	}


    /// <summary>
    /// True once the free-roam labels are written; cleared by settings and score missions.
    /// </summary>
    bool doneNosLabel;

	/// <summary>
	/// Cleared by every flash call.
	/// </summary>
	public static bool lastWasFinishedMessage;

	/// <summary>
	/// Selects the car when unlocked or continueAnyway, shows the HUD, logs the choice and delays
	/// an interstitial; otherwise flashes LOCKED!.
	/// </summary>
	public static void tryCar(int inCar, bool continueAnyway = false)
	{
		if(VehicleManager.isVehicleUnlocked(inCar) || continueAnyway)
		{
			VehicleManager.selectedVehicle = inCar;
			Screen_Manager.Instance.ShowHud(true);
			GoogleAnalytics.Instance.LogEvent("Vechile:", "Player chose car " + inCar);
			GameManager.Instance.delayInterstitial();
		}
		else
		{
			if(self != null)
				self.currentTime = 0f;
			
			GoogleAnalytics.Instance.LogEvent("Vechile:", "Player chose LOCKED car " + inCar);
			
			// The blank flash leaves LOCKED! on line1 with an empty line beneath it.
			flash(string.Empty, false);
			flash(TT.red("LOCKED!"), false);
		}
	}

    /// <summary>
    /// Shortens the countdown to 0.28 s so the lines hide shortly after.
    /// </summary>
    public static void stopFlashing()
    {
        if (self == null)
            return;

        self.currentTime = 0.28f;
		forceTick = true;
    }

    /// <summary>
    /// string1 is the newest message, string3 the oldest.
    /// </summary>
    string string1 = string.Empty;
    string string2 = string.Empty;
    string string3 = string.Empty;
	
	/// <summary>
	/// Sets showingUnlock first, so the three isUnlock flashes pass and later ordinary flashes are
	/// dropped.
	/// </summary>
	private void flashUnlock(int inVal)
	{
		showingUnlock = true;
		
		flash(string.Empty, false, true);
		flash(TT.white("Vehicle unlocked!"), false, true);
		flash(TT.blue("Tap")+TT.white(" to play!"), false, true);
	}
    
	public void doFlash(string inString, bool init = false, bool isUnlock = false)
    {
		if(showingUnlock && !isUnlock)
			return;
		
        // Scrolls down one line: the old second line is faded into the third, and the new text
        // becomes the first.
        string3 = TT.alpha(string2);
        string2 = string1;
        string1 = inString;

        line1.text = string1;
        line2.text = string2;
        line3.text = string3;  

        // init true only writes the text, leaving visibility and the countdown alone.
        if (init == false)
        {
            line1.gameObject.SetActive(true);
            line2.gameObject.SetActive(true);
            line3.gameObject.SetActive(true);
        }

		forceTick = true;
		// Sets FrameTicker.fullUpdateFrames to 20 on each flash.
		FrameTicker.fullUpdateFrames = 20;
		
        if (init == false)
        {
            currentTime = displayTime;
        }
    }

	 public static void flash(string inString, bool init = false, bool isUnlock = false)
    {
        if (self != null)
        {
            self.doFlash(inString,init,isUnlock);
        }
		// Cleared even when no instance exists.
		lastWasFinishedMessage = false;
    }
}
