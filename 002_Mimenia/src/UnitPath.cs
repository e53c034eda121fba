using System;
using System.Collections.Generic;
using UnityEngine;

// Zones a unit walks between: each node is a box on the map, the time to wait there and the
// nodes it leads on to. A unit picks a random spot in the current box, walks there, waits, and
// goes on to a linked zone.
[Serializable]
public class UnitPath
{
	[Serializable]
	public class NodeData
	{
		public BoxCollider Point;
		public float WaitMin = 1.5f;
		public float WaitMax = 4.5f;

		// Indexes of the nodes this one leads to; none means any other node.
		public int[] Links = new int[0];

		public Vector3 GetPoint()
		{
			return Point != null ? Point.bounds.center : Vector3.zero;
		}

		public static implicit operator bool(NodeData _node)
		{
			return _node != null && _node.Point != null;
		}
	}

	public List<NodeData> Nodes = new List<NodeData>();

	public bool IsEmtpy()
	{
		foreach (NodeData node in Nodes)
			if (node) return false;
		return true;
	}

	public NodeData GetFirst()
	{
		foreach (NodeData node in Nodes)
			if (node) return node;
		return null;
	}

	public NodeData GetRandom()
	{
		List<NodeData> valid = Valid();
		return valid.Count > 0 ? valid[UnityEngine.Random.Range(0, valid.Count)] : null;
	}

	public BoxCollider GetNearest(Vector3 _position)
	{
		BoxCollider nearest = null;
		float best = float.MaxValue;
		foreach (NodeData node in Nodes)
		{
			if (!node) continue;
			float distance = (node.Point.bounds.center - _position).sqrMagnitude;
			if (distance < best)
			{
				best = distance;
				nearest = node.Point;
			}
		}
		return nearest;
	}

	// The node to go to from the zone _current: one of its links, at random, other than the zone
	// it came from (_previous) unless that is the only way on. The returned node also gives the
	// wait before leaving _current, taken from _current's own node.
	public NodeData GetNext(BoxCollider _current, BoxCollider _previous)
	{
		NodeData current = Find(_current);
		List<NodeData> candidates = new List<NodeData>();
		if (current != null && current.Links != null)
		{
			foreach (int link in current.Links)
				if (link >= 0 && link < Nodes.Count && Nodes[link] && Nodes[link] != current)
					candidates.Add(Nodes[link]);
		}
		if (candidates.Count == 0)
		{
			foreach (NodeData node in Valid())
				if (node != current)
					candidates.Add(node);
		}
		if (candidates.Count > 1 && _previous != null)
			candidates.RemoveAll(t => t.Point == _previous);

		NodeData next = candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : current;
		if (next == null) return null;

		return new NodeData
		{
			Point = next.Point,
			WaitMin = current != null ? current.WaitMin : next.WaitMin,
			WaitMax = current != null ? current.WaitMax : next.WaitMax,
			Links = next.Links
		};
	}

	public void DrawGizmos()
	{
		foreach (NodeData node in Nodes)
		{
			if (!node) continue;
			Bounds bounds = node.Point.bounds;
			Gizmos.DrawWireCube(bounds.center, bounds.size);
			if (node.Links == null) continue;
			foreach (int link in node.Links)
				if (link >= 0 && link < Nodes.Count && Nodes[link])
					Gizmos.DrawLine(bounds.center, Nodes[link].GetPoint());
		}
	}

	private NodeData Find(BoxCollider _point)
	{
		if (_point == null) return null;
		return Nodes.Find(t => t != null && t.Point == _point);
	}

	private List<NodeData> Valid()
	{
		return Nodes.FindAll(t => t);
	}
}
