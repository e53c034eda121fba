/*
 * Sets the SkeletonAnimation's asset to the one stored under "skel" in the entity data, then
 * resets the animation.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class SkeletonHandle: MonoBehaviour, IEntityView {
	public SkeletonAnimation Skeleton;

	private void Reset(){
		Skeleton = GetComponent<SkeletonAnimation>();
	}

	#region IEntityView implementation

	public void Init(EntityBase _base, EntityData _data) {
		Skeleton.skeletonDataAsset = _FilterValuesHelper.GetValue<SkeletonDataAsset>(_data, "skel", null);
		Skeleton.Reset();
	}

	#endregion

}
