using UnityEngine;
using Mimenia.SDK;


/// <summary>
/// UI version of SpawnableProp
/// Has no custom expire/durationRoutine, so a corresponding expiration must be manually called for it to be despawned
/// </summary>
public class SpawnableUI : MonoBehaviour
{
	protected SpawnPool pool;

	protected virtual void OnSpawned(SpawnPool pool)
	{
		this.pool = pool;
	}

	protected virtual void OnDespawned()
	{
	}

	/// <summary>
	/// Expire the prop, returning control to SpawnPool and hiding the object
	/// </summary>
	public virtual void Despawn()
	{
		// The pool must have been set by OnSpawned before this is called.
		pool.Despawn(transform, pool.transform);
	}
}
