/*
 * Shows a tutorial dialog window with localized text and decides how the tutorial step completes.
 * Begin completes at once when the next button is hidden or DoNotWait is set. Otherwise it waits
 * until OnNext runs, which can come from the window's next-button callback or from its close
 * event. End undoes the waiting setup by releasing the camera permission and detaching OnNext, so
 * Begin's subscriptions and End must stay paired.
 */
using System;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	[Serializable]
	public class TutorialStageDialog : TutorialAction
	{
		public const string Name = "Windows/Dialog";
		public const string Description = "Отображает диалоговое окно.";

		[Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
		public bool HideNextButton;

		[Tooltip("Позиция окна диалога на экране")]
		public UITutorialInterface.TutorialPosition Position;

		[HideInInspector]
		public GameObject SpeakerObject;

		[Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
		public bool DoNotWait;

		[Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")]
		public bool CloseOnAnyClick;

		public StringLocale Text = new StringLocale(string.Empty);


		protected override string Autoname()
		{
			return _StringLocale.IsAssigned(Text) ? "Dialog: " + Text.Tag : base.Autoname();
		}


		public override int GetCost()
		{
			// A step that waits for the player costs 1, and one that completes on its own costs 0.
			return HideNextButton || DoNotWait ? 0 : 1;
		}


		protected override void Begin()
		{
			if (!HideNextButton)
			{
				{
                    QuestActions qAct = Root as QuestActions;
                    // Records a statistics event only when this stage belongs to a quest whose
                    // title tag contains the marker text.
                    if (qAct != null && qAct.OwnerQuest.Title.Tag.Contains("Elvis"))
                    {
						Plugins.Statistics.TrackEvent("Elvis", "openDialog", qAct + name);
                    }
                }
                UITutorialInterface.Show(Text, DoNotWait ? (Action) null : OnNext, Position, DoNotWait, SpeakerObject, CloseOnAnyClick);
				if (DoNotWait)
				{
					Complete();
					return;
				}
				GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed += OnNext;
				// Registers this action with GameCamera and lists the next button's object; the
				// Disallow(this) call in End removes that registration.
				GameCamera.Allow(this, GameCamera.Restrictions.None, null, new[] {UITutorialInterface.NextButton.gameObject});
			}
			else
			{
				UITutorialInterface.Show(Text, null, Position, false, SpeakerObject, false);
				Complete();
			}
		}


		private void OnNext()
		{
			Complete();
		}


		protected override void End()
		{
			GameCamera.Disallow(this);
			GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed -= OnNext;
		}
	}
}
