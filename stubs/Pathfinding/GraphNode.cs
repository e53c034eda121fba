// Stand-in for Pathfinding.GraphNode: a node of a navigation graph (position, walkability, tag, penalty) with the members the game added to A* for its map: the area index, the map object standing on it, the safety rings that cover it and the side neighbours.
using System.Collections;
using UnityEngine;

namespace Pathfinding
{
	public abstract class GraphNode
	{
		public Int3 position;

		// The game's area index; -1 while no Area has claimed the node.
		public int area = -1;

		// The game's MapObject standing on the node, or null. The game's type is out of reach of this assembly, so the
		// field is dynamic: callers read and write it as a MapObject and the runtime binder resolves their member calls.
		public dynamic mapObject;

		// The game's List<MapObject> of buildings whose safety ring covers the node, or null when none does.
		public IList SafetyZones;

		readonly int nodeIndex;
		bool walkable = true;
		uint tag;
		uint penalty;

		internal GraphNode(int _nodeIndex)
		{
			nodeIndex = _nodeIndex;
		}

		public int NodeIndex
		{
			get { return nodeIndex; }
		}

		public bool Walkable
		{
			get { return walkable; }
			set { walkable = value; }
		}

		public uint Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public uint Penalty
		{
			get { return penalty; }
			set { penalty = value; }
		}

		// The first live building whose safety ring covers the node (a MapObject), or null.
		public dynamic GetMapObjectBySafetyNode()
		{
			if (SafetyZones == null)
			{
				return null;
			}
			foreach (object zone in SafetyZones)
			{
				Object owner = zone as Object;
				if (owner != null)
				{
					return owner;
				}
			}
			return null;
		}

		// The node next to this one on the given side, or null at the edge of the graph.
		public abstract GraphNode GetNeighboor(Direction _direction);
	}
}
