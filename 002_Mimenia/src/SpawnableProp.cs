using UnityEngine;
using System.Collections;
using Mimenia.SDK;


/// <summary>
/// Prop that expires after it's lifetime
/// OR can be expired by the end of custom routine 
/// (eg. a particle effect ended)
/// </summary>
public class SpawnableProp : MonoBehaviour
{
	public delegate void EventHandler();

	///<summary>Called before expiration handle is sent back to SpawnPool</summary>
	public EventHandler	onDespawn;

	/// <summary>
	/// Set on spawn; Despawn needs it, so it must not be called before the prop has been spawned.
	/// </summary>
	protected SpawnPool pool;
	/// <summary>
	/// Cached copies of transform and gameObject that hide the inherited properties, filled in
	/// Awake.
	/// </summary>
	protected Transform 	transform;
	protected GameObject 	gameObject;

	protected virtual void Awake()
	{
		transform = base.transform;
		gameObject = base.gameObject;
	}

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
		// Cleared after firing so that a handler runs only once, even when the pooled instance is
		// reused.
		if (onDespawn != null)
		{
			onDespawn();
			onDespawn = null;
		}

		pool.Despawn(transform, pool.transform);
	}

	/// <summary>
	/// Expire the prop after DurationRoutine is fully executed
	/// </summary>	
	protected virtual IEnumerator ExpireRoutine()
	{
		yield return StartCoroutine(DurationRoutine());
		Despawn();
	}

	/// <summary>
	/// Custom coroutine for the prop to wait for, before expiring
	/// </summary>
	protected virtual IEnumerator DurationRoutine()
	{
		// The default waits a single frame, so the base prop expires on the frame after the expire
		// routine starts.
		yield return null;
	}
}
