// Stand-in for NGUI's UILabel: holds its text (NGUI colour codes like "[ff0000]...[-]" stay in it as written).
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	[field: SerializeField] public Overflow overflowMethod { get; set; } = Overflow.ShrinkContent;
}
