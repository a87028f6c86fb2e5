/*
 * A steering sensitivity setting shared through a static property backed by PlayerPrefs. It shows
 * either as a button for one value or as a popup list whose item index is the value. Clicking or
 * choosing writes the property, which saves at once, and then refreshes the parent menu.
 */
using UnityEngine;

public class SetSensitivity : MooBase {
	
	public static bool sensDirty = true;

	public static int _sensitivity;


	/// <summary>
	/// Reads SteerSensitivity, defaulting to 1, only while sensDirty is set. The setter saves and
	/// marks the cache dirty again, so the next read reloads the value it just stored.
	/// </summary>
	public static int sensitivity {
		get {
			if(sensDirty) {
				sensDirty = false;
				_sensitivity = PlayerPrefs.GetInt("SteerSensitivity", 1);
			}
			return _sensitivity;
		} set {
			sensDirty = true;
			_sensitivity = value;
			PlayerPrefs.SetInt("SteerSensitivity",  _sensitivity);
			Debug.Log("setsens");
			PlayerPrefs.Save();
		}
	}

	public int mySensitivity;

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
			label.text = popupList.items[sensitivity];
		} else {
			if(sensitivity == mySensitivity) {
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

		sensitivity = option;
		FixedUpdate();
		parentMenu.refreshSubComponents();
	}

	void OnClick()
	{
		if(isList) {
			return;
		}
		sensitivity = mySensitivity;
		parentMenu.refreshSubComponents();
	}
}
