using UnityEngine;

// Holds the settings widgets (SetQuality, SetDetail, SetSensitivity, SetAccelerometer), which set
// the values themselves and ask the menu to refresh them all.
public class Moo_Settings : MooMenu {

	public static Moo_Settings self;
	public static bool showing = false;

	public static void show() {
		MooManager.show("moo_settings");
		GoogleAnalytics.Instance.LogScreen("Settings");
	}

	public override void safeStart() {
	}

	public override void safeUpdate() {
	}

	public override void popUp() {
		self = this;
		showing = true;
		base.popUp();
	}

	public override void didPopUp() {
		// the widgets show the settings as they stand now
		refreshSubComponents();
		base.didPopUp();
	}

	public override void popDown(bool forced = false) {
		showing = false;
		// the widgets set PlayerPrefs (usingAccelerometer, detailLevel) without saving them
		PlayerPrefs.Save();
		base.popDown(forced);
	}

	public override void didPopDown(bool forced = false) {
		showing = false;
		base.didPopDown(forced);
	}

	public override void buttonPressed(string inString) {
		if (inString == "btn_back") {
			popDown(false);
			if (GameManager.playerInGame) {
				// opened from the HUD: back to driving
			} else if (!StateManager.carSelectAvailable) {
				Moo_Purchase.show();
			} else {
				// opened from the control select (Moo_Detect) once the level loaded: on to the garage, as its yes does
				Screen_Manager.Instance.GotoGarage(false);
			}
		}
	}
}
