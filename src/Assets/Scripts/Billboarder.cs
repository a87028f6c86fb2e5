using UnityEngine;
using System.Collections.Generic;

// A billboard: a flat picture in the world that keeps facing the camera (CamEffects names the camera).
// BillboardManager turns them all from its one Update through StaticUpdate.
public class Billboarder : MonoBehaviour {

	public static Camera currentCamera;

	static List<Billboarder> billboards = new List<Billboarder>();

	void OnEnable() {
		if (!billboards.Contains(this)) {
			billboards.Add(this);
		}
	}

	void OnDisable() {
		billboards.Remove(this);
	}

	public static void StaticUpdate() {
		if (currentCamera == null) {
			return;
		}
		// parallel to the screen: the billboard looks the way the camera looks, its face towards it
		Quaternion facing = currentCamera.transform.rotation;
		for (int i = 0; i < billboards.Count; i++) {
			billboards[i].transform.rotation = facing;
		}
	}
}
