using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK
{
	// The game's input: UnityEngine.Input as is, or, in ManualInputMode, the mouse button states,
	// pointer position and axes that a driver (the ReplayManager playing a replay) sets frame by
	// frame. Touches are not recorded, so manual mode reports none.
	public static class Input
	{
		public enum MouseState
		{
			Down = 0,
			Held = 1,
			Up = 2,
			NotPressed = 3
		}

		private const int ButtonCount = 3;

		private static readonly MouseState[] manualButtons = { MouseState.NotPressed, MouseState.NotPressed, MouseState.NotPressed };
		private static readonly Dictionary<string, float> manualAxes = new Dictionary<string, float>();
		private static Vector3 manualMousePosition;
		private static bool manualInputMode;

		public static bool ManualInputMode
		{
			get { return manualInputMode; }
			set
			{
				if (manualInputMode == value) return;
				manualInputMode = value;
				// Each switch starts from a released mouse and still axes, at the real pointer.
				for (int i = 0; i < ButtonCount; i++) manualButtons[i] = MouseState.NotPressed;
				manualAxes.Clear();
				manualMousePosition = UnityEngine.Input.mousePosition;
			}
		}

		public static Vector3 mousePosition
		{
			get { return manualInputMode ? manualMousePosition : UnityEngine.Input.mousePosition; }
			set { manualMousePosition = value; }
		}

		public static int touchCount
		{
			get { return manualInputMode ? 0 : UnityEngine.Input.touchCount; }
		}

		public static Touch GetTouch(int _index)
		{
			return UnityEngine.Input.GetTouch(_index);
		}

		public static MouseState GetMouseButtonState(int _button)
		{
			if (manualInputMode)
				return _button >= 0 && _button < ButtonCount ? manualButtons[_button] : MouseState.NotPressed;

			if (UnityEngine.Input.GetMouseButtonDown(_button)) return MouseState.Down;
			if (UnityEngine.Input.GetMouseButtonUp(_button)) return MouseState.Up;
			return UnityEngine.Input.GetMouseButton(_button) ? MouseState.Held : MouseState.NotPressed;
		}

		public static void SetMouseButton(int _button, MouseState _state)
		{
			if (_button >= 0 && _button < ButtonCount) manualButtons[_button] = _state;
		}

		// Pressed means just pressed or held.
		public static bool GetMouseButton(int _button)
		{
			MouseState state = GetMouseButtonState(_button);
			return state == MouseState.Down || state == MouseState.Held;
		}

		public static void SetAxis(string _axis, float _value)
		{
			manualAxes[_axis] = _value;
		}
	}
}
