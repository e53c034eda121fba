using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	// The scene's window registry: the windows are the WindowBase objects among its children.
	// It finds a window by type, opens windows now or in a queue that waits until no window is
	// open, closes them all, and tells who listens when a window opens or closes.
	public class GUIManager : MonoBehaviour
	{
		public static GUIManager Instance;

		public static event Action<WindowBase> OnWindowOpened;
		public static event Action<WindowBase> OnWindowClosed;

		private readonly List<WindowBase> windows = new List<WindowBase>();

		// Calls waiting for every window to close.
		private readonly Queue<Action> queue = new Queue<Action>();

		// The area tapped last.
		private Area selectedArea;

		private void Awake()
		{
			Instance = this;
			AreaManager.OnActivate += BuySelectedArea;
			foreach (WindowBase window in GetComponentsInChildren<WindowBase>(true))
			{
				Register(window);
				// A window that waits switched off in the scene wakes once, as the scene's loading
				// does, so that its Awake sets its statics; then it goes back off.
				if (!window.gameObject.activeSelf)
				{
					window.gameObject.SetActive(true);
					window.gameObject.SetActive(false);
				}
			}
		}

		// The window events belong to the scene's window manager: listeners left by the scene's objects go with it.
		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
				AreaManager.OnActivate -= BuySelectedArea;
				OnWindowOpened = null;
				OnWindowClosed = null;
			}
		}

		public void Register(WindowBase _window)
		{
			if (_window != null && !windows.Contains(_window))
			{
				windows.Add(_window);
			}
		}

		// The window of type T among the registered ones, or one found later in the children.
		public T GetWindow<T>() where T : WindowBase
		{
			for (int i = 0; i < windows.Count; i++)
			{
				T window = windows[i] as T;
				if (window != null)
				{
					return window;
				}
			}
			T found = GetComponentInChildren<T>(true);
			if (found != null)
			{
				Register(found);
			}
			return found;
		}

		public T OpenWindow<T>() where T : WindowBase
		{
			T window = GetWindow<T>();
			if (window != null)
			{
				window.Open();
			}
			return window;
		}

		// Opens the window once no window is open.
		public void OpenWindowQueued<T>() where T : WindowBase
		{
			CallInQueue(() => OpenWindow<T>());
		}

		// Runs the call now if no window is open, otherwise when the open ones have all closed.
		public void CallInQueue(Action _action)
		{
			if (_action == null)
			{
				return;
			}
			queue.Enqueue(_action);
			RunQueue();
		}

		// True while a window is open. With _ignorePopups the pop-ups do not count.
		public bool AnyWindowsOpened(bool _ignorePopups = false)
		{
			foreach (WindowBase window in WindowBase.OpenedWindows)
			{
				if (_ignorePopups && (window.Settings & WindowBase.WindowSettings.Popup) > 0)
				{
					continue;
				}
				return true;
			}
			return false;
		}

		// Closes the open windows; a window that closes only by hand is closed too when forced.
		public void CloseAllWindows(bool _forced)
		{
			CloseAllWindows(_forced, null);
		}

		public void CloseAllWindows(bool _forced, WindowBase _except)
		{
			var list = new List<WindowBase>(WindowBase.OpenedWindows);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				WindowBase window = list[i];
				if (window == _except)
				{
					continue;
				}
				if (!_forced && window.Settings.IsManualCloseOnly())
				{
					continue;
				}
				window.Close(_forced);
			}
		}

		// A tap on an area of the map: the windows give way to the area's selection. A tap on the
		// selected one buys it (BuySelectedArea, before this call), and what its payment opens stays.
		public void OnAreaSelect(Area _area)
		{
			if (_area != null && _area != selectedArea)
			{
				CloseAllWindows(false);
				selectedArea = _area;
			}
		}

		// The selected area tapped again is bought: from its level on, paying its price, it unlocks.
		private void BuySelectedArea()
		{
			Area area = selectedArea;
			if (area == null || area.Unlocked)
			{
				return;
			}
			if (Player.Current.level < area.Level)
			{
				SoaringText.instance.Init(area.Level, 1f);
				return;
			}
			Payment.Pay(area.ItemPrice, Plugins.StatisticTag.SHOP, () => area.Set(true));
		}

		internal static void RaiseWindowOpened(WindowBase _window)
		{
			OnWindowOpened.Execute(_window);
		}

		internal static void RaiseWindowClosed(WindowBase _window)
		{
			OnWindowClosed.Execute(_window);
			if (Instance != null)
			{
				Instance.RunQueue();
			}
		}

		private void RunQueue()
		{
			while (queue.Count > 0 && !AnyWindowsOpened(true))
			{
				Action next = queue.Dequeue();
				next();
			}
		}
	}
}
