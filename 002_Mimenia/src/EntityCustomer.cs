using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

// A visitor who comes to the player's base for a quest. CustomerSpawner gives it two sets of
// zones: the quest point, where it walks to and waits (IsWaitingForQuest, OnArrived), and its
// path, which it wanders when it has nothing to wait for.
public class EntityCustomer : EntityBase
{
	public event Action<EntityCustomer> OnArrived;

	protected Unit unit;

	private UnitPath questPoint;
	private UnitPath path;
	private bool goingToQuestPoint;

	public QuestInfo Quest { get; set; }

	public bool IsWaitingForQuest { get; protected set; }

	public void SetPath(UnitPath _questPoint, UnitPath _path)
	{
		questPoint = _questPoint;
		path = _path;
		if (unit != null) GoToQuestPoint();
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		unit = GetViewComponentInChildren<Unit>();
		if (unit == null) return;
		unit.OnStop += OnStop;
		GoToQuestPoint();
	}

	protected override void OnViewDisable()
	{
		if (unit != null) unit.OnStop -= OnStop;
		unit = null;
		base.OnViewDisable();
	}

	// Walks to the quest point's first zone; with none, wanders its path.
	public void GoToQuestPoint()
	{
		IsWaitingForQuest = false;
		if (unit == null) return;

		UnitPath.NodeData target = questPoint != null ? questPoint.GetFirst() : null;
		if (target)
		{
			goingToQuestPoint = true;
			Vector3 point = target.Point.GetRandomPoint(true, true, unit.Trans.parent);
			unit.Move(point);
		}
		else
		{
			Leave();
		}
	}

	// Stops waiting and wanders the path.
	public void Leave()
	{
		goingToQuestPoint = false;
		IsWaitingForQuest = false;
		if (unit == null) return;
		if (path != null && !path.IsEmtpy())
			unit.MoveAround(path);
		else
			unit.StopWalking();
	}

	private void OnStop(Unit _unit)
	{
		if (!goingToQuestPoint || unit == null || unit.IsMoving) return;

		goingToQuestPoint = false;
		IsWaitingForQuest = true;
		OnArrived.Execute(this);
	}
}
