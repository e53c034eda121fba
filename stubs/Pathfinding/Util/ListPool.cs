// Stand-in for Pathfinding.Util.ListPool: hands out cleared lists and takes them back for reuse.
using System;
using System.Collections.Generic;

namespace Pathfinding.Util
{
	public static class ListPool<T>
	{
		static readonly Stack<List<T>> pool = new Stack<List<T>>();
		static readonly HashSet<List<T>> inPool = new HashSet<List<T>>();

		public static List<T> Claim()
		{
			if (pool.Count == 0)
			{
				return new List<T>();
			}
			List<T> list = pool.Pop();
			inPool.Remove(list);
			return list;
		}

		public static void Release(List<T> list)
		{
			if (!inPool.Add(list))
			{
				throw new InvalidOperationException("You are trying to pool a list twice. Please make sure that you only pool it once.");
			}
			list.Clear();
			pool.Push(list);
		}
	}
}
