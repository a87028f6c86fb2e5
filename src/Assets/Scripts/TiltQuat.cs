using UnityEngine;

//The device's sideways tilt, for steering by accelerometer (CarMain.accelerometerControls).
//xPos is the raw tilt (Input.acceleration.x, in g); weightedXPos is that tilt weighted by the steering
//sensitivity the player chose (SetSensitivity) and clamped to -1..1, as a steering value.
public class TiltQuat : MonoBehaviour
{
	public static TiltQuat self = null;

	public float xPos;
	public float weightedXPos;

	void Awake()
	{
		self = this;
	}

	void Update()
	{
		xPos = Input.acceleration.x;
		//sensitivity 0,1,2.. : full lock at about 42, 30, 24 degrees of tilt.
		weightedXPos = Mathf.Clamp(xPos * (1.5f + SetSensitivity.sensitivity * 0.5f), -1f, 1f);
	}
}
