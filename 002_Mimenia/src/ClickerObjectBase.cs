using UnityEngine;

// Base of the things a player taps to collect on the map; PlayPuff shows a particle effect
// (a puff, confetti) from the "particles" pool for a few seconds.
public class ClickerObjectBase : MonoBehaviour
{
	public static void PlayPuff(Vector3 _position, string _effect)
	{
		SpawnPool pool = PoolManager.Pools.ContainsKey("particles") ? PoolManager.Pools["particles"] : PoolManager.Pools.Create("particles");
		Transform effect = pool.Spawn(_effect);
		if (effect == null) return;
		effect.position = _position;
		foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
			particles.Play();
		// The effect goes back to the pool after 4 seconds whether or not its particles are done.
		pool.Despawn(effect, 4f);
	}
}
