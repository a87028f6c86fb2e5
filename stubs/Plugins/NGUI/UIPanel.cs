// Stand-in for NGUI's UIPanel: the widgets under it fade with its alpha; unclipped, it spans the screen.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	internal float FinalAlpha()
	{
		Transform up = transform.parent;
		UIPanel parentPanel = up != null ? up.GetComponentInParent<UIPanel>() : null;
		return mAlpha * (parentPanel != null ? parentPanel.FinalAlpha() : 1f);
	}
}
