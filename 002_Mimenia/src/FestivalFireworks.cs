using System;
using UnityEngine;

// The festival's fireworks: when they are switched on they play their particles, and everyone
// listening (the sound manager's fanfare) hears of it.
public class FestivalFireworks : MonoBehaviour
{
	public static event Action OnFireworksPlay;

	private void OnEnable()
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.Play();
		}
		OnFireworksPlay.Execute();
	}
}
