// Stand-in for Pathfinding.GridNode: a cell of a GridGraph, knowing its index in the graph's node array.
namespace Pathfinding
{
	public class GridNode : GraphNode
	{
		internal readonly GridGraph graph;
		readonly int nodeInGridIndex;

		internal GridNode(GridGraph _graph, int _nodeIndex, int _nodeInGridIndex) : base(_nodeIndex)
		{
			graph = _graph;
			nodeInGridIndex = _nodeInGridIndex;
		}

		// x + z * Width of the cell.
		public int NodeInGridIndex
		{
			get { return nodeInGridIndex; }
		}

		public override GraphNode GetNeighboor(Direction _direction)
		{
			return graph.GetNeighbour(this, (int)_direction);
		}
	}
}
