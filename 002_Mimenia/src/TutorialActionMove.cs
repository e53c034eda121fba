/*
 * Sends the units found under the owner's targets, then under the UI targets, to Target, either
 * wandering within AreaSize around it or walking straight there. Each moved unit goes into
 * waitList with an OnStop handler. The step completes when the last unit stops, or right away when
 * WaitForComplete is off or no unit was found. Entities implementing TutorialActionMoveReactor are
 * told when their move begins and ends.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class TutorialActionMove : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/MoveUnit";

	[VectorPositioner]
	public Vector3 Target;

	[Tooltip("Размер зоны в точке назначения, в пределах которой Юнит будет перемещаться. Если оставить ноль - будет стоять на месте.")]
	public Vector2 AreaSize = Vector3.zero;

	[Tooltip("Перемещать лишь первую найденную цель")]
	public bool FirstTargetOnly = true;

	[Tooltip("Ждать ли пока Юнит дойдет до точки.")]
	public bool WaitForComplete = true;

	private List<Unit> waitList = new List<Unit>();

	protected override void Begin()
	{
		waitList.Clear();

		foreach(EntityBase e in Owner.Targets)
		{
			TutorialActionMoveReactor reactor = e as TutorialActionMoveReactor;
			if(reactor != null)
			{
				reactor.TutorialMoveBegin();
			}
			// With FirstTargetOnly, the first object holding a Unit ends the search, even when its
			// move failed.
			if(Move(e.ViewGameObject) && FirstTargetOnly)
			{
				TryComplete();
				return;
			}
		}
		foreach(GameObject go in Owner.UITargets)
		{
			if(Move(go) && FirstTargetOnly)
			{
				TryComplete();
				return;
			}
		}
		TryComplete();
	}

	private void TryComplete()
	{
		if(!WaitForComplete || waitList.Count == 0)
		{
			Complete();
		}
	}

	private bool Move(GameObject _object)
	{
		if(_object == null)
			return false;
		Unit unit = _object.GetComponentInChildren<Unit>();
		if(unit == null)
			return false;

		bool result = true;

		if(AreaSize != Vector2.zero)
		{
			unit.MoveAroundGlobal(Target, AreaSize);
		}
		else
		{
			result = unit.Move(Target);
		}
		// Subscribed once the move has begun: the move stops the unit's walk first, whose stop is
		// not this one.
		// Если даже одного юнита будем ждать - только в StopChecker
		unit.OnStop += StopChecker;
		waitList.Add(unit);
		// A move that fails is released at once without completing, so TryComplete decides whether
		// the step ends.
		if (!result)
		{
			StopChecker(unit, false);
		}
		return true;
	}

	private void StopChecker(Unit _caller, bool _callComplete)
	{
		_caller.OnStop -= StopChecker;
		waitList.Remove(_caller);

		EntityView ev = _caller.GetComponent<EntityView>();
		if(ev != null)
		{
			TutorialActionMoveReactor reactor = ev.Entity as TutorialActionMoveReactor;
			if(reactor != null)
			{
				reactor.TutorialMoveEnd();
			}
		}
		// With two units the list goes 2, 1, 0, and only the second stop completes the step.
		if(waitList.Count == 0 && _callComplete)
		{
			Complete();
		}
	}
	private void StopChecker(Unit _caller)
	{
		StopChecker(_caller, true);
	}
}
