using UnityEngine;
using System.Collections;


/// <summary>
/// Shuriken version of SpawnableProp
/// Spawnable that expires when the underlying Shuriken system expires
/// Can also have a set position/rotation target that it is attached to
/// </summary>
public class SpawnableShuriken : SpawnableProp
{	
	[SerializeField] protected	bool 	constrainSpecificRotation;
	[SerializeField] protected	Vector3 targetRotationEulers;

	public	ParticleSystem	particleSystem {get; protected set;}
	protected 	Transform 		target;
	protected 	bool 			alive;
	protected 	Quaternion 		targetRotation; 


	protected override void Awake()
	{	
		base.Awake();

		//Find the Shuriken system. 
		//No root => it is the direct child of the "expired system root" (or the script attached to it).
		particleSystem 	= GetComponent<ParticleSystem>() ? GetComponent<ParticleSystem>() : transform.GetChild(0).GetComponent<ParticleSystem>();
		targetRotation 	= Quaternion.Euler(targetRotationEulers);
	}


	protected override void OnSpawned(SpawnPool spawnPool)
	{
		base.OnSpawned(spawnPool);

		// Marked alive before the routines start; FollowTarget stops as soon as this becomes false
		// on despawn.
		alive = true;
		StartCoroutine(ExpireRoutine());
	}

	protected override void OnDespawned()
	{
		base.OnDespawned();

		// Clearing the particles keeps old ones from showing when the instance is next spawned.
		if(particleSystem)
			particleSystem.Clear(true);

		alive 	= false;
		target	= null;
	}

	/// <summary>
	/// Set the spawnable's position/rotation to be attached to a target
	/// </summary>
	public void SetTarget(Transform target)
	{
		this.target	= target;
		StartCoroutine(FollowTarget());
	}

	/// <summary>
	/// Attach to a target until target goes out of scope or the prop expires
	/// </summary>
	protected virtual IEnumerator FollowTarget()
	{
		// Stops following once the target is destroyed or inactive, or the prop has expired, and
		// then despawns the prop.
		while (alive && target && target.gameObject.activeInHierarchy)
		{
			transform.position 	= target.position;
			transform.rotation 	= constrainSpecificRotation ? targetRotation : target.rotation;
			yield return null; 	
		}
		Despawn();	
	}

	/// <summary>
	/// Wait for Shuriken system to fully expire before handing control back to SpawnPool
	/// </summary>
	protected override IEnumerator DurationRoutine()
	{
		// Polls every half second, so the prop can outlive its last particle by up to 0.5 s.
		while(particleSystem.IsAlive(true))
			yield return new WaitForSeconds(0.5f);
	}
}
