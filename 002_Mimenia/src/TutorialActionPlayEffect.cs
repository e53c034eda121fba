/*
 * Spawns the named effect from the "particles" pool at the first target's view position and starts
 * all its particle systems, including inactive ones. It returns the effect to the pool after four
 * seconds, while the step completes immediately.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Отобразит пуфф по имени
/// </summary>
public class TutorialActionPlayEffect : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/PlayEffect";

	public string EffectName = "Puff";

	protected override string Autoname()
	{
		return "PlayEffect: " + EffectName;
	}
	
	protected override void Begin()
	{
		PlayEffect(Owner.Targets.First(null).ViewObjectPosition);
		Complete();
	}
	private void PlayEffect(Vector3 _position)
	{
		SpawnPool pool = PoolManager.Pools["particles"];
		Transform trans = pool.Spawn(EffectName);
		trans.transform.position = _position;
		foreach(var ps in trans.GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Play();
		}
		pool.Despawn(trans, 4.0f);
	}
}
