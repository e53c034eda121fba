using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter
{
	// The banner of the exit window: shows the banner's picture and opens its link on a tap.
	public class BannerButton : MonoBehaviour
	{
		[SerializeField]
		private RawImage image;
		[SerializeField]
		private Button button;

		public LoadedFile File { get; private set; }

		public void init(LoadedFile _file)
		{
			File = _file;
			if (image != null)
				image.texture = _file != null ? _file.texture : null;

			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(OnClick);
			}
		}

		public void OnClick()
		{
			BannerRouter.Open(File);
		}
	}
}
