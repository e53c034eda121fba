/*
 * Moves the units under the owner's targets, then under the UI targets, along Path. The step
 * completes when the last tracked unit raises OnStop, or at once if WaitForComplete is off. A
 * missing Path logs an error and ends the step.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class TutorialActionMovePath : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/MoveUnitPath";

	public BezierPath Path;

	[Tooltip("Перемещать лишь первую найденную цель")]
	public bool FirstTargetOnly = true;

	[Tooltip("Ждать ли пока Юнит дойдет до точки.")]
	public bool WaitForComplete = true;

	private List<Unit> waitList = new List<Unit>();

	protected override void Begin()
	{
		if(Path == null)
		{
			Debug.LogError("Path not specified!");
			Complete();
			return;
		}

		waitList.Clear();

		foreach(EntityBase e in Owner.Targets)
		{
			if(Move(e.ViewGameObject) && FirstTargetOnly)
			{
				// With waiting on, completion is left to StopChecker once this unit stops.
				if(!WaitForComplete)
					Complete();
				return;
			}
		}
		foreach(GameObject go in Owner.UITargets)
		{
			if(Move(go) && FirstTargetOnly)
			{
				if(!WaitForComplete)
					Complete();
				return;
			}
		}
		// If no unit was found there is nothing to wait for, so the step ends here.
		if(!WaitForComplete || waitList.Count == 0)
			Complete();
	}

	private bool Move(GameObject _object)
	{
		if(_object == null)
			return false;
		Unit unit = _object.GetComponentInChildren<Unit>();
		if(unit == null)
			return false;

		// Если даже одного юнита будем ждать - только в StopChecker
		unit.OnStop += StopChecker;
		waitList.Add(unit);

		unit.Move(Path);
		return true;
	}

	private void StopChecker(Unit _caller)
	{
		_caller.OnStop -= StopChecker;
		waitList.Remove(_caller);
		// Each stop shrinks waitList, and the step completes when the list empties.
		if(waitList.Count == 0)
		{
			Complete();
		}
	}
}
