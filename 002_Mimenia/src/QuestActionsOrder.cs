using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;

// One order of a quest: a title and text for the quest window and the QuestActions to finish,
// one after another.
[Serializable]
public class QuestActionsOrder
{
	public int ID;
	public StringLocale TitleText = new StringLocale(string.Empty);
	public StringLocale DescriptionText = new StringLocale(string.Empty);
	public List<QuestActions> Objectives = new List<QuestActions>();

	[NonSerialized]
	public QuestData OwnerQuest;
	[NonSerialized]
	public int CompleteObjectives;

	public string Title
	{
		get { return TitleText; }
	}

	public string Description
	{
		get { return DescriptionText; }
	}

	public bool IsComplete
	{
		get { return CompleteObjectives >= Objectives.Count; }
	}

	// The QuestActions being played; null once all are done.
	public QuestActions Active
	{
		get { return IsComplete ? null : Objectives[CompleteObjectives]; }
	}

	public void Begin()
	{
		var active = Active;
		if (active != null)
			active.Play(this);
	}

	// Called by the active QuestActions when it finishes.
	public void ObjectiveDone(QuestActions _actions)
	{
		if (_actions != Active)
			return;
		CompleteObjectives++;
		var quests = Player.Current != null ? Player.Current.Quests : null;
		if (quests != null)
			quests.StageDone(this, _actions);
		Begin();
	}

	// The rewards of every QuestActions of the order.
	public List<Item> GetReward()
	{
		var result = new List<Item>();
		foreach (var actions in Objectives)
		{
			if (actions != null)
				result.AddRange(actions.GetReward());
		}
		return result;
	}

	public JsonObject Serialize()
	{
		var result = new JsonObject();
		result["c"] = CompleteObjectives;
		var active = Active;
		if (active != null)
			result["a"] = active.SerializeProgress();
		return result;
	}

	public void Deserialize(JsonObject _data)
	{
		CompleteObjectives = _data != null ? JSONHelper.Get(_data, "c", 0) : 0;
		var active = Active;
		if (active != null && _data != null)
			active.DeserializeProgress(JSONHelper.Get(_data, "a", (JsonObject)null));
	}
}
