// Stand-in for Pathfinding.GridGraph: a flat grid of square nodes round a centre, with the area and nearest-node queries and a four-neighbour A* search over walkable nodes that adds node and tag penalties.
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace Pathfinding
{
	public class GridGraph : NavGraph
	{
		// A start or end point farther than this from any node it may use gets no node, as in A*.
		const float MaxNearestNodeDistance = 100f;

		[JsonMember] public int width;
		[JsonMember] public int depth;
		[JsonMember] public float nodeSize = 1f;
		[JsonMember] public Vector3 center;

		// Row by row: the node at cell (x, z) is nodes[x + z * Width]. Null until scanned.
		public GridNode[] nodes;

		// Index steps to the neighbours: 0 is -z, 1 is +x, 2 is +z, 3 is -x, then the diagonals.
		public readonly int[] neighbourOffsets = new int[8];
		public readonly int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };
		public readonly int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };

		int searchStamp;
		int[] openedStamp;
		int[] closedStamp;
		long[] costSoFar;
		int[] cameFrom;

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Depth
		{
			get { return depth; }
			set { depth = value; }
		}

		internal override void ScanInternal(ref int _nextNodeIndex)
		{
			int count = Math.Max(width, 0) * Math.Max(depth, 0);
			nodes = new GridNode[count];
			for (int z = 0; z < depth; z++)
			{
				for (int x = 0; x < width; x++)
				{
					int index = x + z * width;
					GridNode node = new GridNode(this, _nextNodeIndex++, index);
					node.position = (Int3)CellCenter(x, z);
					nodes[index] = node;
				}
			}
			neighbourOffsets[0] = -width;
			neighbourOffsets[1] = 1;
			neighbourOffsets[2] = width;
			neighbourOffsets[3] = -1;
			neighbourOffsets[4] = -width + 1;
			neighbourOffsets[5] = width + 1;
			neighbourOffsets[6] = width - 1;
			neighbourOffsets[7] = -width - 1;
			openedStamp = new int[count];
			closedStamp = new int[count];
			costSoFar = new long[count];
			cameFrom = new int[count];
			searchStamp = 0;
		}

		// Every node whose centre lies inside the box, column by column (x outer, z inner); null when not scanned.
		public List<GraphNode> GetNodesInArea(Bounds b)
		{
			if (!Scanned())
			{
				return null;
			}
			List<GraphNode> inArea = new List<GraphNode>();
			Vector3 min = ToGrid(b.min);
			Vector3 max = ToGrid(b.max);
			int minX = Math.Max(Mathf.FloorToInt(min.x - 0.5f), 0);
			int maxX = Math.Min(Mathf.CeilToInt(max.x - 0.5f), width - 1);
			int minZ = Math.Max(Mathf.FloorToInt(min.z - 0.5f), 0);
			int maxZ = Math.Min(Mathf.CeilToInt(max.z - 0.5f), depth - 1);
			for (int x = minX; x <= maxX; x++)
			{
				for (int z = minZ; z <= maxZ; z++)
				{
					GridNode node = nodes[x + z * width];
					if (b.Contains((Vector3)node.position))
					{
						inArea.Add(node);
					}
				}
			}
			return inArea;
		}

		// The node of the cell under the point, the point clamped onto the grid first; no node when not scanned.
		public NNInfo GetNearest(Vector3 position)
		{
			if (!Scanned() || nodes.Length == 0)
			{
				return new NNInfo();
			}
			Vector3 g = ToGrid(position);
			int x = Mathf.Clamp(Mathf.FloorToInt(g.x), 0, width - 1);
			int z = Mathf.Clamp(Mathf.FloorToInt(g.z), 0, depth - 1);
			return new NNInfo(nodes[x + z * width]);
		}

		internal GridNode GetNeighbour(GridNode _node, int _direction)
		{
			if (!Scanned() || _direction < 0 || _direction >= neighbourXOffsets.Length)
			{
				return null;
			}
			int x = _node.NodeInGridIndex % width + neighbourXOffsets[_direction];
			int z = _node.NodeInGridIndex / width + neighbourZOffsets[_direction];
			if (x < 0 || x >= width || z < 0 || z >= depth)
			{
				return null;
			}
			return nodes[x + z * width];
		}

		// The node the path may use that lies nearest the point: the cell under it, or else the closest one found ring by ring.
		internal GridNode GetNearestUsable(Vector3 _point, Path _path)
		{
			if (!Scanned() || nodes.Length == 0)
			{
				return null;
			}
			Vector3 g = ToGrid(_point);
			int cx = Mathf.Clamp(Mathf.FloorToInt(g.x), 0, width - 1);
			int cz = Mathf.Clamp(Mathf.FloorToInt(g.z), 0, depth - 1);
			GridNode best = null;
			float bestDistance = MaxNearestNodeDistance;
			int maxRing = Math.Max(width, depth);
			for (int ring = 0; ring <= maxRing && (ring - 1) * nodeSize <= bestDistance; ring++)
			{
				for (int x = cx - ring; x <= cx + ring; x++)
				{
					int step = x == cx - ring || x == cx + ring ? 1 : Math.Max(2 * ring, 1);
					for (int z = cz - ring; z <= cz + ring; z += step)
					{
						if (x < 0 || x >= width || z < 0 || z >= depth)
						{
							continue;
						}
						GridNode node = nodes[x + z * width];
						if (!_path.CanTraverse(node))
						{
							continue;
						}
						float distance = (ClosestPointOnNode(node, _point) - _point).magnitude;
						if (distance <= bestDistance && (best == null || distance < bestDistance))
						{
							best = node;
							bestDistance = distance;
						}
					}
				}
			}
			return best;
		}

		// The point moved into the node's square, at the node's height.
		internal Vector3 ClosestPointOnNode(GridNode _node, Vector3 _point)
		{
			Vector3 c = (Vector3)_node.position;
			float half = nodeSize * 0.5f;
			return new Vector3(Mathf.Clamp(_point.x, c.x - half, c.x + half), c.y, Mathf.Clamp(_point.z, c.z - half, c.z + half));
		}

		// A* from start to end over the four side neighbours the path may use. A step costs the node size in millimetres plus
		// the entered node's penalty and tag penalty. Returns the nodes from start to end, or null when the end can't be reached.
		internal List<GraphNode> FindPath(GridNode _start, GridNode _end, Path _path)
		{
			searchStamp++;
			long stepCost = Math.Max(1L, (long)Math.Round(nodeSize * Int3.Precision));
			PriorityQueue<int, (long, long)> open = new PriorityQueue<int, (long, long)>();
			int startIndex = _start.NodeInGridIndex;
			int endIndex = _end.NodeInGridIndex;
			openedStamp[startIndex] = searchStamp;
			costSoFar[startIndex] = 0;
			cameFrom[startIndex] = -1;
			long h0 = Heuristic(_start, _end);
			open.Enqueue(startIndex, (h0, h0));
			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (closedStamp[current] == searchStamp)
				{
					continue;
				}
				closedStamp[current] = searchStamp;
				if (current == endIndex)
				{
					List<GraphNode> result = new List<GraphNode>();
					for (int i = current; i != -1; i = cameFrom[i])
					{
						result.Add(nodes[i]);
					}
					result.Reverse();
					return result;
				}
				GridNode node = nodes[current];
				for (int dir = 0; dir < 4; dir++)
				{
					GridNode next = GetNeighbour(node, dir);
					if (next == null || closedStamp[next.NodeInGridIndex] == searchStamp || !_path.CanTraverse(next))
					{
						continue;
					}
					int n = next.NodeInGridIndex;
					long cost = costSoFar[current] + stepCost + _path.GetTraversalCost(next);
					if (openedStamp[n] == searchStamp && costSoFar[n] <= cost)
					{
						continue;
					}
					openedStamp[n] = searchStamp;
					costSoFar[n] = cost;
					cameFrom[n] = current;
					long h = Heuristic(next, _end);
					open.Enqueue(n, (cost + h, h));
				}
			}
			return null;
		}

		static long Heuristic(GridNode _a, GridNode _b)
		{
			return Math.Abs((long)_a.position.x - _b.position.x) + Math.Abs((long)_a.position.z - _b.position.z);
		}

		bool Scanned()
		{
			return nodes != null && width > 0 && depth > 0 && nodes.Length == width * depth;
		}

		Vector3 CellCenter(int _x, int _z)
		{
			return new Vector3(center.x + (_x + 0.5f - width * 0.5f) * nodeSize, center.y, center.z + (_z + 0.5f - depth * 0.5f) * nodeSize);
		}

		// World point to grid space, where cell (x, z) spans x..x+1 and z..z+1.
		Vector3 ToGrid(Vector3 _world)
		{
			return new Vector3((_world.x - center.x) / nodeSize + width * 0.5f, _world.y - center.y, (_world.z - center.z) / nodeSize + depth * 0.5f);
		}
	}
}
