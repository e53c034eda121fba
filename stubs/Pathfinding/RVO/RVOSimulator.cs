// Stand-in for Pathfinding.RVO.RVOSimulator: the scene component of A*'s local avoidance; the game only imports its namespace, so it holds nothing and steers nothing.
using UnityEngine;

namespace Pathfinding.RVO
{
	public class RVOSimulator : MonoBehaviour
	{
	}
}
