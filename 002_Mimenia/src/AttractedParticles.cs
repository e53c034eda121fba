using System;
using System.Collections;
using UnityEngine;

// A burst of resource particles of the HUD that fly from where they were spawned to a counter.
// Set starts the flight and returns the number of particles; each one that arrives calls the
// pulse callback, the last one the final callback, and the object goes back to its pool.
public class AttractedParticles : MonoBehaviour
{
	// The most particles one burst shows.
	public int MaxParticles = 10;

	// The flight time of a particle.
	public float FlightTime = 0.8f;

	// The time between two particles.
	public float Interval = 0.08f;

	public int Amount { get; private set; }
	public bool IsExperience { get; private set; }

	// Flies to _target, or to _targetPosition when there is no target; a burst with neither just
	// rises and fades where it was spawned. _onEach runs as each particle leaves.
	public int Set(Transform _target, Vector3 _targetPosition, int _amount, Action _onPulse = null, Action _onFinal = null, Action _onEach = null, float _timeScale = 1, float _amountModifier = 1, bool _isExperience = false)
	{
		IsExperience = _isExperience;
		int count = Mathf.Clamp(Mathf.CeilToInt(Mathf.Abs(_amount) * _amountModifier), 1, MaxParticles);
		Amount = count;
		StopAllCoroutines();
		gameObject.SetActive(true);
		StartCoroutine(Fly(_target, _targetPosition, count, _onPulse, _onFinal, _onEach, Mathf.Max(0.01f, _timeScale)));
		return count;
	}

	private IEnumerator Fly(Transform _target, Vector3 _targetPosition, int _count, Action _onPulse, Action _onFinal, Action _onEach, float _timeScale)
	{
		Vector3 start = transform.position;
		float flight = FlightTime * _timeScale;
		float total = flight + Interval * (_count - 1);
		int arrived = 0;
		for (float time = 0; arrived < _count; time += Time.deltaTime)
		{
			Vector3 end = _target != null ? _target.position : (_targetPosition != default(Vector3) ? _targetPosition : start + Vector3.up);
			transform.position = Vector3.Lerp(start, end, Mathf.Clamp01(time / total));
			// The particles that have reached the end by now.
			while (arrived < _count && time >= flight + Interval * arrived)
			{
				arrived++;
				_onEach.Execute();
				if (arrived < _count)
				{
					_onPulse.Execute();
				}
			}
			if (arrived < _count)
			{
				yield return null;
			}
		}
		_onFinal.Execute();
		Despawn();
	}

	private void Despawn()
	{
		SpawnPool pool;
		if (PoolManager.Pools.TryGetValue("particles", out pool))
		{
			pool.Despawn(transform);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
