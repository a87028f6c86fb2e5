// Stand-in for Unity's Rect (UnityEngine): real maths, only the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Rect : IEquatable<Rect>
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }

		public bool Contains(Vector2 point)
		{
			// Negative width or height still contain points here; Unity's Contains(Vector2) takes
			// no inverse rectangle and returns false for it.
			return point.x >= Math.Min(x, xMax) && point.x < Math.Max(x, xMax) && point.y >= Math.Min(y, yMax) && point.y < Math.Max(y, yMax);
		}

		public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
		public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }

		public bool Equals(Rect o) { return x == o.x && y == o.y && width == o.width && height == o.height; }
		public override bool Equals(object other) { return other is Rect r && Equals(r); }
		public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
