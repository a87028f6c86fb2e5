/*
 * Wipes all saved PlayerPrefs and quits when the static forceClear flag is raised, checking once
 * per frame, and offers two straight-line helpers.
 */
using UnityEngine;

public class ClearSettings : MonoBehaviour {

	public static bool forceClear = false;
	
	public static bool inScreenieMode = false;
	public static bool hasBeenInScreenieMode = false;
	
	GameObject uiroot;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool debugClear = false;
		
		if ( forceClear ) { debugClear = true; }
		
		if ( debugClear )
		{
			DebugLogger.forceOpen();
			DebugLogger.forceHideCameras();
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			Debug.Log("Settings cleared...");
			Application.Quit();
		}
	}
	
	public Vector3 GetFirstDerivative(Vector3 start, Vector3 end)
	{
		return ( end - start ).normalized;
	}
	
	/// <summary>
	/// Moves t times the segment length along the unit direction, so start (0,0,0), end (4,0,0) and
	/// t 0.5 give (2,0,0); equal points return start.
	/// </summary>
	public Vector3 GetPointOnLine(Vector3 start, Vector3 end, float t)
    {
        float magnitude = ( end - start ).magnitude;
		return start + GetFirstDerivative(start,end) * t * magnitude;
    }
}
