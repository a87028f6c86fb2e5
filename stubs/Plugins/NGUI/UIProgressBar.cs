// Stand-in for NGUI's UIProgressBar and UISlider: a value from 0 to 1 shown by the foreground widget; a change runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] UIWidget mFG;
	[SerializeField] float mValue = 1f;

	// The widget that shows the value: a sprite's fillAmount follows it.
	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set { mFG = value; ForceUpdate(); }
	}

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
			if (current == null && isActiveAndEnabled)
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	void ForceUpdate()
	{
		UIBasicSprite sprite = mFG as UIBasicSprite;
		if (sprite != null) sprite.fillAmount = mValue;
	}
}

/// <summary>
/// Unlike NGUI's, which adds dragging, this UISlider adds nothing.
/// </summary>
public class UISlider : UIProgressBar
{
}
