// Stand-in for Pathfinding.NavGraph: the base of the graphs A* holds; each one builds its nodes when scanned.
namespace Pathfinding
{
	public abstract class NavGraph
	{
		// Builds the nodes afresh, numbering them from _nextNodeIndex on.
		internal abstract void ScanInternal(ref int _nextNodeIndex);
	}
}
