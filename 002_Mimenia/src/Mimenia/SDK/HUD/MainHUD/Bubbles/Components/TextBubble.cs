using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.HUD.MainHUD.Bubbles.Components
{
	// A bubble showing a line of text (a decoration's bonus).
	public class TextBubble : Bubble
	{
		[SerializeField]
		private Text text;

		public string Text
		{
			get { return text != null ? text.text : null; }
		}

		public void Set(string _text)
		{
			if (text != null)
				text.text = _text;
		}
	}
}
