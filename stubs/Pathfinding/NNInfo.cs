// Stand-in for Pathfinding.NNInfo: the answer of a nearest-node query, the node found.
namespace Pathfinding
{
	public struct NNInfo
	{
		public GraphNode node;

		public NNInfo(GraphNode _node)
		{
			node = _node;
		}
	}
}
