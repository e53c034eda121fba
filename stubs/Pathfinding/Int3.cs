// Stand-in for Pathfinding.Int3: a node position in whole millimetres (world units times 1000), as A* stores it.
using System;
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		internal const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		public Int3(int _x, int _y, int _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public static explicit operator Int3(Vector3 _v)
		{
			return new Int3((int)Math.Round(_v.x * Precision), (int)Math.Round(_v.y * Precision), (int)Math.Round(_v.z * Precision));
		}

		public static explicit operator Vector3(Int3 _v)
		{
			return new Vector3(_v.x / (float)Precision, _v.y / (float)Precision, _v.z / (float)Precision);
		}

		public override string ToString()
		{
			return "( " + x + ", " + y + ", " + z + ")";
		}
	}
}
