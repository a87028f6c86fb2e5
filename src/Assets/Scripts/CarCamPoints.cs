using UnityEngine;

//The extra camera mounts of a car (VehicleManager.cameraPointsPrefab), that CarMain.sendToCamera hands to the camera
//after the car itself and its dash target: the prefab's cameraPoints, or its children in order.
public class CarCamPoints : MonoBehaviour
{
	public Transform[] cameraPoints = new Transform[0];

	public static CarCamPoints addTo(Motorcycle_Controller inController, Transform inParent, Vector3 inOffset)
	{
		GameObject go;
		if(VehicleManager.self != null && VehicleManager.self.cameraPointsPrefab != null)
		{
			go = Instantiate(VehicleManager.self.cameraPointsPrefab);
		}
		else
		{
			go = new GameObject("cameraPoints");		//no mounts: the camera keeps to the car and its dash.
		}

		go.transform.parent = inParent;
		go.transform.localPosition = inOffset;
		go.transform.localEulerAngles = Vector3.zero;

		CarCamPoints points = go.GetComponent<CarCamPoints>();
		if(points == null)
		{
			points = go.AddComponent<CarCamPoints>();
		}

		if(points.cameraPoints == null || points.cameraPoints.Length == 0)
		{
			points.cameraPoints = new Transform[go.transform.childCount];
			for(int i = 0; i < points.cameraPoints.Length; i++)
			{
				points.cameraPoints[i] = go.transform.GetChild(i);
			}
		}

		return points;
	}
}
