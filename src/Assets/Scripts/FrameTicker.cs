using UnityEngine;

// Frame-level timing: counts down the frames of full updates that menus and HUD effects ask for,
// and runs the game's time scale for the tutorial freeze and the slow-motion effects.
public class FrameTicker : MonoBehaviour
{
	public static int fullUpdateFrames = 0;
	public static float saturationTimer = 0;
	public static bool HQMode = false;

	public static float defaultScale = 1f;
	// at or below this time scale the game stands still
	const float pauseScale = 0.01f;

	// time runs slower than normal (a tutorial example or a slow-motion effect)
	public static bool doingTutorial = false;
	// time has all but stopped (the tutorial examples freeze the race)
	public static bool doingPause = false;

	void Update()
	{
		if( fullUpdateFrames > 0 )
		{
			fullUpdateFrames--;
		}

		if( saturationTimer > 0 )
		{
			saturationTimer -= Time.unscaledDeltaTime;
			if( saturationTimer < 0 ) saturationTimer = 0;
		}
	}

	public static void doTutorial( float inScale )
	{
		doingTutorial = inScale < defaultScale;
		doingPause = inScale <= pauseScale;
		Time.timeScale = inScale;
	}
}
