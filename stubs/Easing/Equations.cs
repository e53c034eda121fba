// Stand-in for the Easing library: the easing functions the game calls.
using UnityEngine;

namespace Easing
{
	public static class Equations
	{
		public static float easeInOutSine(float start, float end, float value)
		{
			return start + (end - start) * 0.5f * (1f - Mathf.Cos(Mathf.PI * value));
		}
	}
}
