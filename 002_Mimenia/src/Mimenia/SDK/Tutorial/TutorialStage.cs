using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	// One step of a tutorial or of a quest. Its Owner starts it with Activate, which calls Begin; the
	// step calls Complete once it is done, which calls End and reports to the Owner through
	// StateChange. A Complete made during Begin is finished when Begin returns. End also runs when
	// the Owner stops a step that has not completed (Deactivate), and when a step completes without
	// having been started (a quest condition met before its turn).
	public abstract class TutorialStage : MonoBehaviour, ITutorialStage
	{
		// The name a stage's menu path gives it ("Misc/Wait" gives "Wait").
		private const string MenuNameField = "Name";

		public ITutorialStageController Owner { get; set; }

		public bool IsComplete { get; private set; }

		// Begun and not yet ended.
		public bool IsActive { get; private set; }

		// Set while the stage tells its Owner that it has completed, so the Owner can tell that
		// call from a jump to the stage.
		internal bool IsReporting { get; private set; }

		private bool beginning;
		private bool completedInBegin;
		private Coroutine delayed;
		private StageView view;

		// The controller at the top: the Tutorial, or a branch that has no Owner.
		public ITutorialStageController Root
		{
			get
			{
				if (Owner != null)
				{
					return Owner.Root;
				}
				return this as ITutorialStageController;
			}
		}

		protected StageView View
		{
			get
			{
				if (view == null)
				{
					view = new StageView(this);
				}
				return view;
			}
		}

		protected virtual void Begin()
		{
		}

		protected virtual void End()
		{
		}

		// How many steps of the player's the stage stands for.
		public virtual int GetCost()
		{
			return 0;
		}

		protected virtual string Autoname()
		{
			for (Type type = GetType(); type != null && type != typeof(TutorialStage); type = type.BaseType)
			{
				FieldInfo field = type.GetField(MenuNameField, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (field == null || field.FieldType != typeof(string))
				{
					continue;
				}
				string path = field.GetValue(null) as string;
				if (string.IsNullOrEmpty(path))
				{
					continue;
				}
				int slash = path.LastIndexOf('/');
				return slash >= 0 ? path.Substring(slash + 1) : path;
			}
			return GetType().Name;
		}

		// Starts the stage; it does nothing while the stage is already running.
		public void Activate()
		{
			if (IsActive)
			{
				return;
			}
			IsComplete = false;
			IsActive = true;
			completedInBegin = false;
			beginning = true;
			try
			{
				Begin();
			}
			finally
			{
				beginning = false;
			}

			if (completedInBegin)
			{
				completedInBegin = false;
				Finish();
			}
		}

		// Stops a running stage without completing it.
		public void Deactivate()
		{
			if (!IsActive)
			{
				return;
			}
			IsActive = false;
			completedInBegin = false;
			StopDelay();
			End();
		}

		public void Complete()
		{
			if (IsComplete)
			{
				return;
			}
			IsComplete = true;
			if (beginning)
			{
				completedInBegin = true;
				return;
			}
			Finish();
		}

		protected void CompleteDelayed(float _seconds)
		{
			StopDelay();
			if (_seconds <= 0f || !gameObject.activeInHierarchy)
			{
				Complete();
				return;
			}
			delayed = StartCoroutine(CompleteAfter(_seconds));
		}

		// Stops the stage and removes it from its object.
		public void Destroy()
		{
			Deactivate();
			UnityEngine.Object.Destroy(this);
		}

		public override string ToString()
		{
			try
			{
				return Autoname();
			}
			catch (Exception)
			{
				return GetType().Name;
			}
		}

		private IEnumerator CompleteAfter(float _seconds)
		{
			yield return new WaitForSeconds(_seconds);
			delayed = null;
			Complete();
		}

		private void StopDelay()
		{
			if (delayed != null)
			{
				StopCoroutine(delayed);
				delayed = null;
			}
		}

		private void Finish()
		{
			IsActive = false;
			StopDelay();
			End();

			if (Owner == null)
			{
				return;
			}
			IsReporting = true;
			try
			{
				Owner.StateChange(this);
			}
			finally
			{
				IsReporting = false;
			}
		}

		// Where the stage sits in the scene.
		public sealed class StageView
		{
			private readonly TutorialStage stage;

			public StageView(TutorialStage _stage)
			{
				stage = _stage;
			}

			public Transform Transform
			{
				get { return stage.transform; }
			}
		}
	}
}
