// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin): nothing is drawn; Label, Box and
// Button record their text for the host, and Button is true only for a click that the host queued for its text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public partial class GUIContent
	{
		public string text { get; set; }
		public GUIContent() : this("") { }
		public GUIContent(string text) { this.text = text ?? ""; }
	}

	public partial class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
		public Texture2D background { get; set; }
	}

	public partial class GUIStyle
	{
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
		}
		// A style named by a string is the current skin's style of that name, as in Unity.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		// Plain metrics: a character is half the font size wide and a line 1.2 font sizes high (13 points when unset).
		float Points { get { return fontSize > 0 ? fontSize : 13f; } }
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content == null ? "" : content.text ?? "").Split('\n');
			float w = lines.Max(l => l.Length) * Points * 0.5f, h = lines.Length * Points * 1.2f;
			return new Vector2((float)Math.Ceiling(w), (float)Math.Ceiling(h));
		}
		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}

	public partial class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		public GUISkin() { name = "GameSkin"; }
		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { label, button, box }.Concat(customStyles))
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
		// The style of that name; an unknown name gets a plain style of its own, kept for the next call.
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName ?? "");
			if (s != null) return s;
			if (!styles.TryGetValue(styleName ?? "", out s)) styles[styleName ?? ""] = s = new GUIStyle { name = styleName ?? "" };
			return s;
		}
	}

	public static partial class GUI
	{
		static readonly List<string> drawn = new List<string>();
		static readonly List<string> queuedClicks = new List<string>();
		static readonly List<string> passClicks = new List<string>();
		static GUISkin skinValue;

		/// <summary>The texts that Label, Box and Button drew in the last OnGUI pass, in order.</summary>
		public static IReadOnlyList<string> Drawn { get { return drawn; } }
		/// <summary>Queues a click for the next OnGUI pass: the first Button drawn with this text returns true once.</summary>
		public static void QueueClick(string text) { queuedClicks.Add(text); }

		internal static void BeginPass()
		{
			drawn.Clear();
			passClicks.Clear();
			passClicks.AddRange(queuedClicks);
			queuedClicks.Clear();
		}
		internal static void Reset() { drawn.Clear(); queuedClicks.Clear(); passClicks.Clear(); skinValue = null; color = backgroundColor = Color.white; enabled = true; depth = 0; }

		public static GUISkin skin { get { return skinValue ?? (skinValue = new GUISkin()); } set { skinValue = value; } }
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }

		static void Draw(string text) { drawn.Add(text ?? ""); }
		public static void Label(Rect position, string text) { Draw(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw(text); }
		public static void Label(Rect position, GUIContent content) { Draw(content?.text); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw(content?.text); }
		public static void Box(Rect position, string text) { Draw(text); }
		public static void Box(Rect position, string text, GUIStyle style) { Draw(text); }
		public static void Box(Rect position, GUIContent content) { Draw(content?.text); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Draw(content?.text); }
		public static bool Button(Rect position, string text) { return Button(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(text); }
		public static bool Button(Rect position, GUIContent content) { return Button(content?.text); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Button(content?.text); }
		static bool Button(string text)
		{
			Draw(text);
			return enabled && passClicks.Remove(text ?? "");
		}
	}
}
