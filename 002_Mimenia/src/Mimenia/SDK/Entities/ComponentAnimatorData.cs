/*
 * Holds the animator state name of an entity, starting from the settings default. The state is
 * played on every Animator under the view, inactive ones included, whenever it is switched or the
 * view is enabled; with no view or no state nothing is played.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentAnimatorData : ComponentDataBase<ComponentAnimator, ComponentAnimatorSettings>
	{
		public string State { get; private set; }

		protected override void OnInit()
		{
			base.OnInit();
			State = Settings != null ? Settings.DefaultState : null;
		}

		public void SwitchToState(string _state)
		{
			State = _state;
			Apply();
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);
			Apply();
		}

		private void Apply()
		{
			if (View == null || string.IsNullOrEmpty(State))
				return;

			foreach (Animator animator in View.GetComponentsInChildren<Animator>(true))
			{
				animator.Play(State);
			}
		}
	}
}
