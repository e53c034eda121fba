/*
 * Base class for batch animators, whose Show may return a coroutine for callers to wait on.
 */
using UnityEngine;

public abstract class BatchAnimatorBase : MonoBehaviour
{
	public abstract Coroutine Show();
	public virtual GameObject[] GetTargets (){	return null; }
}
