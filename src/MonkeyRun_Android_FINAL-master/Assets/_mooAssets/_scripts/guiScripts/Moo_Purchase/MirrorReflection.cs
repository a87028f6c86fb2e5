using UnityEngine;

// A flat mirror (the garage floor): its reflection camera stands at the mirror image of the viewing camera
// across the mirror's plane (through its position, facing its up). Like Unity's MirrorReflection the
// camera stays disabled and is only moved for the reflection; temporaryDisable stops that for every mirror.
public class MirrorReflection : MonoBehaviour {

	public static bool temporaryDisable = false;

	Camera reflectionCamera;

	void LateUpdate() {
		Camera viewer = Camera.main;
		if (temporaryDisable || viewer == null) {
			return;
		}
		if (reflectionCamera == null) {
			reflectionCamera = new GameObject("MirrorReflectionCamera_" + name).AddComponent<Camera>();
			reflectionCamera.enabled = false;
		}
		reflectionCamera.fieldOfView = viewer.fieldOfView;
		reflectionCamera.nearClipPlane = viewer.nearClipPlane;
		reflectionCamera.farClipPlane = viewer.farClipPlane;
		reflectionCamera.aspect = viewer.aspect;

		Vector3 normal = transform.up;
		Transform view = viewer.transform;
		reflectionCamera.transform.position = transform.position + reflect(view.position - transform.position, normal);
		reflectionCamera.transform.rotation = Quaternion.LookRotation(reflect(view.forward, normal), reflect(view.up, normal));
	}

	void OnDestroy() {
		if (reflectionCamera != null) {
			Destroy(reflectionCamera.gameObject);
		}
	}

	static Vector3 reflect(Vector3 inVec, Vector3 normal) {
		return inVec - 2f * Vector3.Dot(inVec, normal) * normal;
	}
}
