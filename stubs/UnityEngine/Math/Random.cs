// Stand-in for Unity's Random (UnityEngine): real maths, only the members that the game calls.
namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random generator = new System.Random();

		public static void InitState(int seed) { generator = new System.Random(seed); }

		// In [0,1], both ends included as in Unity.
		public static float value { get { return (float)(generator.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive) return generator.Next(minInclusive, maxExclusive);
			if (minInclusive == maxExclusive) return minInclusive;
			return generator.Next(maxExclusive, minInclusive) + 1;
		}
	}
}
