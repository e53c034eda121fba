using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mimenia.SDK
{
	// The message box: a title, a text and buttons. One dialog is on show at a time: Show puts
	// its dialog on show at once, ShowQueued waits until the ones before it are answered.
	// Press answers the dialog on show; every dialog shown is kept in History.
	public static class UIDialog
	{
		public enum ButtonType
		{
			Default,
			Blue,
			Red
		}

		public class ButtonInfo
		{
			public string Text;
			public Action OnClick;
			public ButtonType Type;
			// The button that answers the dialog when it is dismissed without a choice.
			public bool IsCancel;

			public ButtonInfo(string _text, Action _onClick = null, ButtonType _type = ButtonType.Default, bool _isCancel = false)
			{
				Text = _text;
				OnClick = _onClick;
				Type = _type;
				IsCancel = _isCancel;
			}
		}

		public class Dialog
		{
			public string Title;
			public string Text;
			public ButtonInfo[] Buttons;

			public override string ToString()
			{
				var line = new StringBuilder(Title).Append(": ").Append(Text);
				foreach (var button in Buttons)
				{
					line.Append(" [").Append(button.Text).Append(']');
				}
				return line.ToString();
			}
		}

		private static readonly List<Dialog> Queue = new List<Dialog>();

		public static readonly List<Dialog> History = new List<Dialog>();

		public static event Action<Dialog> OnShown;

		// The dialog on show, or null.
		public static Dialog Current { get; private set; }

		public static void Show(string _title, string _text, params ButtonInfo[] _buttons)
		{
			Display(Make(_title, _text, _buttons));
		}

		public static void ShowQueued(string _title, string _text, params ButtonInfo[] _buttons)
		{
			var dialog = Make(_title, _text, _buttons);
			if (Current == null)
				Display(dialog);
			else
				Queue.Add(dialog);
		}

		// Closes the dialog on show, runs the button's action and shows the next queued dialog.
		public static bool Press(int _index)
		{
			if (Current == null || _index < 0 || _index >= Current.Buttons.Length)
				return false;

			var button = Current.Buttons[_index];
			Current = null;
			if (button.OnClick != null)
				button.OnClick();
			ShowNext();
			return true;
		}

		public static bool Press(string _text)
		{
			if (Current == null)
				return false;
			return Press(Array.FindIndex(Current.Buttons, _b => _b.Text == _text));
		}

		private static Dialog Make(string _title, string _text, ButtonInfo[] _buttons)
		{
			var dialog = new Dialog();
			dialog.Title = _title ?? string.Empty;
			dialog.Text = _text ?? string.Empty;
			// A dialog without buttons gets a plain one that only closes it.
			dialog.Buttons = _buttons != null && _buttons.Length > 0 ? _buttons : new[] { new ButtonInfo("OK") };
			return dialog;
		}

		private static void Display(Dialog _dialog)
		{
			Current = _dialog;
			History.Add(_dialog);
			Debug.Log("Dialog: " + _dialog);
			if (OnShown != null)
				OnShown(_dialog);
		}

		private static void ShowNext()
		{
			if (Current != null || Queue.Count == 0)
				return;
			var next = Queue[0];
			Queue.RemoveAt(0);
			Display(next);
		}
	}
}
