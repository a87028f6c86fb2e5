/*
 * A settings control for the detail level, working either as a button for one level or, with
 * isList, as a popup list whose item index is the level. Both paths write Moo_Detect.detailLevel,
 * save it under detailLevel, ask CObjectManager to update object quality and refresh the parent
 * menu. FixedUpdate keeps the label or the enabled look in step with the global value.
 */
using UnityEngine;

public class SetDetail : MooBase {
	
	public int detailLevel;
	public bool isList = false;
	private UIPopupList popupList;
	private UILabel label;

	void Start() {
		if(isList) {
			popupList = GetComponent<UIPopupList>();
			label = GetComponentInChildren<UILabel>();
			EventDelegate.Add(popupList.onChange, onChange);
		}
	}

	public override void parentRequestedRefresh() {
		base.parentRequestedRefresh();
		FixedUpdate();
	}
	
	void FixedUpdate() {
		if(isList) {
			// The global level is used directly as an index into the list items, so it has to lie
			// within them.
			label.text = popupList.items[Moo_Detect.detailLevel];
		} else {
			if(detailLevel == Moo_Detect.detailLevel) {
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

		detailLevel = option;

		Moo_Detect.detailLevel = detailLevel;
		PlayerPrefs.SetInt("detailLevel", detailLevel);
		CObjectManager.UpdateObjectQuality();
		FixedUpdate();
		parentMenu.refreshSubComponents();
	}

	void OnClick()
	{
		if(isList) {
			return;
		}

		Moo_Detect.detailLevel = detailLevel;
		PlayerPrefs.SetInt("detailLevel", detailLevel);
		parentMenu.refreshSubComponents();
		CObjectManager.UpdateObjectQuality();
	}
}
