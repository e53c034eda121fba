using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// The full-screen back of the windows: shown just under a window, dark or transparent, and
	// hidden again when that window closes. A tap on it goes out through MapClick with the tap's
	// screen point, so the road editor can take taps on the map while its panel is open.
	public class WindowBackground : MonoBehaviour, IPointerClickHandler
	{
		public delegate void MapClickHandler(Vector2 _screenPoint);

		public static WindowBackground Instance;

		public event MapClickHandler MapClick;

		[SerializeField]
		private Image image;

		// The image's own colour is the dark back; the transparent back keeps its hue at alpha 0.
		private Color darkColor;

		private WindowBase owner;

		private void Awake()
		{
			Instance = this;
			if (image == null)
			{
				image = GetComponent<Image>();
			}
			if (image != null)
			{
				darkColor = image.color;
			}
			// Hidden until a window shows it.
			gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public static void ShowTransparent(WindowBase _window)
		{
			if (Instance != null)
			{
				Instance.Place(_window, true);
			}
		}

		public static void Show(bool _show, WindowBase _window)
		{
			if (Instance == null)
			{
				return;
			}
			if (_show)
			{
				Instance.Place(_window, false);
			}
			else if (Instance.owner == _window)
			{
				Instance.Hide();
			}
		}

		public void OnPointerClick(PointerEventData _eventData)
		{
			if (MapClick != null)
			{
				MapClick(_eventData.position);
			}
		}

		private void Place(WindowBase _window, bool _transparent)
		{
			if (owner != null)
			{
				owner.OnThisClosed -= Hide;
			}
			owner = _window;
			if (image != null)
			{
				Color color = darkColor;
				if (_transparent)
				{
					color.a = 0f;
				}
				image.color = color;
			}
			gameObject.SetActive(true);
			if (_window != null)
			{
				// Under the window: just before it among the same parent's children.
				if (_window.transform.parent == transform.parent)
				{
					int index = _window.transform.GetSiblingIndex();
					if (transform.GetSiblingIndex() < index)
					{
						index--;
					}
					transform.SetSiblingIndex(index);
				}
				_window.OnThisClosed += Hide;
			}
		}

		private void Hide()
		{
			if (owner != null)
			{
				owner.OnThisClosed -= Hide;
				owner = null;
			}
			gameObject.SetActive(false);
		}
	}
}
