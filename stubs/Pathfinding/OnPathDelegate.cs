// Stand-in for Pathfinding.OnPathDelegate: the callback a Seeker calls with a finished path.
namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);
}
