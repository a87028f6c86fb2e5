// Stand-in for NGUI's UIRect: the base of widgets and panels, its four anchors and the way they are applied.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	internal bool isAnchored
	{
		get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; }
	}

	public void SetAnchor(Transform t)
	{
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		ResetAnchors();
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		leftAnchor.relative = rightAnchor.relative = bottomAnchor.relative = topAnchor.relative = 0f;
		leftAnchor.absolute = left;
		bottomAnchor.absolute = bottom;
		rightAnchor.absolute = right;
		topAnchor.absolute = top;
		ResetAnchors();
		UpdateAnchors();
	}

	// NGUI caches the anchors' rects and cameras here; this stand-in looks them up each time it applies them.
	public void ResetAnchors() { }

	public void UpdateAnchors() { if (isAnchored) OnAnchor(); }

	// NGUI applies anchors every frame (AnchorUpdate.OnUpdate, its default).
	void Update() { if (isAnchored) OnAnchor(); }

	protected virtual void OnAnchor() { }

	// The midpoints of the rect's left, top, right and bottom edges, in relativeTo's space.
	internal virtual Vector3[] GetSides(Transform relativeTo) { return ScreenSides(transform, relativeTo); }

	// UI space: the UIRoot's local space holds screen pixels with (0, 0) at the centre of the screen.
	internal static Vector3 ScreenToWorld(Transform inUI, Vector3 screen)
	{
		Vector3 local = new Vector3(screen.x - Screen.width * 0.5f, screen.y - Screen.height * 0.5f, 0f);
		UIRoot root = inUI == null ? null : inUI.GetComponentInParent<UIRoot>();
		return root != null ? root.transform.TransformPoint(local) : local;
	}

	internal static Vector3[] ScreenSides(Transform inUI, Transform relativeTo)
	{
		float w = Screen.width, h = Screen.height;
		Vector3[] sides =
		{
			ScreenToWorld(inUI, new Vector3(0f, h * 0.5f)), ScreenToWorld(inUI, new Vector3(w * 0.5f, h)),
			ScreenToWorld(inUI, new Vector3(w, h * 0.5f)), ScreenToWorld(inUI, new Vector3(w * 0.5f, 0f))
		};
		return Relative(sides, relativeTo);
	}

	internal static Vector3[] Relative(Vector3[] world, Transform relativeTo)
	{
		if (relativeTo != null) for (int i = 0; i < world.Length; i++) world[i] = relativeTo.InverseTransformPoint(world[i]);
		return world;
	}

	// The sides of an anchor's target (a widget, a panel or a camera's view), or null for a plain transform.
	internal static Vector3[] TargetSides(Transform target, Transform relativeTo, Transform inUI)
	{
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null) return rect.GetSides(relativeTo);
		if (target.GetComponent<Camera>() != null) return ScreenSides(inUI, relativeTo);
		return null;
	}

	// A plain transform's position in relativeTo's space: a 3D object is seen through the main camera, and z is
	// negative when it is behind that camera. Null when there is no camera to see it.
	internal static Vector3? TargetPoint(Transform target, Transform relativeTo, Transform inUI)
	{
		Vector3 world;
		float z = 0f;
		if (target.GetComponentInParent<UIRoot>() != null) world = target.position;
		else
		{
			Camera cam = Camera.main;
			if (cam == null) return null;
			Vector3 screen = cam.WorldToScreenPoint(target.position);
			world = ScreenToWorld(inUI, screen);
			z = screen.z;
		}
		Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(world) : world;
		return new Vector3(Mathf.FloorToInt(p.x + 0.5f), Mathf.FloorToInt(p.y + 0.5f), z);
	}
}
