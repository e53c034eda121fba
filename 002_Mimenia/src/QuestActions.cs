using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

// The steps of one quest objective group: QuestLogic conditions and quest actions, played in
// order. It is the Root of its stages, so they reach the quest through it.
public class QuestActions : TutorialBranch<TutorialStage>
{
	public enum AutoCollectMode
	{
		NoAuto,
		AutoOpen,
		AutoCollect,
	}

	// One row of the quest window, made by a QuestLogic.
	public class Objective
	{
		public readonly QuestLogic Logic;
		public readonly string Text;
		public readonly string Hint;
		public readonly Sprite Icon;
		public readonly int Progress;
		public readonly int MaxProgress;

		public Objective(QuestLogic _logic, string _text, string _hint, Sprite _icon, int _progress, int _maxProgress)
		{
			Logic = _logic;
			Text = _text;
			Hint = _hint;
			Icon = _icon;
			Progress = Mathf.Min(_progress, _maxProgress);
			MaxProgress = _maxProgress;
		}

		public Objective(QuestLogic _logic, string _text, string _hint, Sprite _icon, bool _complete)
			: this(_logic, _text, _hint, _icon, _complete ? 1 : 0, 1)
		{
		}

		public Objective(QuestLogic _logic, string _text, string _hint, bool _complete)
			: this(_logic, _text, _hint, null, _complete ? 1 : 0, 1)
		{
		}

		public Objective(QuestLogic _logic, string _text, Sprite _icon, int _progress, int _maxProgress)
			: this(_logic, _text, null, _icon, _progress, _maxProgress)
		{
		}

		public bool IsComplete
		{
			get { return Progress >= MaxProgress || (Logic != null && Logic.IsComplete); }
		}

		public void Show()
		{
			if (Logic != null)
				Logic.Show();
		}
	}

	public List<Item> Reward = new List<Item>();

	[NonSerialized]
	public QuestActionsOrder Orders;

	private bool playing;
	private int loadedIndex;

	public override event Action<ITutorialStageController> OnStartEvent;
	public override event Action<ITutorialStageController> OnStopEvent;

	public QuestData OwnerQuest
	{
		get { return Orders != null ? Orders.OwnerQuest : null; }
	}

	// The player is waiting on a condition or on claiming the reward (not watching a dialog or an
	// animation).
	public bool IsConditionalStage
	{
		get { return currentStage is TutorialCondition || currentStage is QuestActionPutReward; }
	}

	public IEnumerable<Objective> Objectives
	{
		get { return GetObjectives(); }
	}

	public IEnumerable<Objective> GetObjectives()
	{
		var result = new List<Objective>();
		foreach (var stage in Stages)
		{
			var logic = stage as QuestLogic;
			if (logic != null)
				result.Add(logic.GetObjectivesInfo());
		}
		return result;
	}

	// The set reward and the bonus rewards of the conditions.
	public List<Item> GetReward()
	{
		var result = new List<Item>();
		foreach (var item in Reward)
		{
			if (item != null)
				result.Add(item.Clone());
		}
		foreach (var stage in Stages)
		{
			var logic = stage as QuestLogic;
			var bonus = logic != null ? logic.GetBonusReward() : null;
			if (bonus != null)
				result.AddRange(bonus);
		}
		return result;
	}

	// Starts the group for _order: every condition starts listening at once, then the steps play
	// in order.
	public void Play(QuestActionsOrder _order)
	{
		Orders = _order;
		playing = true;
		foreach (var stage in Stages)
		{
			var logic = stage as QuestLogic;
			if (logic != null)
				logic.QuestBegin();
		}
		OnStartEvent.Execute(this);
		stageIndex = loadedIndex;
		loadedIndex = 0;
		TryContinue();
	}

	public override void StateChange(TutorialStage _stage)
	{
		var logic = _stage as QuestLogic;
		if (logic != null && Player.Current != null)
			Player.Current.Quests.UpdateProgress(this, logic);
		if (_stage == currentStage && _stage.IsComplete)
			TryContinue();
	}

	public void ProgressUpdated(QuestLogic _logic)
	{
		if (Player.Current != null)
			Player.Current.Quests.UpdateProgress(this, _logic);
	}

	// Moves past finished steps and runs the next one (a condition through Run, any other step
	// through Activate); when none is left the group is done and its order moves on.
	public override void TryContinue()
	{
		if (!playing)
			return;
		while (currentStage != null && currentStage.IsComplete)
			stageIndex++;

		var logic = currentStage as QuestLogic;
		if (logic != null)
		{
			logic.Run();
			return;
		}
		if (currentStage != null)
		{
			// A dialog or another action: it reports back through StateChange when done.
			currentStage.Activate();
			return;
		}

		playing = false;
		foreach (var stage in Stages)
		{
			var questLogic = stage as QuestLogic;
			if (questLogic != null)
				questLogic.QuestEnd();
		}
		OnStopEvent.Execute(this);
		if (Orders != null)
			Orders.ObjectiveDone(this);
	}

	public JsonObject SerializeProgress()
	{
		var result = new JsonObject();
		result["i"] = stageIndex;
		var logics = new JsonArray();
		foreach (var stage in Stages)
		{
			var logic = stage as QuestLogic;
			logics.Add(logic != null ? logic.Serialize() : null);
		}
		result["l"] = logics;
		return result;
	}

	public void DeserializeProgress(JsonObject _data)
	{
		if (_data == null)
			return;
		loadedIndex = JSONHelper.Get(_data, "i", 0);
		var logics = JSONHelper.Get(_data, "l", (JsonArray)null);
		if (logics == null)
			return;
		for (int i = 0; i < Stages.Count && i < logics.Count; i++)
		{
			var logic = Stages[i] as QuestLogic;
			var data = logics[i] as JsonObject;
			if (logic != null && data != null)
				logic.Load(data);
		}
	}
}
