/*
 * Marks a mission objective that follows another transform, bobbing and spinning above it, and
 * reports to the current mission when a team vehicle enters its trigger. setTarget must run first:
 * it stores the followed transform and its controller, optionally sets up the minimap marker, and
 * snaps to the target's position. Until then Update does nothing, because _cachedTransform is
 * null. Friendly targets get an always-visible minimap marker whose location Update keeps current.
 * Non-friendly targets show their renderer only when the followed vehicle is an AI on the player
 * team.
 */
using UnityEngine;

public class MissionTarget : MonoBehaviour 
{

	///////////////////////////
	public bool isFriendly = true;
	public bool isDummyItem = false;
	///////////////////////////
	private  bool _gotTransform = false;
	private Transform _transform;

	public float heightAdjust = 1.42f;
	
	[HideInInspector]
	public Transform _cachedTransform;
	
	[HideInInspector]
	public Motorcycle_Controller _targetController;

    public int myMarkerId = -1;

    public MinimapManager.MarkerType myMarkerType = MinimapManager.MarkerType.Collectable;

	public float sinAmplitude = 1.0f;
	public float sinPeriod = 1.0f;
	public float spinSpeed = 41.0f;

    public static float lastSwitchTime = 0;
	
	
	public void setTarget(Transform inTransform, bool gotContra= false, bool addToMap = true)
	{
		_cachedTransform = inTransform;
		_targetController = inTransform.GetComponent<Motorcycle_Controller>();

		if(addToMap)
		{
			updateMarker(gotContra);
		}

		if(_cachedTransform != null)
		{
			transform.position = inTransform.position;
		}		
	}

	/// <summary>
	/// Dummy items never get a marker. A friendly target stores the new marker id in myMarkerId,
	/// and Update only moves the marker once that id is above -1.
	/// </summary>
	void updateMarker(bool gotContra = false)
	{
        if (isDummyItem) return;

        if (isFriendly)
        {
            if (MinimapManager.Instance != null)
            {
                myMarkerType = MinimapManager.MarkerType.ng_tex_4star_fourstar;
                MinimapManager.MarkerSprites tSprite = MinimapManager.MarkerSprites.ng_tex_car_contraband;
                tSprite = MinimapManager.MarkerSprites.icon_garage_flag_PSD;
                myMarkerId = MinimapManager.Instance.CreateMarker(myMarkerType, gameObject.transform.position);
                MinimapManager.Instance.SetMarkerAlwaysVisible(myMarkerType, myMarkerId, true);
                MinimapManager.Instance.SetMarkerRotateAwayOffScreen(myMarkerType, myMarkerId, true);
                MinimapManager.Instance.SetMarkerSprite(myMarkerType, myMarkerId, tSprite);
                MinimapManager.Instance.SetMarkerOffScreenSprite(myMarkerType, myMarkerId, tSprite);
            }
        }
        else
        {
            // The renderer stays hidden unless a controller was found and it is both on the player
            // team and AI-driven.
            GetComponent<Renderer>().enabled = ((_targetController != null) && (_targetController.isPlayerTeam && _targetController.isAI));
        }
    }
	
	void OnTriggerEnter(Collider coll)
	{
		if(MissionManager.currentMission == null) return;

		Motorcycle_Controller myMC = Motorcycle_Controller.getMCFromParent(coll.transform);
		if(myMC == null) return;
		// Vehicles outside a team are ignored, so only team vehicles can count as hitting the
		// target.
		if(!myMC.isInTeam) return;			
		
		
		MissionManager.currentMission.teamHitTarget(this, myMC);
	}

	void Update () 
	{
		if(_cachedTransform == null) return;
		if(MissionManager.currentMission == null) return;
		
		if(!_gotTransform)
		{
			_gotTransform = true;
			_transform = transform;
		}
		
		// sinPeriod multiplies time, so one bob takes 2π/sinPeriod seconds. With heightAdjust 1.42
		// and sinAmplitude 1, the object rides between 0.42 and 2.42 units above the target.
		_transform.position = _cachedTransform.position + Vector3.up*(heightAdjust + Mathf.Sin(Time.time*sinPeriod)*sinAmplitude);	
		_transform.localEulerAngles += Vector3.up * Time.deltaTime * spinSpeed;
		// Pitch and roll are forced to zero, so only the accumulated yaw spin survives.
		transform.eulerAngles = new Vector3(0, _transform.eulerAngles.y, 0);

		//update marker
		if((myMarkerId > -1) && isFriendly)
		{	
			
			if (MinimapManager.Instance != null)
			{
				MinimapManager.Instance.SetMarkerLocation(myMarkerType, myMarkerId, _transform.position);
			}
		}
		
	}
}
