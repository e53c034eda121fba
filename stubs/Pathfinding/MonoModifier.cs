// Stand-in for Pathfinding.MonoModifier: a component that post-processes the paths of the Seeker it is registered with.
using UnityEngine;

namespace Pathfinding
{
	public abstract class MonoModifier : MonoBehaviour
	{
		// Changes a finished path before the Seeker hands it to the caller.
		public abstract void Apply(Path p);
	}
}
