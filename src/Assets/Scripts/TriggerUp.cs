/*
 * Passes the collider of any non-AI vehicle entering this trigger to the current mission's
 * OnTriggerEnter. Each frame it holds its world rotation at zero and, once it has a marker id,
 * moves its minimap marker to its position.
 */
using UnityEngine;

public class TriggerUp : MonoBehaviour 
{
	
	private bool _gotTransform = false;
	private Transform _transform;

    [HideInInspector]
    public int myMarkerId = -1;

    [HideInInspector]
    public MinimapManager.MarkerType myMarkerType = MinimapManager.MarkerType.Collectable;

    void OnTriggerEnter(Collider coll) 
	{
		Motorcycle_Controller myMC = Motorcycle_Controller.getMCFromParent(coll.transform);
		
		if(myMC != null)
		{
			if(!myMC.isAI)
			{
				if(MissionManager.currentMission != null)
				{
					MissionManager.currentMission.OnTriggerEnter(coll);
				}
			}
			
		}
		
		
	}

	
	void Start () 
	{	
		// No marker is moved until myMarkerId is set to something other than -1 after Start.
		myMarkerId = -1;
	}



	void Update()
	{

		if(!_gotTransform)
		{
			_gotTransform = true;
			_transform = transform;
		}

		// World rotation is reset every frame, whatever its parent does.
		transform.eulerAngles = Vector3.zero;

		//update marker
		if(myMarkerId != -1) 
        {
            if (MinimapManager.Instance != null)
            {
                MinimapManager.Instance.SetMarkerLocation(myMarkerType, myMarkerId, _transform.position);
            }
        }
		
	}


}
