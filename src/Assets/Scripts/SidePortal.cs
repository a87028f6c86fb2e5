/*
 * Keeps an object lined up beside the player car along chosen axes. FixedUpdate decides whether to
 * follow and caches the player transform. Update then copies player coordinates plus offsetVector.
 * matchX writes the z coordinate and matchZ writes the x coordinate.
 */
using UnityEngine;

public class SidePortal : MonoBehaviour 
{
	

	///////////////////////
	public Vector3 offsetVector = Vector3.up;
	public bool matchX;
	public bool matchY;
	public bool matchZ;
	///////////////////////
	Vector3 playerPos = Vector3.zero;
	
	bool doUpdate = false;
	Transform playerTransform;
	Transform myTransform;
	
	void FixedUpdate()
	{
		if(GameManager.Instance != null)
		{
			if(Motorcycle_Controller.playerCar != null)
			{
				if(myTransform == null)
				{
					myTransform = transform;
				}
				
				playerTransform = Motorcycle_Controller.playerCar.transform;
				playerPos = playerTransform.position;
				
				float diffX = Mathf.Abs(playerPos.x - myTransform.position.x);
				float diffZ = Mathf.Abs(playerPos.z - myTransform.position.z);
				
				doUpdate = false;
				
				// With matchX, following only happens within 50 units on X. For example, a player
				// 30 units away on X is followed and one 60 away is not.
				if(matchX && diffX < 50.0f) doUpdate = true;
				if(matchZ && diffZ < 50.0f) doUpdate = true;
				// matchY on its own always follows, with no distance check.
				if(matchY && !matchX && !matchZ) doUpdate = true;
				
			}
		}
	}

	void Update()
	{
		if(!doUpdate) return;
		
		Vector3 newPos = myTransform.position;
		if(	matchX)
		{
			newPos.z = playerTransform.position.z + offsetVector.z;
		}
		if(	matchY)
		{
			newPos.y = playerTransform.position.y + offsetVector.y;
		}
		if(	matchZ)
		{
			newPos.x = playerTransform.position.x + offsetVector.x;
		}
		
		transform.position = newPos;
		
	}
}
