/*
 * Reactivates targetObject each physics step whenever it is inactive.
 */
using UnityEngine;

public class KeepObjectAwake : MonoBehaviour 
{
	public GameObject targetObject;

	void FixedUpdate()
	{
		if(targetObject != null)
		{
			if(!targetObject.activeSelf)
				targetObject.SetActive(true);
		}
	}
}
