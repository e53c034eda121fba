/*
 * Reads and sets the icon through its Image; without an Image, Set does nothing and Icon is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.HUD.MainHUD.Bubbles.Components
{
	// A bubble showing an icon.
	public class IconBubble : Bubble
	{
		[SerializeField]
		private Image icon;

		public Sprite Icon
		{
			get { return icon != null ? icon.sprite : null; }
		}

		public void Set(Sprite _icon)
		{
			if (icon != null)
				icon.sprite = _icon;
		}
	}
}
