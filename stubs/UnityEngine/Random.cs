// Stands in for UnityEngine.Random (seedable; max exclusive for ints, inclusive for floats, as in the engine).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		/// <summary>
		/// A seed gives System.Random's sequence here, not the numbers the engine's own generator
		/// gives for that seed.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static int seed { set { InitState(value); } }

		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max < min) return max + 1 + rng.Next(min - max);
			return rng.Next(min, max);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}
}
