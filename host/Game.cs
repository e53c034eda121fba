// What Unity does for the game: the main scene's root objects, the frame loop at a fixed step, input from commands,
// and what the screen would show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mimenia.Host
{
	public sealed class Game
	{
		public const float FrameTime = 1f / 30f;

		readonly TextWriter output;
		Vector3 pointer;
		bool held;

		Game(TextWriter output)
		{
			this.output = output;
		}

		// Builds the main scene as it was saved in the editor and runs its first frame.
		public static Game Start(TextWriter output)
		{
			Engine.Reset();
			Game game = new Game(output);
			UnityEngine.SceneManagement.SceneManager.Loader = index => BuildScene();
			BuildScene();
			Engine.Step(FrameTime);
			return game;
		}

		static void BuildScene()
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			new GameObject("EventSystem", typeof(EventSystem));
			GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
			RectTransform rect = (RectTransform)canvas.transform;
			rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			rect.sizeDelta = new Vector2(Screen.width, Screen.height);
		}

		// Runs one command; false once the game has quit.
		public bool Execute(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return true;
			switch (words[0])
			{
				case "tap":
					Pointer(words, true);
					Pointer(words, false);
					break;
				case "press":
					Pointer(words, true);
					break;
				case "move":
					Pointer(words, held);
					break;
				case "release":
					held = false;
					Input.SetMouse(pointer, false);
					Engine.Step(FrameTime);
					break;
				case "click":
					Click(words.Length > 1 ? string.Join(" ", words.Skip(1)) : "");
					break;
				case "wait":
					Wait(Number(words, 1));
					break;
				case "screen":
					PrintScreen();
					break;
				case "quit":
					output.WriteLine("Quit at " + UnityEngine.Time.time.ToString("0.##", CultureInfo.InvariantCulture) + " s.");
					Engine.Quit();
					return false;
				default:
					output.WriteLine("Unknown command: " + words[0]);
					break;
			}
			return true;
		}

		public void Wait(float seconds)
		{
			Engine.Run(seconds, FrameTime);
		}

		void Pointer(string[] words, bool press)
		{
			if (words.Length >= 3)
				pointer = new Vector3(Number(words, 1), Number(words, 2), 0f);
			held = press;
			Input.SetMouse(pointer, press);
			Engine.Step(FrameTime);
		}

		// A click as the event system delivers it, on the active button of that name.
		void Click(string name)
		{
			Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.isActiveAndEnabled);
			if (button == null)
				output.WriteLine("No active button named " + name);
			else
				ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			Engine.Step(FrameTime);
		}

		static float Number(string[] words, int index)
		{
			float value;
			return words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
		}

		void PrintScreen()
		{
			output.WriteLine("Time " + UnityEngine.Time.time.ToString("0.##", CultureInfo.InvariantCulture) + " s, frame " + UnityEngine.Time.frameCount);
			foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
				output.WriteLine("  " + text.name + ": " + text.text);
		}
	}
}
