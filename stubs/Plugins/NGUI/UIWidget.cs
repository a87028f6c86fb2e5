// Stand-in for NGUI's widgets (UIWidget, UIBasicSprite, UISprite, UITexture): rects with colour and alpha, placed by anchors.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	bool inFront = true;

	public bool hideIfOffScreen = false;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	/// <summary>The widget's size in UI pixels, as the scene would hold it.</summary>
	public int width { get { return mWidth; } set { mWidth = value < 2 ? 2 : value; } }
	public int height { get { return mHeight; } set { mHeight = value < 2 ? 2 : value; } }

	// Shown: enabled and active, not faded out by it or its panels, not behind the camera when hideIfOffScreen.
	public bool isVisible
	{
		// NGUI also hides a widget that its panel clips away; this stub does not.
		get { return inFront && FinalAlpha() > 0.001f && isActiveAndEnabled; }
	}

	float FinalAlpha()
	{
		UIPanel panel = GetComponentInParent<UIPanel>();
		return alpha * (panel != null ? panel.FinalAlpha() : 1f);
	}

	internal override Vector3[] GetSides(Transform relativeTo)
	{
		float w = mWidth * 0.5f, h = mHeight * 0.5f;
		Transform t = transform;
		Vector3[] sides = { t.TransformPoint(-w, 0f, 0f), t.TransformPoint(0f, h, 0f), t.TransformPoint(w, 0f, 0f), t.TransformPoint(0f, -h, 0f) };
		return Relative(sides, relativeTo);
	}

	protected override void OnAnchor()
	{
		Transform parent = transform.parent;
		Vector3 pos = transform.localPosition;
		Vector3[] own = GetSides(parent);
		float lt = own[0].x, tt = own[1].y, rt = own[2].x, bt = own[3].y;
		inFront = true;

		if (leftAnchor.target == rightAnchor.target && leftAnchor.target == bottomAnchor.target && leftAnchor.target == topAnchor.target)
		{
			Vector3[] sides = TargetSides(leftAnchor.target, parent, transform);
			if (sides != null)
			{
				lt = Lerp(sides[0].x, sides[2].x, leftAnchor.relative) + leftAnchor.absolute;
				rt = Lerp(sides[0].x, sides[2].x, rightAnchor.relative) + rightAnchor.absolute;
				bt = Lerp(sides[3].y, sides[1].y, bottomAnchor.relative) + bottomAnchor.absolute;
				tt = Lerp(sides[3].y, sides[1].y, topAnchor.relative) + topAnchor.absolute;
			}
			else
			{
				Vector3 lp = TargetPoint(leftAnchor.target, parent, transform) ?? pos;
				lt = lp.x + leftAnchor.absolute;
				bt = lp.y + bottomAnchor.absolute;
				rt = lp.x + rightAnchor.absolute;
				tt = lp.y + topAnchor.absolute;
				inFront = !hideIfOffScreen || lp.z >= 0f;
			}
		}
		else
		{
			if (leftAnchor.target) lt = Side(leftAnchor, parent, true, 0, 2);
			if (rightAnchor.target) rt = Side(rightAnchor, parent, true, 0, 2);
			if (bottomAnchor.target) bt = Side(bottomAnchor, parent, false, 3, 1);
			if (topAnchor.target) tt = Side(topAnchor, parent, false, 3, 1);
		}

		transform.localPosition = new Vector3(Mathf.FloorToInt((lt + rt) * 0.5f + 0.5f), Mathf.FloorToInt((bt + tt) * 0.5f + 0.5f), pos.z);
		width = Mathf.FloorToInt(rt - lt + 0.5f);
		height = Mathf.FloorToInt(tt - bt + 0.5f);
	}

	float Side(AnchorPoint a, Transform parent, bool horizontal, int from, int to)
	{
		Vector3[] sides = TargetSides(a.target, parent, transform);
		if (sides != null)
			return horizontal ? Lerp(sides[from].x, sides[to].x, a.relative) + a.absolute : Lerp(sides[from].y, sides[to].y, a.relative) + a.absolute;
		Vector3 p = TargetPoint(a.target, parent, transform) ?? transform.localPosition;
		return (horizontal ? p.x : p.y) + a.absolute;
	}

	static float Lerp(float from, float to, float t) { return from * (1f - t) + to * t; }
}

// Stand-in for NGUI's UIBasicSprite: what sprites and textures share, the filled part of the image.
public abstract class UIBasicSprite : UIWidget
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

// Stand-in for NGUI's UISprite: an image from an atlas, named.
public class UISprite : UIBasicSprite
{
	/// <summary>The atlas image it shows, as the scene would name it.</summary>
	[field: SerializeField] public string spriteName { get; set; }
}

// Stand-in for NGUI's UITexture: a widget that draws a texture.
public class UITexture : UIBasicSprite
{
	[field: SerializeField] public Texture mainTexture { get; set; }
}
