using UnityEngine;

// The part of Map that finds room for a building dropped where it may not stand.
public partial class Map
{
	// How far, in cells, the search goes from the drop point.
	private const int FreeSpaceSearchRadius = 10;

	/// <summary>
	/// The free place nearest to _position where _object may stand (Map.CheckFreeSpace), looked for
	/// ring by ring around the drop point, one cell at a time, snapped to the grid. False, with
	/// _free left at the snapped drop point, when there is none within the search radius.
	/// </summary>
	public static bool FindFreeSpace(MapObject _object, Vector3 _position, out Vector3 _free)
	{
		_free = _object != null ? SnapToNavGrid(_position, _object.MapSize) : _position;
		if (_object == null)
			return false;

		var origin = _free;
		if (CheckFreeSpace(_object, origin))
			return true;

		for (var ring = 1; ring <= FreeSpaceSearchRadius; ring++)
		{
			var found = false;
			var best = origin;
			var bestDistance = float.MaxValue;

			for (var x = -ring; x <= ring; x++)
			{
				for (var z = -ring; z <= ring; z++)
				{
					// Only the cells on the ring's edge; the inner ones were tried before.
					if (Mathf.Abs(x) != ring && Mathf.Abs(z) != ring)
						continue;

					var candidate = origin + new Vector3(x, 0f, z);
					var distance = (candidate - _position).sqrMagnitude;
					if (distance >= bestDistance || !CheckFreeSpace(_object, candidate))
						continue;

					found = true;
					best = candidate;
					bestDistance = distance;
				}
			}

			if (found)
			{
				_free = best;
				return true;
			}
		}

		return false;
	}
}
