/*
 * Shows a frame-rate readout in the UILabel on the same GameObject. Frame time is averaged over
 * updateInterval, and up to maxLength readings are listed newest first, separated by bars. In
 * fixedMode, sampling runs once per physics step instead of once per rendered frame.
 */
using UnityEngine;
using System.Collections.Generic;
public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;
	public int maxLength = 5;
	public bool fixedMode;
	public List<string> vals = new List<string>();

	private UILabel myLabel;
	private float accum = 0.0f;
	private int frames = 0;
	private float timeleft;
	
	void Start()
	{
		myLabel = GetComponent<UILabel>();
		// Without a UILabel the component disables itself, so doFont never runs.
		if( !myLabel ) {
			Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
			enabled = false;
			return;
		}
		timeleft = updateInterval;  
	}
	
	void Update()
	{
		if(!fixedMode) doFont(fixedMode);
	}
	void FixedUpdate(){
		
		if(fixedMode) doFont(fixedMode);
	}
	
	void doFont(bool isFixed = false){
		
		// The countdown follows scaled or fixed time, but accum always adds unscaled time, so the
		// reported rate ignores Time.timeScale.
		if(isFixed){
			timeleft -= Time.fixedDeltaTime;
			accum += Time.unscaledDeltaTime;
		}else{
			timeleft -= Time.deltaTime;
			accum += Time.unscaledDeltaTime;
		}
		++frames;
		
	
		if(timeleft <= 0.0)
		{
			// For example, 30 frames with 0.5 s accumulated give a frameTime of about 0.0167 and
			// an fps of 60.00.
			float frameTime = accum / frames;
			float fps = 0;
			
			// Guards against division by zero; fps stays 0 in that case.
			if(frameTime != 0) fps = 1.0f / frameTime;
			
			string format = System.String.Format("{0:F2} ({1:F4}) ",fps,frameTime);
			
			vals.Insert(0,format);
			
			// Drops the oldest reading once the list exceeds maxLength.
			if(vals.Count > maxLength){
				vals.RemoveAt(vals.Count -1);
			}
			
			// Starts at 1 because vals[0] is already in format.
			for(int i = 1; i < vals.Count; i++){
				format = format + " | "+vals[i];
				
			}
			
			myLabel.text = format;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
