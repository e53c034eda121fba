using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	// A window of the interface: a scene object under the GUIManager, shown by activating it and
	// playing the animator's show state, hidden by the reverse. Every open window is kept in
	// OpenedWindows until it closes.
	public abstract class WindowBase : MonoBehaviour
	{
		[Flags]
		public enum WindowSettings
		{
			None = 0,
			// Only the window's own buttons close it; CloseAllWindows leaves it unless forced.
			ManualCloseOnly = 1,
			// Opening leaves the other windows open.
			NoCloseallOnOpen = 2,
			HideDarkBack = 4,
			TransparentBack = 8,
			HideMainUI = 16,
			// Opening closes every other window, manual-close ones too.
			CloseAll = 32,
			// A small pop-up over the others: it does not close them.
			Popup = 64,
			// Part of a cut scene: HUD parts that hide under windows stay shown.
			CutScene = 128
		}

		public const string SHOW_TRIGGER = "Show";
		public const string HIDE_TRIGGER = "Hide";

		private static readonly List<WindowBase> opened = new List<WindowBase>();

		// The open windows, in the order they opened.
		public static IList<WindowBase> OpenedWindows
		{
			get { return opened.AsReadOnly(); }
		}

		// Every handler is asked before a window opens; one false keeps it shut.
		public static event Func<WindowBase, bool> CanOpenGlobal;

		public event Action OnThisClosed;

		[SerializeField]
		private WindowSettings settings;

		// The time of the show and hide animations; the lists of the windows fill over it too.
		public float AnimationTime = 0.3f;

		protected Animator animator;

		[NonSerialized]
		public bool isClosing;

		[NonSerialized]
		public bool isLoading;

		private bool isOpened;

		private Coroutine hideRoutine;

		public WindowSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}

		public bool IsOpened
		{
			get { return isOpened; }
		}

		protected virtual void Awake()
		{
			animator = GetComponent<Animator>();
		}

		protected virtual void OnDisable()
		{
			// A window switched off from outside (its parent hidden, the scene unloaded) is closed.
			if (isOpened)
			{
				isClosing = true;
				OnClose();
				MarkClosed();
			}
			isClosing = false;
			hideRoutine = null;
		}

		protected virtual void OnDestroy()
		{
			opened.Remove(this);
		}

		// Asked before the window opens; false keeps it shut.
		protected virtual bool TryOpen()
		{
			return true;
		}

		// Asked before the window closes, unless the close is forced; false keeps it open.
		protected virtual bool TryClose()
		{
			return true;
		}

		public virtual void OnOpen()
		{
		}

		public virtual void OnClose()
		{
		}

		// Opens the window; true when it is open afterwards.
		public bool Open()
		{
			if (isOpened && !isClosing)
			{
				return true;
			}
			if (!TryOpen() || !CanOpen(this))
			{
				return false;
			}
			if (hideRoutine != null)
			{
				StopCoroutine(hideRoutine);
				hideRoutine = null;
			}
			if (GUIManager.Instance != null)
			{
				if (Settings.ForcedCloseAllWindows())
				{
					GUIManager.Instance.CloseAllWindows(true, this);
				}
				else if (!Settings.IsNoCloseallOnOpen() && (Settings & WindowSettings.Popup) == 0)
				{
					GUIManager.Instance.CloseAllWindows(false, this);
				}
			}
			isClosing = false;
			gameObject.SetActive(true);
			if ((animator != null) && animator.isInitialized)
			{
				animator.CrossFade(SHOW_TRIGGER, 0);
			}
			MarkOpened();
			OnOpen();
			return true;
		}

		// Opens the window for an entity; the windows that show an entity override it.
		public virtual bool Open(EntityBase _entity)
		{
			return Open();
		}

		public void Close()
		{
			Close(false);
		}

		// A forced close does not ask TryClose.
		public void Close(bool _forced)
		{
			if (!isOpened || isClosing)
			{
				return;
			}
			if (!_forced && !TryClose())
			{
				return;
			}
			isClosing = true;
			OnClose();
			MarkClosed();
			if ((animator != null) && animator.isInitialized && gameObject.activeInHierarchy)
			{
				animator.CrossFade(HIDE_TRIGGER, 0);
				hideRoutine = StartCoroutine(HideRoutine());
			}
			else
			{
				Hide();
			}
		}

		public static T Open<T>() where T : WindowBase
		{
			T window = GUIManager.Instance.GetWindow<T>();
			if (window != null)
			{
				window.Open();
			}
			return window;
		}

		public static T Open<T>(EntityBase _entity) where T : WindowBase
		{
			T window = GUIManager.Instance.GetWindow<T>();
			if (window != null)
			{
				window.Open(_entity);
			}
			return window;
		}

		public static void Close<T>() where T : WindowBase
		{
			T window = GUIManager.Instance.GetWindow<T>();
			if (window != null)
			{
				window.Close(false);
			}
		}

		protected void MarkOpened()
		{
			if (isOpened)
			{
				return;
			}
			isOpened = true;
			opened.Add(this);
			GUIManager.RaiseWindowOpened(this);
		}

		private void MarkClosed()
		{
			if (!isOpened)
			{
				return;
			}
			isOpened = false;
			opened.Remove(this);
			OnThisClosed.Execute();
			GUIManager.RaiseWindowClosed(this);
		}

		private IEnumerator HideRoutine()
		{
			yield return new WaitForSeconds(AnimationTime);
			hideRoutine = null;
			Hide();
		}

		private void Hide()
		{
			isClosing = false;
			if (!isOpened)
			{
				gameObject.SetActive(false);
			}
		}

		private static bool CanOpen(WindowBase _window)
		{
			if (CanOpenGlobal == null)
			{
				return true;
			}
			foreach (Delegate handler in CanOpenGlobal.GetInvocationList())
			{
				if (!((Func<WindowBase, bool>)handler)(_window))
				{
					return false;
				}
			}
			return true;
		}
	}
}
