using UnityEngine;

// Marks where the large (medium rectangle) banner goes: a widget in a menu, the size of the advert.
// Once its menu has popped up, so that the widget stands at its full size and place, it works out the
// widget's top-left corner as the advert wants it: density-independent pixels from the screen's top-left.
// AdHandler.loadLargeBanner waits for that.
public class AdSlider : MooBase {

	public static bool hasFinishedCalculations = false;
	public static int calculatedX;
	public static int calculatedY;

	// the camera that draws the UI; NGUI's sits above its widgets
	public Camera uiCamera;

	void Start() {
		if (!gotParent) {
			calculate();
		}
	}

	public override void parentPoppedUp() {
		base.parentPoppedUp();
		calculate();
	}

	void calculate() {
		Camera cam = uiCamera != null ? uiCamera : GetComponentInParent<Camera>();
		if (cam == null) {
			Debug.Log("AdSlider: no UI camera above " + name);
			return;
		}
		Vector3 corner = transform.position;
		if (myWidget != null) {
			corner = myWidget.transform.TransformPoint(-myWidget.width * 0.5f, myWidget.height * 0.5f, 0f);
		}
		Vector3 screenPos = cam.WorldToScreenPoint(corner);
		float density = Screen.dpi > 0 ? Screen.dpi / 160f : 1f;
		calculatedX = Mathf.RoundToInt(screenPos.x / density);
		calculatedY = Mathf.RoundToInt((Screen.height - screenPos.y) / density);
		hasFinishedCalculations = true;
	}
}
