using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// Switches an Image between two sprites: the active one and the inactive one (a button drawn
	// lit or greyed).
	public class SpriteToggle : MonoBehaviour
	{
		[SerializeField]
		private Image image;

		[SerializeField]
		private Sprite activeSprite;

		[SerializeField]
		private Sprite inactiveSprite;

		private bool active = true;

		public bool Active
		{
			get { return active; }
			set
			{
				active = value;
				if (image == null)
				{
					image = GetComponent<Image>();
				}
				if (image != null)
				{
					image.sprite = active ? activeSprite : inactiveSprite;
				}
			}
		}
	}
}
