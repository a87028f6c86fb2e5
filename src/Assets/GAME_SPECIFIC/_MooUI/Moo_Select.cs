using UnityEngine;

public class Moo_Select : MooMenu {

	public static Moo_Select self;
	public static bool showing = false;

	// lays out the grid of level buttons (LevelManager.maxLevels of them) from its first one
	public ButtonSpacer buttonSpacer;
	bool spacedButtons = false;

	public static void show() {
		MooManager.show("moo_select");
		GoogleAnalytics.Instance.LogScreen("Level Select");
	}

	public override void safeStart() {
	}

	public override void safePoppingUp() {
		FrameTicker.fullUpdateFrames = 25;
	}

	public override void safeUpdate() {
		FrameTicker.fullUpdateFrames = 25;
	}

	public override void popUp() {
		self = this;
		showing = true;
		if (!spacedButtons) {
			if (buttonSpacer == null) {
				buttonSpacer = GetComponentInChildren<ButtonSpacer>(true);
			}
			if (buttonSpacer != null) {
				spacedButtons = true;
				buttonSpacer.forceStart();
			}
		}
		base.popUp(); // registers the new buttons too, so they refresh as the menu pops up
	}

	public override void didPopUp() {
		if (buttonSpacer != null) {
			buttonSpacer.reFixButtons();
		}
		base.didPopUp();
	}

	public override void popDown(bool forced = false) {
		showing = false;
		base.popDown(forced);
	}

	public override void didPopDown(bool forced = false) {
		showing = false;
		base.didPopDown(forced);
	}

	// A level button sends its number (ButtonSpacer gives each its myInt) through MooButton's int message,
	// which is named setCar: the chosen race, or mission, starts.
	public void setCar(int inLevel) {
		if (LevelManager.raceMode) {
			RaceHandler race = LevelManager.raceForLevel(inLevel);
			if (race == null) {
				Debug.Log("Moo_Select: no race " + inLevel);
				return;
			}
			if (!LevelManager.isLevelUnlocked(race)) {
				Debug.Log("Moo_Select: race " + inLevel + " is locked");
				return;
			}
			popDown(false);
			RaceManager.startRace(race);
		} else {
			MissionHandler mission = LevelManager.handlerForLevel(inLevel);
			if (mission == null) {
				Debug.Log("Moo_Select: no mission " + inLevel);
				return;
			}
			popDown(false);
			MissionManager.startMission(mission, false);
		}
	}

	public override void buttonPressed(string inString) {
		if (inString == "btn_races") {
			LevelManager.raceMode = true;
		}
		if (inString == "btn_missions") {
			LevelManager.raceMode = false;
		}
		if (inString == "btn_back") {
			popDown(false);
			if (StateManager.carSelectAvailable) {
				// opened from the game (Screen_Manager.GotoLevelSelect): back to driving
				Screen_Manager.Instance.ShowHud(false);
			} else {
				Moo_Purchase.show();
			}
		}
	}
}
