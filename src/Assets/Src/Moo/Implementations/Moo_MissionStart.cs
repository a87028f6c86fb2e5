/*
 * Intro screen shown before a mission or race. popUp resets the shared static step flags, records
 * the pop-up time, builds the title and puts the current race or mission into its intro state.
 * Each frame, safeUpdate blinks a text, types out the description and runs a schedule timed from
 * poppedUpTime: HUD at 1.8 s, "3" at 2 s, camera switch at 2.5 s, "2" at 3 s, "1" at 4 s, GO at 5
 * s, and at 5.5 s it calls buttonPressed("btn_play"). That call closes the menu and moves the race
 * or mission into play. didPopUp pushes the whole schedule back 3 s when an interstitial is ready.
 */
using UnityEngine;

public class Moo_MissionStart : MooMenu {
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UIWidget walkie_start, walkie_end, walkie_ingame;
	/// <summary>
	/// Zero point for every scheduled step; -1 until popUp sets it.
	/// </summary>
	float poppedUpTime = -1f;
	/// <summary>
	/// Used as a timer that builds up frame time and resets every half second.
	/// </summary>
	public float blinkSpeed = 0f;
	public GameObject blinkText;
	private UIWidget blinkWidget;

	public float walkieSpeed = 0.5f;

	public static void show(){
		MooManager.show ("moo_missionstart");
		GoogleAnalytics.Instance.LogScreen ("Mission Menu");
	}

	public override void safeStart(){
		blinkWidget = blinkText.GetComponent<UIWidget>();

	}

	/// <summary>
	/// Typewriter state; charsCopied is reset to 0 in popUp.
	/// </summary>
	float lastUpdateTime;
	int charsCopied;
	public float minUpdateTime = 0.05f;
	public override void safeUpdate (){

		FrameTicker.fullUpdateFrames = 25;
		blinkSpeed += Time.deltaTime;
		if (blinkSpeed > 0.5f) {
			blinkSpeed = 0f;
			// Alpha alternates between 1 and 0.00001 every 0.5 s.
			blinkWidget.alpha = blinkWidget.alpha<0.5f  ? 1f : 0.00001f;
		}
		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.refreshStart ();

		}
		if (MissionManager.currentMission != null) {
			// Shows the first charsCopied characters once per minUpdateTime; for "GO!" the label
			// shows "", "G", "GO", "GO!", and it stops once charsCopied reaches 4.
			if (charsCopied <= MissionManager.currentMission.missionText.Length && Time.time > lastUpdateTime + minUpdateTime) {
				string typedText = string.Empty;
				for (int i = 0; i < charsCopied; i++) {	
					typedText += MissionManager.currentMission.missionText [i];
				}

				descriptionLabel.text = typedText;
				charsCopied++;
				lastUpdateTime = Time.time;
			}

			// Each step fires once per popUp, guarded by its static flag and timed from
			// poppedUpTime.
			if (!race_doneX && Time.time > poppedUpTime + 1.8f) {
				race_doneX = true;
				Screen_Manager.Instance.ShowHud (true);
			}

			if (!race_done3 && Time.time > poppedUpTime + 2f) {
				race_done3 = true;
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (TT.red ("3"), false, false);
			}
			if (!race_camSwitch && Time.time > poppedUpTime + 2.5f) {
				race_camSwitch = true;
				Motorcycle_Controller.playerCar.sendToCamera (false);
			}
			if (!race_done2 && Time.time > poppedUpTime + 3f) {
				race_done2 = true;
				Instructor.flash (TT.red ("2"), false, false);
			}
			if (!race_done1 && Time.time > poppedUpTime + 4f) {
				race_done1 = true;
				Instructor.flash (TT.red ("1"), false, false);
			}
			if (!race_doneGo && Time.time > poppedUpTime + 5f) {
				race_doneGo = true;
				Instructor.flash (" ", false, false);
				Instructor.flash (" ", false, false);
				Instructor.flash ("GO", false, false);
			}
			if (!race_transferred && Time.time > poppedUpTime + 5.5f) {
				race_transferred = true;
				Instructor.flash (" ", false, false);
				Instructor.flash (" ", false, false);
				buttonPressed ("btn_play");
			}
		}
			
		// Same schedule for races; the flags are shared, so if both branches ran, each step would
		// still fire only once.
		if (RaceManager.currentRace != null) {
			RaceManager.currentRace.refreshStart ();
		}
		if (RaceManager.currentRace != null) {
			if (charsCopied <= RaceManager.currentRace.raceDescription.Length && Time.time > lastUpdateTime + minUpdateTime) {
				// Star legend, replaced by a no-stars line for the tutorial race.
				string stringPrefix = ":star::star::star: - Finish [ffff60]Top 3[-]";
				stringPrefix += "\n:star: - "+RaceHandler.miniStringForBonusType(RaceManager.currentRace.myBonusType);
				if (RaceManager.isTutorialRace) {
					stringPrefix = ":nostar: No stars here! Strap in, driver.";
				}

				string typedText = string.Empty;
				for (int i = 0; i < charsCopied; i++) {
					if (i < stringPrefix.Length) {
						typedText += stringPrefix [i];
					}
				}

                descriptionLabel.text = stringPrefix;
				charsCopied++;
				lastUpdateTime = Time.time;
			}
			if (!race_doneX && Time.time > poppedUpTime + 1.8f) {
				race_doneX = true;
				Screen_Manager.Instance.ShowHud (true);
			}

			if (!race_done3 && Time.time > poppedUpTime + 2f) {
				race_done3 = true;
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (TT.red ("3"), false, false);
			}
			if (!race_camSwitch && Time.time > poppedUpTime + 2.5f) {
				race_camSwitch = true;
				Motorcycle_Controller.playerCar.sendToCamera (false);
			}
			if (!race_done2 && Time.time > poppedUpTime + 3f) {
				race_done2 = true;
				Instructor.flash (TT.red ("2"), false, false);
			}
			if (!race_done1 && Time.time > poppedUpTime + 4f) {
				race_done1 = true;
				Instructor.flash (TT.red ("1"), false, false);
			}
			if (!race_doneGo && Time.time > poppedUpTime + 5f) {
				race_doneGo = true;
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (string.Empty, false, false);
				Instructor.flash ("GO", false, false);
			}
			if (!race_transferred && Time.time > poppedUpTime + 5.5f) {
				race_transferred = true;
				Instructor.flash (string.Empty, false, false);
				Instructor.flash (string.Empty, false, false);
				buttonPressed ("btn_play");
			}
		}



	}

	/// <summary>
	/// Static step flags shared by both branches; popUp resets them all.
	/// </summary>
	public static bool race_doneX = false;
	public static bool race_done3 = false;
	public static bool race_done2 = false;
	public static bool race_done1 = false;
	public static bool race_doneGo = false;
	public static bool race_camSwitch = false;
	public static bool race_transferred = false;
	/// <summary>
	/// True from popUp until popDown or didPopDown.
	/// </summary>
	public static bool doingIntro = false;
	public override void safePoppingUp(){
		FrameTicker.fullUpdateFrames = 25;
	}
	public override void popUp (){
		doingIntro = true;
		race_done1 = false;
		race_done2 = false;
		race_done3 = false;
		race_doneX = false;
		race_doneGo = false;
		race_camSwitch = false;
		race_transferred = false;
		poppedUpTime = Time.time;
		string title = string.Empty;
		if (MissionManager.currentMission != null) {
			// Zero-pads to two digits: missionNumber 0 gives "01" and 11 gives "12"; three digits
			// stay unchanged.
			title += (MissionManager.currentMission.missionNumber + 1);
			if (title.Length == 1) {
				title = "0" + title;
			}
			titleLabel.text = "[ffff88]" + title + "[-] : " + MissionManager.currentMission.missionTitle + "!";

		} else if (RaceManager.currentRace != null) {
			if (RaceManager.isTutorialRace) {
				titleLabel.text = "[ffff88] Quick Tutorial [-]";
			} else {
				title += (RaceManager.currentRace.raceNumber + 1);
				if (title.Length == 1) {
					title = "0" + title;
				}
				titleLabel.text = "[ffff88]" + title + "[-] : " + RaceManager.currentRace.raceTitle + "!";
			}
		} else {
			titleLabel.text = "Loading...";
		}

		charsCopied = 0;

		descriptionLabel.text = "...";

		// All three walkie widgets go transparent, and the in-game one is placed on the start
		// marker.
		walkie_start.alpha=0f;
		walkie_end.alpha=0f;
		walkie_ingame.alpha=0f;
		walkie_ingame.transform.localPosition=walkie_start.transform.localPosition;
		walkie_ingame.transform.localEulerAngles=walkie_start.transform.localEulerAngles;

		StateManager.evalIntroOpened ();

		if (RaceManager.currentRace != null) {
			RaceManager.currentRace.myState = RaceHandler.RaceState.INTRO;
		}

		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.currentState = MissionHandler.MissionState.state_intro;
		}

		base.popUp ();
	}

	public override void didPopUp ()
	{
		// When an ad is ready it is forced and the schedule moves 3 s later, so GO comes at 8 s
		// instead of 5 s.
		if (AdHandler.isInterstitialReady) {
			GameManager.Instance.forceInterstitial (false);
			poppedUpTime += 3;
		}
		base.didPopUp ();
	}

	public override void popDown (bool forced = false)
	{
		doingIntro = false;
		base.popDown (forced);

	}
	public override void didPopDown (bool forced = false)
	{
		doingIntro = false;
		base.didPopDown (forced);
	}
	public override void buttonPressed (string inString)
	{
		// Closes the menu and moves a mission to state_get_contraband and a race to PLAYING.
		if (inString == "btn_play") {
			popDown (false);
			if (MissionManager.currentMission != null) {
				MissionManager.currentMission.currentState = MissionHandler.MissionState.state_get_contraband;
			}

			if (RaceManager.currentRace != null) {
				RaceManager.currentRace.myState = RaceHandler.RaceState.PLAYING;
			}
			Screen_Manager.introEndTimer = 0.1f;
		}
		// Cancel acts only for missions: it closes the menu, ends the mission with true and
		// flashes a notice.
		if (inString == "btn_cancel") {
			if (MissionManager.currentMission != null) {
				popDown (false);
				StateManager.evalIntroClosed ();
				MissionManager.MissionEnded (MissionManager.currentMission, true);
				Instructor.flash ("Mission " + TT.red ("cancelled!"), false, false);
			}

	
		}


	}

}
