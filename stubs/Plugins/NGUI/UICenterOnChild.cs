// Stand-in for NGUI's UICenterOnChild: moves the panel that holds a scrolled list so that the chosen child is at its centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	// NGUI springs the panel there over a few frames; this stand-in puts it there at once.
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIPanel panel = GetComponentInParent<UIPanel>();
		if (panel == null) return;
		Transform pt = panel.transform;
		Vector3 offset = pt.InverseTransformPoint(target.position);
		offset.z = 0f;
		pt.localPosition = pt.localPosition - offset;
	}
}
