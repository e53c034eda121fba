using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A unit walking the town (cars, passers-by): its own speed, local avoidance against every other
// town unit, and, with MoveAroundWithNavigator, wandering over the nav grid through a NavAgent
// instead of in straight lines.
public class TownUnit : Unit
{
	private static readonly List<Unit> existing = new List<Unit>();

	public float Speed = 1f;

	public bool MoveAroundWithNavigator;

	private Coroutine navigatorRoutine;

	protected override float GetSpeed()
	{
		return Speed;
	}

	protected override List<Unit> GetOthers()
	{
		return existing;
	}

	protected virtual void OnEnable()
	{
		if (!existing.Contains(this)) existing.Add(this);
	}

	protected override void OnDisable()
	{
		existing.Remove(this);
		navigatorRoutine = null;
		base.OnDisable();
	}

	public override void StopWalking()
	{
		StopNavigator();
		base.StopWalking();
	}

	public override void MoveAround(Vector3 _center, Vector2 _area)
	{
		if (!MoveAroundWithNavigator)
		{
			base.MoveAround(_center, _area);
			return;
		}
		StopWalking();
		if (gameObject.activeSelf) navigatorRoutine = StartCoroutine(NavigatorRoutine(_center, _area));
	}

	// Picks a random point of the area (local to the parent), lets the NavAgent walk there, waits
	// WaitMin..WaitMax seconds, and goes on.
	private IEnumerator NavigatorRoutine(Vector3 _center, Vector2 _area)
	{
		NavAgent agent = GetComponent<NavAgent>();
		if (agent == null) agent = gameObject.AddComponent<NavAgent>();
		agent.onMove = _point => appearance.OnMove(_point);
		agent.onStop = () => appearance.OnStop();
		while (true)
		{
			Vector3 local = _center + new Vector3(Random.Range(-0.5f, 0.5f) * _area.x, 0f, Random.Range(-0.5f, 0.5f) * _area.y);
			Vector3 destination = Trans.parent != null ? Trans.parent.TransformPoint(local) : local;
			IsMoving = true;
			if (agent.MoveToPoint(destination))
			{
				while (agent.IsMoving())
				{
					yield return null;
				}
			}
			IsMoving = false;
			appearance.OnStop();
			yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));
			while (IsPaused)
			{
				yield return null;
			}
		}
	}

	private void StopNavigator()
	{
		if (navigatorRoutine == null) return;
		StopCoroutine(navigatorRoutine);
		navigatorRoutine = null;
		NavAgent agent = GetComponent<NavAgent>();
		if (agent != null) agent.Stop();
	}
}
