using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.HUD.MainHUD.Bubbles.Components
{
	// A bubble naming the building it hangs over (the hint after a long press on a house, farm or
	// factory).
	public class HintBubble : Bubble
	{
		[SerializeField]
		private Text text;

		public EntityView View { get; private set; }

		public string Text
		{
			get { return text != null ? text.text : null; }
		}

		public void Set(EntityView _view)
		{
			View = _view;
			if (text == null)
				return;

			text.text = _view != null && _view.Entity != null && _view.Entity.EntityData != null
				? _view.Entity.EntityData.name.Localize()
				: string.Empty;
		}
	}
}
