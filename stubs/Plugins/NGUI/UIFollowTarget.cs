// Stand-in for the game's copy of NGUI's UIFollowTarget: keeps a widget over a 3D target as the main camera sees it,
// and hides its children while the target is off screen; showTime is the game's own value, held.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public float showTime;

	Camera gameCamera;
	bool isVisible = true;

	public void XStart()
	{
		if (target == null) return;
		gameCamera = Camera.main;
		SetVisible(false);
	}

	void Update()
	{
		if (target == null || gameCamera == null) return;
		Vector3 screen = gameCamera.WorldToScreenPoint(target.position);
		bool visible = screen.z > 0f && screen.x > 0f && screen.x < Screen.width && screen.y > 0f && screen.y < Screen.height;
		if (visible != isVisible) SetVisible(visible);
		if (!visible) return;
		transform.position = UIRect.ScreenToWorld(transform, screen);
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), 0f);
	}

	void SetVisible(bool visible)
	{
		isVisible = visible;
		foreach (Transform child in transform) child.gameObject.SetActive(visible);
	}
}
