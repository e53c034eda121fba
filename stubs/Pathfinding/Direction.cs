// Stand-in for Pathfinding.Direction, the game's own addition to A*: the four grid sides, numbered as GridGraph.neighbourOffsets (UP is -z, LEFT +x, DOWN +z, RIGHT -x).
namespace Pathfinding
{
	public enum Direction
	{
		UP = 0,
		LEFT = 1,
		DOWN = 2,
		RIGHT = 3
	}
}
