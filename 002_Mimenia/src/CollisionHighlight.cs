using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

// The cells under a building being dragged: each cell is marked free or blocked by the map's own
// placement rule (Map.NodeIsAvailable), so the player sees where the drop would collide. With the
// special rules of houses, farms and factories the safety ring around the footprint is shown too.
// HideCollisions clears it when the drag ends.
public class CollisionHighlight : MonoBehaviour
{
	public static CollisionHighlight instance;

	public bool IsShown { get; private set; }
	// The building whose cells are shown, or null.
	public MapObject Target { get; private set; }
	public readonly List<GraphNode> Free = new List<GraphNode>();
	public readonly List<GraphNode> Blocked = new List<GraphNode>();
	// The safety ring cells, shown only with the special rules.
	public readonly List<GridNode> Ring = new List<GridNode>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void ShowCollisions(MapObject _mapObject, List<GraphNode> _nodes, bool _specialRules)
	{
		Clear();
		if (_mapObject == null || _nodes == null)
		{
			HideCollisions();
			return;
		}

		Target = _mapObject;
		foreach (var node in _nodes)
		{
			if (Map.NodeIsAvailable(_mapObject, node))
				Free.Add(node);
			else
				Blocked.Add(node);
		}

		if (_specialRules)
		{
			var ring = Map.GetSafetyNodes(_mapObject.BoundingBoxCeiled);
			if (ring != null)
				Ring.AddRange(ring);
		}

		transform.position = _mapObject.transform.position;
		IsShown = true;
		gameObject.SetActive(true);
	}

	public void HideCollisions()
	{
		Clear();
		IsShown = false;
		gameObject.SetActive(false);
	}

	private void Clear()
	{
		Target = null;
		Free.Clear();
		Blocked.Clear();
		Ring.Clear();
	}
}
