using System;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.GUI
{
	// The interface's shared signals. A recipe item dragged out of a building's panel raises
	// onReciepeDragStart with its item id and onReciepeDragEnd when let go; a production panel
	// raises OnProducerDragStart for the building whose recipe it shows. needShowMainUI hides the
	// main interface while a window that asks for it (WindowSettings.HideMainUI) is open.
	public static class UIEventManager
	{
		public static Action<int> onReciepeDragStart;
		public static Action onReciepeDragEnd;
		public static Action<EntityBase> OnProducerDragStart;
		public static Action<bool> needShowMainUI;

		static UIEventManager()
		{
			GUIManager.OnWindowOpened += OnWindowOpened;
			GUIManager.OnWindowClosed += OnWindowClosed;
		}

		private static void OnWindowOpened(WindowBase _window)
		{
			if (_window.Settings.IsHideMainUI())
			{
				needShowMainUI.Execute(false);
			}
		}

		private static void OnWindowClosed(WindowBase _window)
		{
			if (!_window.Settings.IsHideMainUI())
			{
				return;
			}
			foreach (WindowBase window in WindowBase.OpenedWindows)
			{
				if (window.Settings.IsHideMainUI())
				{
					return;
				}
			}
			needShowMainUI.Execute(true);
		}
	}
}
