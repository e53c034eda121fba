// Stand-in for Pathfinding.AstarData: the graphs of the scene's AstarPath and the shortcut to its grid graph.
namespace Pathfinding
{
	public class AstarData
	{
		// The graphs as saved in the scene; the host fills them in before AstarPath wakes.
		public NavGraph[] graphs = new NavGraph[0];

		// The first GridGraph of graphs, set by Awake.
		public GridGraph gridGraph;

		// Loads the saved graphs: here they are already objects, so only the shortcut is set.
		public void Awake()
		{
			gridGraph = null;
			if (graphs == null)
			{
				graphs = new NavGraph[0];
			}
			foreach (NavGraph graph in graphs)
			{
				GridGraph grid = graph as GridGraph;
				if (grid != null)
				{
					gridGraph = grid;
					break;
				}
			}
		}
	}
}
