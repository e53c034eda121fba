using Mimenia.SDK.HUD.Components;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	// The dark frame over the screen while the camera shows something to the player (GameCamera's
	// ShowObject). Show and Hide fade it in and out over _time seconds.
	public class GUIVignette : MonoBehaviour
	{
		public static GUIVignette instance;

		public static bool IsShown { get; private set; }

		[SerializeField]
		private GraphicFader fader;

		void Awake()
		{
			instance = this;
			if (fader == null)
				fader = GetComponent<GraphicFader>();
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		public static void Show(float _time)
		{
			IsShown = true;
			if (instance != null && instance.fader != null)
				instance.fader.FadeTo(1f, _time);
		}

		public static void Hide(float _time)
		{
			IsShown = false;
			if (instance != null && instance.fader != null)
				instance.fader.FadeTo(0f, _time);
		}
	}
}
