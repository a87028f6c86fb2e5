/*
 * Grows a set of objects from zero to full size, closing part of the remaining gap each frame,
 * then disables itself until scaleObjects is called again.
 */
using UnityEngine;

public class CarScaler : MonoBehaviour 
{

	GameObject[] objectList;
	float scaleFactor;

	public void scaleObjects(GameObject[] inObjects)
	{
		objectList = inObjects;
		enabled = true;
		scaleFactor = 0;
	}

	void Update () 
	{
		if(scaleFactor < 1.0f)
		{
			scaleFactor += (1.0f - scaleFactor) * Time.deltaTime*4;

			// Snapping at 0.99 lets this exponential approach actually finish.
			if(scaleFactor > 0.99f)
			{
				scaleFactor = 1.0f;
			}

			foreach(GameObject go in objectList)
			{
				go.transform.localScale = Vector3.one*scaleFactor;
			}

			if(scaleFactor >= 1.0f)
			{
				enabled = false;
			}
		}
	}
}
