using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

// A quest condition: it listens from the start of its QuestActions (OnQuestBegin), is checked when
// its turn comes (OnStart), reports its row for the quest window and keeps its progress in the
// save.
[Serializable]
public abstract class QuestLogic : TutorialCondition
{
	public const string Name = "Quests/Logic";
	public const string Description = "Условие квеста.";

	protected Action onProgressUpdate;

	private bool questRunning;
	private bool running;

	// Progress came from the save, not from a fresh start.
	public bool IsLoaded { get; private set; }

	public bool IsAbandoned { get; private set; }

	protected QuestActions Actions
	{
		get { return Root as QuestActions; }
	}

	// Called by QuestActions when the group starts.
	public void QuestBegin()
	{
		if (questRunning)
			return;
		questRunning = true;
		onProgressUpdate = () =>
		{
			var actions = Actions;
			if (actions != null)
				actions.ProgressUpdated(this);
		};
		InitObjectives();
		if (ShouldAbandon())
		{
			Abandon();
			return;
		}
		OnQuestBegin();
	}

	// Called by QuestActions when this condition's turn comes.
	public void Run()
	{
		if (running || IsComplete)
			return;
		Begin();
	}

	// Called by QuestActions when the group ends.
	public void QuestEnd()
	{
		if (!questRunning)
			return;
		questRunning = false;
		OnOwnerEnd();
		OnQuestEnd();
	}

	public void Load(JsonObject _data)
	{
		IsLoaded = true;
		Deserialize(_data);
	}

	protected override void Begin()
	{
		running = true;
		OnStart();
	}

	protected override void End()
	{
		running = false;
		OnEnd();
	}

	protected virtual void OnQuestBegin()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnEnd()
	{
	}

	protected virtual void OnOwnerEnd()
	{
	}

	protected virtual void OnQuestEnd()
	{
	}

	public abstract QuestActions.Objective GetObjectivesInfo();

	// Points the player at where the objective can be done.
	public virtual void Show()
	{
	}

	public virtual Item[] GetBonusReward()
	{
		return null;
	}

	public virtual void InitObjectives(bool _forced = false)
	{
	}

	public virtual bool ShouldAbandon()
	{
		return false;
	}

	// An error text for the quest editor, or null when the settings are right.
	public virtual string GetObjectivesCorrect()
	{
		return null;
	}

	// Gives the objective up: it counts as done so the quest can go on.
	public void Abandon()
	{
		IsAbandoned = true;
		if (!IsComplete)
			Complete();
	}

	protected string GetItemHint(ItemData _item)
	{
		return _item != null ? Language.Get(_item.name + "_info") : string.Empty;
	}

	protected void ShowObject(EntityBase _entity, bool _showVignette = true)
	{
		if (_entity != null)
			ShowObject(_entity.ViewGameObject, _showVignette);
	}

	protected void ShowObject(GameObject _object, bool _showVignette = true)
	{
		if (_object != null && GameCamera.instance != null)
			GameCamera.instance.ShowObject(_object.transform, this, _showVignette);
	}

	protected void ShowObject(List<GameObject> _objects)
	{
		if (_objects == null || _objects.Count == 0 || GameCamera.instance == null)
			return;
		ShowObject(GameCamera.instance.FindNearest(_objects));
	}

	public virtual JsonObject Serialize()
	{
		return new JsonObject();
	}

	public virtual void Deserialize(JsonObject _data)
	{
	}
}
