/*
 * Passes camera choices to CamSmoothFollow's static target index and records the resulting camera
 * ID. It can also log the player's pick as an analytics event. doCameraSwitch steps one past the
 * current target. Awake stores the instance other scripts reach through Instance.
 */
using UnityEngine;

public class CameraSwitch : MonoBehaviour {
	
	int curCamID = 0;
	public static CameraSwitch Instance;
	
	public int getCamID(){
		return curCamID;
	}
	
	void Awake () {
		Instance = this;
	}
	
	public void setCameraIndex(int inIndex, bool logPlayerClick = false){
		// This only logs. Execution continues, and the static index is still written while self is
		// null.
		if(CamSmoothFollow.self == null){
			Debug.Log("CameraSwitch: CamSmoothFollow is not yet ready");
		}
		CamSmoothFollow.targetIndex = inIndex;
		// curCamID is read from CamSmoothFollow._targetIndex rather than copied from inIndex, so
		// the stored and logged ID follows that field.
		curCamID = CamSmoothFollow._targetIndex;
		
		if(curCamID == 0 && logPlayerClick){
			GoogleAnalytics.Instance.LogEvent("Interior", "User chose Exterior", 0);	
		}
		if(curCamID == 1 && logPlayerClick){
			GoogleAnalytics.Instance.LogEvent("Interior", "User chose Interior", 0);	
		}
		if(curCamID == 2 && logPlayerClick){
			// Only ID 2 includes the requested index in the event. IDs above 2 log nothing.
			GoogleAnalytics.Instance.LogEvent("Interior", "User chose Cam " + inIndex + ".", 0);	
		}
	}
	
	public void doCameraSwitch(bool logPlayerClick = false){
		if(CamSmoothFollow.self == null){
			Debug.Log("CameraSwitch: CamSmoothFollow is not yet ready");
		}
		
		
		int goTo = CamSmoothFollow.targetIndex;
		// No wrap is applied here. For example, a current target of 2 requests 3.
		goTo ++;
		
		setCameraIndex(goTo, logPlayerClick);
		
		
	}
	
}
