using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

// A townsperson that walks the town, stops, and asks for goods through a citizen quest. Its view
// carries a Unit that does the walking. When the player hands over the goods (UIMobsInterface
// pays them, then calls TryCompleteQuest) the citizen gives the rewards and "sells": OnSold and
// OnGlobalSold fire and it walks on: its next stop gives it its next quest.
public class EntityCitizen : EntityBase
{
	public static event Action<EntityCitizen, QuestInfo> OnGlobalSold;

	public event Action<EntityCitizen, QuestInfo> OnSold;

	// Spread of the random walk around the spot where a citizen with nowhere to go stands.
	private static readonly Vector2 WanderArea = new Vector2(4f, 4f);

	private TaskData mainGenerator;

	protected Unit unit;

	public QuestInfo Quest { get; protected set; }

	// Standing still at its spot, ready for (or holding) a quest.
	public bool IsWaitingForQuest { get; protected set; }

	// Where the citizen is walking to; null while wandering or standing.
	public EntityBase Target { get; set; }

	// The task generator of this citizen's quests: the citizen quest entry named after the
	// citizen's entity, or else the first citizen quest entry.
	public TaskData MainGenerator
	{
		get
		{
			if (mainGenerator == null && TaskDatabase.instance != null)
			{
				foreach (DatabaseEntry entry in TaskDatabase.instance.GetByCategory(QuestType.Citizen))
				{
					TaskData data = entry as TaskData;
					if (data == null) continue;
					if (mainGenerator == null) mainGenerator = data;
					if (data.name == EntityData.name)
					{
						mainGenerator = data;
						break;
					}
				}
			}
			return mainGenerator;
		}
		set { mainGenerator = value; }
	}

	protected override void Init()
	{
		base.Init();
		// A walker: its spawner brings it at each start, so it is not saved.
		IsTemporary = true;
		ComponentMapObjectData mapData = GetData<ComponentMapObjectData>();
		if (mapData != null) mapData.OnSelectFirst += OnTap;
	}

	// A tap on the citizen opens its request.
	public bool OnTap(bool _isCurrent)
	{
		return _isCurrent && GUIManager.Instance.GetWindow<UIMobsInterface>().Open(this);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		unit = GetViewComponentInChildren<Unit>();
		if (unit == null) return;
		unit.OnStop += OnStop;
		MoveStart();
	}

	protected override void OnViewDisable()
	{
		if (unit != null) unit.OnStop -= OnStop;
		unit = null;
		base.OnViewDisable();
	}

	// Hands the citizen a quest; null takes its quest away. A quest not yet run by the citizen
	// quest manager is added to it.
	public void GiveQuest(QuestInfo _quest)
	{
		Quest = _quest;
		if (_quest == null) return;

		QuestManagerCitizen manager = Player.CitizenQuests;
		if (manager != null && !manager.ActiveQuests.Contains(_quest)) manager.AddQuest(_quest);
	}

	// A new quest from the citizen's own generator.
	public void GiveQuest()
	{
		QuestManagerCitizen manager = Player.CitizenQuests;
		if (manager == null) return;
		GiveQuest(manager.GenerateQuest(MainGenerator));
	}

	public void TakeQuest()
	{
		if (!CanTakeQuest()) return;
		GiveQuest();
	}

	protected virtual bool CanTakeQuest()
	{
		return Quest == null && Player.IsCurrent();
	}

	// Called once the quest's goods are paid: gives the rewards and completes the quest.
	public bool TryCompleteQuest()
	{
		if (Quest == null) return false;
		CompleteQuest();
		return true;
	}

	protected virtual void CompleteQuest()
	{
		QuestInfo quest = Quest;
		Quest = null;

		StatisticTag tag = this is EntityElvis ? StatisticTag.QUEST_MOB_SPECIAL : StatisticTag.QUEST_MOB;
		Player.Items.AddItems(quest.rewards.ToItems(), ViewGameObject, tag, ProcessMethod.NoCheck);
		if (Player.CitizenQuests != null) Player.CitizenQuests.complete(quest);
		// A tourist's OnSold sends it on its way instead.
		if (!(this is EntityTourist)) MoveStart();

		OnSold.Execute(this, quest);
		OnGlobalSold.Execute(this, quest);
	}

	// Walks to the entity, or wanders about when there is none.
	public void StartMoving(EntityBase _target)
	{
		Target = _target;
		IsWaitingForQuest = false;
		if (unit == null) return;

		if (_target != null)
			unit.Move(WorldToLocal(_target.ViewObjectWorldPosition));
		else
			unit.MoveAround(unit.Trans.localPosition, WanderArea);
	}

	// Walks to a point of the map; _wander goes on wandering around it after arriving, _instant
	// puts the citizen there at once.
	public void MoveTo(Vector3i _point, bool _wander, bool _instant)
	{
		Target = null;
		IsWaitingForQuest = false;
		Vector3 point = _point;
		if (_instant || unit == null)
		{
			ViewObjectWorldPosition = point;
			if (unit != null && _wander) unit.MoveAround(unit.Trans.localPosition, WanderArea);
			return;
		}
		if (_wander)
			unit.MoveAround(WorldToLocal(point), WanderArea);
		else
			unit.Move(WorldToLocal(point));
	}

	// Goes on with what it was doing (after a window about it closes).
	public void MoveStart()
	{
		StartMoving(Target);
	}

	public void MoveStop()
	{
		if (unit != null) unit.StopWalking();
	}

	public void PlayHello(string _animation)
	{
		if (unit == null || unit.appearance == null || string.IsNullOrEmpty(_animation)) return;
		unit.appearance.PlayCustomAnimation(_animation);
	}

	public void PlayJoy()
	{
		PlayHello("joy");
	}

	// At each stop of its walk (the pauses of a wander too), the citizen stands waiting for a
	// quest and asks for one.
	protected virtual void OnStop(Unit _unit)
	{
		if (unit == null) return;

		Target = null;
		IsWaitingForQuest = true;
		TakeQuest();
	}

	private Vector3 WorldToLocal(Vector3 _world)
	{
		Transform parent = unit != null ? unit.Trans.parent : null;
		return parent != null ? parent.InverseTransformPoint(_world) : _world;
	}
}
