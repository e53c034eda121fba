// Stand-in for Pathfinding.AstarMath: the math helpers of A*, here the cubic Bezier point.
using UnityEngine;

namespace Pathfinding
{
	public static class AstarMath
	{
		public static Vector3 CubicBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}
	}
}
