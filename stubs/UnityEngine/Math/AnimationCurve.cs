// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): real maths, only the members that the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public partial class AnimationCurve
	{
		readonly List<Keyframe> list = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return list.ToArray(); }
			set { list.Clear(); if (value != null) list.AddRange(value); list.Sort((p, q) => p.time.CompareTo(q.time)); }
		}
		public int length { get { return list.Count; } }
		public Keyframe this[int index] { get { return list[index]; } }

		/// <summary>
		/// The new key gets zero tangents here. Unity computes smooth tangents for a key added by
		/// time and value.
		/// </summary>
		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < list.Count && list[i].time < key.time) i++;
			if (i < list.Count && list[i].time == key.time) return -1;
			list.Insert(i, key);
			return i;
		}

		// Cubic Hermite between the two keys around time, with the keys' tangents; clamped outside the keys.
		public float Evaluate(float time)
		{
			int n = list.Count;
			if (n == 0) return 0f;
			if (n == 1 || time <= list[0].time) return list[0].value;
			if (time >= list[n - 1].time) return list[n - 1].value;
			int i = 1;
			while (list[i].time < time) i++;
			Keyframe k0 = list[i - 1], k1 = list[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
