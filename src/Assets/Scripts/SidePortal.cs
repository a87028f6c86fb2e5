using UnityEngine;

public class SidePortal : MonoBehaviour 
{
	

	///////////////////////
	public Vector3 offsetVector = Vector3.up;
	public bool matchX;
	public bool matchY;
	public bool matchZ;
	///////////////////////
	Vector3 pv = Vector3.zero;
	
	bool doUpdate = false;
	Transform pt;
	Transform mt;
	
	void FixedUpdate()
	{
		if(GameManager.Instance != null)
		{
			if(Motorcycle_Controller.playerCar != null)
			{
				if(mt == null)
				{
					mt = transform;
				}
				
				pt = Motorcycle_Controller.playerCar.transform;
				pv = pt.position;
				
				float diffX = Mathf.Abs(pv.x - mt.position.x);
				float diffZ = Mathf.Abs(pv.z - mt.position.z);
				
				doUpdate = false;
				
				if(matchX && diffX < 50.0f) doUpdate = true;
				if(matchZ && diffZ < 50.0f) doUpdate = true;
				if(matchY && !matchX && !matchZ) doUpdate = true;
				
			}
		}
	}

	void Update()
	{
		if(!doUpdate) return;
		
		Vector3 tv = mt.position;
		if(	matchX)
		{
			tv.z = pt.position.z + offsetVector.z;
		}
		if(	matchY)
		{
			tv.y = pt.position.y + offsetVector.y;
		}
		if(	matchZ)
		{
			tv.x = pt.position.x + offsetVector.x;
		}
		
		transform.position = tv;
		
	}
}
