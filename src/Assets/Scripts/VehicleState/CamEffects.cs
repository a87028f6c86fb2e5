/*
 * Widens the camera's field of view while the player car boosts or has been off the ground over
 * 0.84 seconds, and eases back otherwise. In menus it holds the default. Assigning currentCamera
 * takes that camera's field of view as the default and adds 20 for the wide value.
 */
using UnityEngine;
using System.Collections.Generic;

public class CamEffects : MonoBehaviour 
{	
	public static CamEffects self;
	public bool doCull = true;
    /// <summary>
    /// Multiplies the easing rate. Higher values reach the target field of view sooner.
    /// </summary>
    public float FOVTime = 1.0f; //give full strength FOV effects at?
    static float defaultFOV = 50.0f;
    static float FOVMax = 20.0f;

    static float targetFOV = 50;

	public static List<Renderer> drawies = new List<Renderer>();
	public static Camera _currentCamera = null;

	public static Camera currentCamera
	{
		set
		{
			defaultFOV = value.fieldOfView;
			FOVMax = defaultFOV + 20;
			_currentCamera = value;
		}
		get
		{
			return _currentCamera;
		}
	}

    public Behaviour[] screenieScripts;

    public Behaviour[] hiQualityScripts;
    public Behaviour[] medQualityScripts;
    public Behaviour[] lowQualityScripts;

    public Behaviour[] hiQualityBoostScripts;

    public Behaviour[] hiQualityDriftScripts;
	
	void Start () 
	{
		self = this;
        currentCamera = GetComponent<Camera>();
        Billboarder.currentCamera = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( currentCamera != null)
		{
            if (Motorcycle_Controller.playerCar != null && GameManager.playerInGame)
            {
                if (Motorcycle_Controller.playerCar.boostTime > 0 || Motorcycle_Controller.playerCar.timeOffGround > 0.84f)                
                    targetFOV = FOVMax;
                else
                    targetFOV = defaultFOV;

                float tFOVTime = FOVTime;
                // While airborne past the threshold, the easing runs twice as fast.
                if (Motorcycle_Controller.playerCar.timeOffGround > 0.84f) tFOVTime *= 2.0f;

                // Example with default 50, max 70 and FOVTime 1 at 60 frames per second: the first
                // step moves about 0.33 degrees, and each later step is smaller as the gap
                // shrinks.
                currentCamera.fieldOfView += (targetFOV - currentCamera.fieldOfView) * Time.deltaTime * tFOVTime;
            }
            else
            { //in menu, stay defaulted.
                currentCamera.fieldOfView = defaultFOV;
            }
		}
	}
}
