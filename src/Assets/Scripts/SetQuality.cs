/*
 * A settings control for the quality level, either a button for one level or, with isList, a popup
 * list whose selected index goes to Moo_Detect.setQuality. A list change also logs that index to
 * analytics, and button mode stores its UIWidget in the inherited myWidget. FixedUpdate mirrors
 * Moo_Detect.qualityLevel in the label or the enabled look.
 */
using UnityEngine;
	
public class SetQuality : MooBase {
	
	public int qualityLevel;
	public bool isList = false;
	private UIPopupList popupList = null;
	private UILabel label = null;
	
	void Start() {
		if(isList) {
			popupList = GetComponent<UIPopupList>();
			label = GetComponentInChildren<UILabel>();
			EventDelegate.Add(popupList.onChange, onChange);
		} else {
            myWidget = GetComponent<UIWidget>();
        }
	}
	
	public override void parentRequestedRefresh() {
		base.parentRequestedRefresh();
		FixedUpdate();
	}
	
	void FixedUpdate() {
		if(isList) {
			label.text = popupList.items[Moo_Detect.qualityLevel];
		} else {
			if(qualityLevel == Moo_Detect.qualityLevel) {
				setEnabledText();
			} else {
                setDisabledText();
            }
		}
    }
	
	void onChange() {
		if(!isList) {
			return;
		}
		
		string curOption = popupList.value;
		int option = popupList.items.IndexOf(curOption);
        Moo_Detect.setQuality(option);
        FixedUpdate();
        parentMenu.refreshSubComponents();
		GoogleAnalytics.Instance.LogEvent("SETTINGS", "USER_SET_QUALITY(0IsBest)", option);

	}
	
	void OnClick()
	{
		if(isList) {
			return;
		}

        Moo_Detect.setQuality(qualityLevel);
        parentMenu.refreshSubComponents();
    }
}
