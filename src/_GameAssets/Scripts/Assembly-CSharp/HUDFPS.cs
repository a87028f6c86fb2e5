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
			float fps = accum / frames;
			float ms = 0;
			
			if(fps != 0) ms = 1.0f / fps;
			
			string format = System.String.Format("{0:F2} ({1:F4}) ",ms,fps);
			
			vals.Insert(0,format);
			
			if(vals.Count > maxLength){
				vals.RemoveAt(vals.Count -1);
			}
			
			for(int rt = 1; rt < vals.Count; rt++){
				format = format + " | "+vals[rt];
				
			}
			
			myLabel.text = format;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
