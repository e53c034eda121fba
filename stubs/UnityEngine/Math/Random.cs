// Stand-in for UnityEngine.Random: seedable global random source with Unity's Range/value semantics.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int s_Seed = Environment.TickCount;
		private static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get => s_Seed;
			set
			{
				s_Seed = value;
				s_Rng = new System.Random(value);
			}
		}

		// Uniform in [0, 1], both ends included.
		private static float Next01()
		{
			return s_Rng.Next(0, 16777217) / 16777216f;
		}

		public static float value => Next01();

		public static float Range(float min, float max)
		{
			return min + (max - min) * Next01();
		}

		// max is exclusive; when min > max the result lies in (max, min].
		public static int Range(int min, int max)
		{
			int r;
			if (min < max)
			{
				r = s_Rng.Next(min, max);
			}
			else if (min > max)
			{
				r = min - s_Rng.Next(0, min - max);
			}
			else
			{
				r = min;
			}
			return r;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(s_Rng.NextDouble());
				Vector2 p = new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
				return p;
			}
		}
	}
}
