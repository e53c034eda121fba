// Stand-in for spine-unity's SkeletonDataAsset: the skeleton data asset (empty: the art is not in the project). The
// global name is the older spine-unity one the game also uses.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
	}
}

public class SkeletonDataAsset : Spine.Unity.SkeletonDataAsset
{
}
