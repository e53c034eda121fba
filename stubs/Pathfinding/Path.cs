// Stand-in for Pathfinding.Path: one path request from a start point to an end point and its result, the nodes passed and their positions, or the error flag when no route was found.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();

		internal readonly Vector3 startPoint;
		internal readonly Vector3 endPoint;
		internal readonly int enabledTags;
		internal readonly int[] tagPenalties;
		internal readonly OnPathDelegate callback;
		internal GridGraph graph;
		internal GridNode startNode;
		internal GridNode endNode;

		internal Path(Vector3 _start, Vector3 _end, int _enabledTags, int[] _tagPenalties, OnPathDelegate _callback)
		{
			startPoint = _start;
			endPoint = _end;
			enabledTags = _enabledTags;
			tagPenalties = _tagPenalties;
			callback = _callback;
		}

		public bool error { get; private set; }

		internal string errorLog { get; private set; }

		// A node the path may go through: walkable, with a tag the requester allows.
		internal bool CanTraverse(GraphNode _node)
		{
			return _node.Walkable && _node.Tag < 32 && ((enabledTags >> (int)_node.Tag) & 1) != 0;
		}

		// What entering the node costs besides the step: its penalty and its tag's penalty.
		internal long GetTraversalCost(GraphNode _node)
		{
			long cost = _node.Penalty;
			if (tagPenalties != null && _node.Tag < tagPenalties.Length)
			{
				cost += tagPenalties[_node.Tag];
			}
			return cost < 0 ? 0 : cost;
		}

		// Finds the route over the grid graph holding the nearest usable start node.
		internal void Calculate(AstarData _data)
		{
			float best = float.MaxValue;
			foreach (NavGraph g in _data.graphs ?? new NavGraph[0])
			{
				GridGraph grid = g as GridGraph;
				if (grid == null)
				{
					continue;
				}
				GridNode node = grid.GetNearestUsable(startPoint, this);
				if (node == null)
				{
					continue;
				}
				float distance = (grid.ClosestPointOnNode(node, startPoint) - startPoint).sqrMagnitude;
				if (distance < best)
				{
					best = distance;
					graph = grid;
					startNode = node;
				}
			}
			if (startNode == null)
			{
				Fail("Couldn't find a close node to the start point");
				return;
			}
			endNode = graph.GetNearestUsable(endPoint, this);
			if (endNode == null)
			{
				Fail("Couldn't find a close node to the end point");
				return;
			}
			List<GraphNode> found = graph.FindPath(startNode, endNode, this);
			if (found == null)
			{
				Fail("Searched whole area but could not find target");
				return;
			}
			path = found;
			foreach (GraphNode node in path)
			{
				vectorPath.Add((Vector3)node.position);
			}
		}

		internal void Fail(string _message)
		{
			error = true;
			errorLog = _message;
			path.Clear();
			vectorPath.Clear();
		}
	}
}
