// Stand-in for spine-unity's SkeletonAnimation: keeps its skeleton data and the name of the animation it plays
// (nothing is drawn). The game names it both as Spine.Unity.SkeletonAnimation and as the older global
// SkeletonAnimation; the global one derives from the other so that both lookups find the same component.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;

		[SerializeField] string _animationName;

		public bool valid { get; private set; }

		public string AnimationName
		{
			get { return _animationName; }
			set { _animationName = value; }
		}

		void Awake()
		{
			Reset();
		}

		// Rebuilds the skeleton from skeletonDataAsset; the animation set before plays on.
		public virtual void Reset()
		{
			valid = skeletonDataAsset != null;
		}
	}
}

public class SkeletonAnimation : Spine.Unity.SkeletonAnimation
{
}
