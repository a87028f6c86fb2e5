/*
 * A settings button that picks tilt or button steering. A click copies setAccelerometer into
 * CarMain.accelerometerControls, saves it as 1 or 0 under usingAccelerometer, logs the choice and
 * refreshes the sibling menu items. Every physics step it shows the enabled look when its value
 * matches the global one.
 */
using UnityEngine;

public class SetAccelerometer : MooBase {

	public bool setAccelerometer;

	public override void parentRequestedRefresh() {
		base.parentRequestedRefresh();
		FixedUpdate();
	}

	void FixedUpdate() {
		if(setAccelerometer == CarMain.accelerometerControls) {
			setEnabledText();
		} else {
			setDisabledText();
		}
	}

	void OnClick() {
        CarMain.accelerometerControls = setAccelerometer;
		PlayerPrefs.SetInt("usingAccelerometer", CarMain.accelerometerControls ? 1 : 0);
        if(CarMain.accelerometerControls) {
            GoogleAnalytics.Instance.LogEvent("SETTINGS", "USER_CHOSE_TILT", 0);
        } else {
            GoogleAnalytics.Instance.LogEvent("SETTINGS", "USER_CHOSE_TAP", 0);
        }
		parentMenu.refreshSubComponents();
	}
}
