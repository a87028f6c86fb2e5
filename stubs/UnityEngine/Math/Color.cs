// Stand-in for Unity's Color (UnityEngine): real maths, only the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
		public static Color operator *(float d, Color c) { return c * d; }
		public static bool operator ==(Color l, Color r) { return new Vector4(l.r, l.g, l.b, l.a) == new Vector4(r.r, r.g, r.b, r.a); }
		public static bool operator !=(Color l, Color r) { return !(l == r); }

		public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
		public override bool Equals(object other) { return other is Color c && Equals(c); }
		/// <summary>
		/// HashCode.Combine uses a seed chosen anew for each process, so a colour's hash code
		/// changes from run to run, unlike Unity's, which depends only on the four components.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}
}
