using System;

namespace Mimenia.SDK
{
	// The game's random source over UnityEngine.Random: every value drawn is reported through OnNext, with the
	// stack that drew it, so a replay can log the draws it depends on.
	public static class Random
	{
		public static event Action<float, string> OnNext;

		public static int seed
		{
			get { return UnityEngine.Random.seed; }
			set { UnityEngine.Random.seed = value; }
		}

		public static float value
		{
			get { return Report(UnityEngine.Random.value); }
		}

		public static UnityEngine.Vector2 insideUnitCircle
		{
			get
			{
				UnityEngine.Vector2 point = UnityEngine.Random.insideUnitCircle;
				Report(point.x);
				return point;
			}
		}

		public static float Range(float _min, float _max)
		{
			return Report(UnityEngine.Random.Range(_min, _max));
		}

		public static int Range(int _min, int _max)
		{
			int result = UnityEngine.Random.Range(_min, _max);
			Report(result);
			return result;
		}

		private static float Report(float _value)
		{
			if (OnNext != null)
				OnNext(_value, Environment.StackTrace);
			return _value;
		}
	}
}
