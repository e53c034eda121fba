using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
	/// <summary>
	/// Finds the shortest run of cells on a road's grid (steps of CellWidth and CellHeight, no
	/// diagonals) from a start cell to a target cell. A cell can be passed when the road already has
	/// it or when a new tile may be laid there (RoadPoint.IsAvailible over real grid nodes). Cells the
	/// road has keep their own RoadPoint; new cells get a new one.
	/// </summary>
	public class RoadSearcher
	{
		// Cells looked at before the search gives up on an unreachable target.
		private const int MaxVisited = 10000;

		private readonly RoadBase road;
		private readonly RoadPoint start;

		public RoadSearcher(RoadBase _road, RoadPoint _start)
		{
			road = _road;
			start = _start;
		}

		/// <summary>
		/// The cells from the start to the target, both included; empty when there is no start or
		/// no way.
		/// </summary>
		public List<RoadPoint> FindPath(RoadPoint _target)
		{
			var result = new List<RoadPoint>();
			if (road == null || start == null || _target == null)
				return result;

			var startKey = Key(start.Point);
			var targetKey = Key(_target.Point);
			var cells = new Dictionary<(int x, int y), RoadPoint> { { startKey, start } };
			var cameFrom = new Dictionary<(int x, int y), (int x, int y)>();
			var cost = new Dictionary<(int x, int y), int> { { startKey, 0 } };
			var open = new List<(int x, int y)> { startKey };
			var closed = new HashSet<(int x, int y)>();

			while (open.Count > 0 && closed.Count < MaxVisited)
			{
				// The open cell with the lowest cost plus distance left goes next (A*).
				var best = 0;
				for (var i = 1; i < open.Count; i++)
				{
					if (Score(open[i], cost, targetKey) < Score(open[best], cost, targetKey))
						best = i;
				}
				var current = open[best];
				open.RemoveAt(best);

				if (current == targetKey)
				{
					for (var key = current; ; key = cameFrom[key])
					{
						result.Add(cells[key]);
						if (key == startKey)
							break;
					}
					result.Reverse();
					return result;
				}

				closed.Add(current);
				foreach (var step in Steps)
				{
					var next = (current.x + step.x, current.y + step.y);
					if (closed.Contains(next))
						continue;

					RoadPoint cell;
					if (!cells.TryGetValue(next, out cell))
					{
						cell = next == targetKey ? _target : Cell(next);
						if (cell == null)
						{
							closed.Add(next);
							continue;
						}
						cells[next] = cell;
					}

					var nextCost = cost[current] + 1;
					int known;
					if (cost.TryGetValue(next, out known) && known <= nextCost)
						continue;

					cost[next] = nextCost;
					cameFrom[next] = current;
					if (!open.Contains(next))
						open.Add(next);
				}
			}

			return result;
		}

		private static readonly (int x, int y)[] Steps = { (1, 0), (-1, 0), (0, 1), (0, -1) };

		private static int Score((int x, int y) _cell, Dictionary<(int x, int y), int> _cost, (int x, int y) _target)
		{
			return _cost[_cell] + Mathf.Abs(_target.x - _cell.x) + Mathf.Abs(_target.y - _cell.y);
		}

		// The cell's index on the road's grid.
		private (int x, int y) Key(Vector2 _point)
		{
			return (Mathf.RoundToInt(_point.x / road.CellWidth), Mathf.RoundToInt(_point.y / road.CellHeight));
		}

		// The road's own point for a cell it has, a new point where a tile may be laid, or null.
		private RoadPoint Cell((int x, int y) _key)
		{
			var point = new Vector2((float)System.Math.Round(_key.x * road.CellWidth, 1), (float)System.Math.Round(_key.y * road.CellHeight, 1));
			foreach (var existing in road.Points.Values)
			{
				if (Key(existing.Point) == _key)
					return existing;
			}

			var cell = new RoadPoint(point, road);
			if (cell.GetPointNodes().Count == 0 || !cell.IsAvailible())
				return null;
			return cell;
		}
	}
}
