// Stand-in for UnityEngine.Input: the mouse, touches and keys, set by the host (or a test) as a player would press them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static bool mouseHeld, mouseWasHeld;
		static readonly List<Touch> touches = new List<Touch>();
		static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }

		public static int touchCount
		{
			get { return touches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		/// <summary>
		/// Only button 0 can read as held, pressed or released here, while Unity also reports the
		/// right (1) and middle (2) buttons.
		/// </summary>
		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseHeld && !mouseWasHeld;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !mouseHeld && mouseWasHeld;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		// The host's side: where the pointer is and whether the (left) button is held.
		public static void SetMouse(Vector3 position, bool held)
		{
			mousePosition = position;
			mouseHeld = held;
		}

		public static void SetTouches(params Touch[] current)
		{
			touches.Clear();
			touches.AddRange(current);
		}

		public static void PressKey(KeyCode key)
		{
			keysPressed.Add(key);
		}

		internal static void BeginFrame()
		{
			keysDown.Clear();
			keysDown.UnionWith(keysPressed);
			keysPressed.Clear();
		}

		internal static void EndFrame()
		{
			mouseWasHeld = mouseHeld;
		}

		internal static void Reset()
		{
			mouseHeld = mouseWasHeld = false;
			mousePosition = Vector3.zero;
			touches.Clear();
			keysPressed.Clear();
			keysDown.Clear();
		}
	}
}
