using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	// A scripted tutorial: Begin runs its stages one after another, each as soon as the one before
	// has completed and every condition in Conditions holds. When the last stage is done the
	// tutorial counts one more play (Tutorials.PlayCount, kept in the profile); Stop ends it early
	// without counting. While a tutorial that is not weak plays, the game does not save.
	public class Tutorial : MonoBehaviour, ITutorialStageController
	{
		[Tooltip("Запускать сценку, как только загружен профиль игрока")]
		public bool AutoStart;

		[Tooltip("Слабые туториалы не препятствуют сохранению игры.")]
		public bool Weak;

		[HideInInspector]
		public List<TutorialStage> Stages = new List<TutorialStage>();

		public event Action<ITutorialStageController> OnStartEvent;

		public event Action<ITutorialStageController> OnStopEvent;

		private readonly List<EntityBase> targets = new List<EntityBase>();
		private readonly List<GameObject> uiTargets = new List<GameObject>();
		private readonly List<Func<bool>> conditions = new List<Func<bool>>();

		private int stageIndex = -1;
		// The stage that was begun at stageIndex; null while the next one waits for its conditions.
		private TutorialStage running;
		private bool continuing;
		private bool pending;

		public bool IsPlaying { get; private set; }

		public bool IsWeak { get; set; }

		public List<EntityBase> Targets
		{
			get { return targets; }
		}

		public List<GameObject> UITargets
		{
			get { return uiTargets; }
		}

		public List<Func<bool>> Conditions
		{
			get { return conditions; }
		}

		public TutorialStage currentStage
		{
			get { return IsPlaying && stageIndex >= 0 && stageIndex < Stages.Count ? Stages[stageIndex] : null; }
		}

		public ITutorialStageController Root
		{
			get { return this; }
		}

		private void Awake()
		{
			IsWeak = Weak;
			RefreshLinks();
		}

		private void Start()
		{
			if (!AutoStart)
			{
				return;
			}
			if (Player.Current != null && Player.Current.Loaded)
			{
				Begin();
			}
			else
			{
				Player.OnAfterLoaded += OnPlayerLoaded;
			}
		}

		private void Update()
		{
			// Waiting for the conditions of the next stage.
			if (IsPlaying && running == null)
			{
				TryContinue();
			}
		}

		private void OnDestroy()
		{
			Player.OnAfterLoaded -= OnPlayerLoaded;
			Stop();
		}

		private void OnPlayerLoaded(Player _player, bool _b)
		{
			if (!_player.IsCurrent())
			{
				return;
			}
			Player.OnAfterLoaded -= OnPlayerLoaded;
			Begin();
		}

		// Plays the tutorial from its first stage; nothing happens while it already plays.
		public void Begin()
		{
			if (IsPlaying)
			{
				return;
			}
			RefreshLinks();
			targets.Clear();
			uiTargets.Clear();
			conditions.Clear();
			IsWeak = Weak;
			running = null;
			stageIndex = 0;
			IsPlaying = true;

			Tutorials.Started(this);
			var handler = OnStartEvent;
			if (handler != null)
			{
				handler(this);
			}
			TryContinue();
		}

		// Ends the tutorial where it is, without counting a play.
		public void Stop()
		{
			if (IsPlaying)
			{
				Finish(false);
			}
		}

		public void StateChange(TutorialStage _stage)
		{
			if (!IsPlaying || _stage == null)
			{
				return;
			}
			if (_stage.IsReporting)
			{
				// A completion: only the running stage moves the tutorial on.
				if (_stage == running)
				{
					TryContinue();
				}
				return;
			}

			// Anything else is a jump to _stage.
			int index = Stages.IndexOf(_stage);
			if (index < 0)
			{
				Debug.LogError("Tutorial " + name + " has no stage " + _stage + " to go to.");
				return;
			}
			if (_stage == running)
			{
				return;
			}
			TutorialStage previous = running;
			running = null;
			stageIndex = index;
			if (previous != null)
			{
				previous.Deactivate();
			}
			TryContinue();
		}

		public void TryContinue()
		{
			if (!IsPlaying)
			{
				return;
			}
			// A stage that completes while another is being begun is handled by the loop below.
			if (continuing)
			{
				pending = true;
				return;
			}
			continuing = true;
			try
			{
				do
				{
					pending = false;
					if (stageIndex >= Stages.Count)
					{
						Finish(true);
						break;
					}
					TutorialStage stage = Stages[stageIndex];
					if (stage == null)
					{
						stageIndex++;
						pending = true;
						continue;
					}
					if (stage != running)
					{
						if (!ConditionsMet())
						{
							break;
						}
						running = stage;
						stage.Activate();
						continue;
					}
					if (stage.IsComplete)
					{
						running = null;
						stageIndex++;
						pending = true;
					}
				}
				while (pending && IsPlaying);
			}
			finally
			{
				continuing = false;
				pending = false;
			}
		}

		public void RefreshLinks()
		{
			foreach (TutorialStage stage in Stages)
			{
				if (stage == null)
				{
					continue;
				}
				stage.Owner = this;
				ITutorialStageController controller = stage as ITutorialStageController;
				if (controller != null)
				{
					controller.RefreshLinks();
				}
			}
		}

		public List<ITutorialStage> GetStages()
		{
			var result = new List<ITutorialStage>(Stages.Count);
			foreach (TutorialStage stage in Stages)
			{
				result.Add(stage);
			}
			return result;
		}

		public Transform GetNode()
		{
			return transform;
		}

		public override string ToString()
		{
			return name;
		}

		private bool ConditionsMet()
		{
			foreach (Func<bool> condition in conditions)
			{
				if (condition != null && !condition())
				{
					return false;
				}
			}
			return true;
		}

		private void Finish(bool _played)
		{
			TutorialStage stage = running;
			running = null;
			stageIndex = -1;
			IsPlaying = false;
			if (stage != null)
			{
				stage.Deactivate();
			}

			var handler = OnStopEvent;
			if (handler != null)
			{
				handler(this);
			}
			Tutorials.Ended(this, _played);
		}
	}
}
