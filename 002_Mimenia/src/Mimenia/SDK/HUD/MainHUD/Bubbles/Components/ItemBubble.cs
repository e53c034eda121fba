using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.HUD.MainHUD.Bubbles.Components
{
	// A bubble showing an icon and an amount beside it (a decoration's coin or goods bonus).
	public class ItemBubble : Bubble
	{
		[SerializeField]
		private Image icon;
		[SerializeField]
		private Text count;

		public Sprite Icon
		{
			get { return icon != null ? icon.sprite : null; }
		}

		public string Count
		{
			get { return count != null ? count.text : null; }
		}

		public void Set(Sprite _icon, string _count)
		{
			if (icon != null)
				icon.sprite = _icon;
			if (count != null)
				count.text = _count;
		}
	}
}
