using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	// Something that runs tutorial stages: a Tutorial, or a TutorialBranch inside one. Its stages
	// reach it as their Owner; the targets, the UI targets, the conditions and the weak flag belong
	// to the Root, and branches hand them on from their own Owner.
	public interface ITutorialStageController
	{
		event Action<ITutorialStageController> OnStartEvent;

		event Action<ITutorialStageController> OnStopEvent;

		// The entities that the stages act on or wait for (set by TutorialActionSetTarget and others).
		List<EntityBase> Targets { get; }

		// The interface objects that the stages point at or let through.
		List<GameObject> UITargets { get; }

		// While any of these answers false, the next stage waits to begin.
		List<Func<bool>> Conditions { get; }

		// A weak tutorial does not keep the game from saving.
		bool IsWeak { get; set; }

		TutorialStage currentStage { get; }

		ITutorialStageController Root { get; }

		// A stage reports here that it has completed; any other stage given here is jumped to
		// (TutorialActionGoTo).
		void StateChange(TutorialStage _stage);

		// Moves on past the completed stages and begins the next one.
		void TryContinue();

		// Makes every stage below point at its controller again.
		void RefreshLinks();

		List<ITutorialStage> GetStages();

		Transform GetNode();
	}
}
