// What Unity does for the game: the main scene's root objects, the frame loop at a fixed step, input from commands,
// and what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;
using Pathfinding;
using Input = UnityEngine.Input;

namespace Mimenia.Host
{
	public sealed class Game
	{
		public const float FrameTime = 1f / 30f;

		// The game server's address the code names, used unless the MIMENIA_SERVER setting points at this machine.
		static readonly string codeServer = ServerConfig.uServer;

		readonly TextWriter output;
		Vector3 pointer;
		bool held;

		Game(TextWriter output)
		{
			this.output = output;
		}

		// The scene loaded with the main one (Resources/Scenes/<name>.json), or null.
		static string addedScene;

		// Builds the main scene as it was saved in the editor, with the objects of the named scene added to it (the
		// promo), and runs its first frame.
		public static Game Start(TextWriter output, string scene = null)
		{
			addedScene = string.IsNullOrEmpty(scene) ? null : char.ToUpperInvariant(scene[0]) + scene.Substring(1);
			Engine.Reset();
			NativeTools.QuitRequested = false;
			string server = Environment.GetEnvironmentVariable(ServerDataTransfer.ServerSetting);
			ServerConfig.uServer = string.IsNullOrEmpty(server) ? codeServer : server.TrimEnd('/') + "/";
			Game game = new Game(output);
			Resources.Prefabs = (text, type) => (UnityEngine.Object)SerializedFields.Read(JsonObject.FromJson(text), type);
			UnityEngine.SceneManagement.SceneManager.Loader = index => BuildScene();
			BuildScene();
			Engine.Step(FrameTime);
			return game;
		}

		// The main scene as the editor saved it (Resources/Scenes/Main.json): its root objects in order, each with the
		// game's managers it carried and its children, and one switched-off object per window on the canvas. All are
		// made switched off, their links to scene parts and assets filled, then switched on in that order, so every
		// Awake finds the objects it links to. The Player comes before the managers that read its parts in their Awake,
		// and it loads the profile a frame later.
		static void BuildScene()
		{
			SceneObject scene = SceneFile("Main");
			if (addedScene != null)
				scene.children.AddRange(SceneFile(addedScene).children);
			List<GameObject> roots = scene.children.Select(o => o.Make(null)).ToList();
			GameObject players = roots.First(r => r.GetComponent<Players>() != null);
			roots.Select(r => r.GetComponent<Camera>()).First(c => c != null).orthographic = true;
			// The walkable grid under the whole map, one node a cell, as the scene's AstarPath held it.
			Map map = roots.Select(r => r.GetComponent<Map>()).First(m => m != null);
			map.GetComponent<AstarPath>().astarData.graphs = new NavGraph[]
			{
				new GridGraph { width = map.width, depth = map.height, nodeSize = 1, center = new Vector3(map.width / 2f, 0f, map.height / 2f) }
			};
			RectTransform canvas = (RectTransform)roots.Select(r => r.GetComponent<Canvas>()).First(c => c != null).transform;
			canvas.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
			foreach (Type window in typeof(WindowBase).Assembly.GetTypes().Where(t => typeof(WindowBase).IsAssignableFrom(t) && !t.IsAbstract))
				Root(window.Name, canvas, typeof(RectTransform), window).SetActive(false);
			// The Player's parts are made and linked by the Player itself.
			foreach (GameObject root in roots.Where(r => r != players))
				foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true))
					Placeholder.FillScene(part);
			// The values the scene gave its objects: Resources/Settings/<object name>.json, field by field, and the
			// children it gave an object ("$children", made once), which its parts link as "./<child>".
			foreach (GameObject root in roots)
				foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
				{
					TextAsset settings = Resources.Load<TextAsset>("Settings/" + t.name);
					if (settings == null)
						continue;
					JsonObject values = JsonObject.FromJson(settings.text);
					foreach (Behaviour part in t.GetComponents<Behaviour>())
					{
						SerializedFields.FillPart(part, values);
						values.Remove(SerializedFields.ChildrenKey);
					}
				}
			// As the editor loads a scene, each object is validated with its values before it wakes.
			foreach (GameObject root in roots)
				foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
					t.gameObject.SendMessage("OnValidate", SendMessageOptions.DontRequireReceiver);
			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		static SceneObject SceneFile(string name)
		{
			SceneObject scene = new SceneObject();
			SerializedFields.Fill(scene, JsonObject.FromJson(Resources.Load<TextAsset>("Scenes/" + name).text));
			return scene;
		}

		static GameObject Root(string name, Transform parent, params Type[] parts)
		{
			GameObject go = new GameObject(name);
			go.SetActive(parent != null);
			go.transform.SetParent(parent, false);
			foreach (Type part in parts)
				if (go.GetComponent(part) == null)
					go.AddComponent(part);
			return go;
		}

		// One object of the scene file: its name, tag, layer, whether it is switched on, place (and size on the canvas), the components it carries (a type of the game, or of the
		// engine by its full or short name) and its children.
		sealed class SceneObject
		{
			public string name;
			public string tag;
			public int layer;
			public bool active = true;
			public Vector3 position;
			public Vector3 rotation;
			public Vector2 size;
			public List<TypeSerialized> parts = new List<TypeSerialized>();
			public List<SceneObject> children = new List<SceneObject>();

			public GameObject Make(Transform parent)
			{
				GameObject go = Root(name, parent, parts.Select(Part).ToArray());
				if (tag != null)
					go.tag = tag;
				go.layer = layer;
				if (go.transform is RectTransform && size != Vector2.zero)
					((RectTransform)go.transform).sizeDelta = size;
				go.transform.localPosition = position;
				go.transform.localRotation = Quaternion.Euler(rotation);
				foreach (SceneObject child in children)
					child.Make(go.transform).SetActive(child.active);
				return go;
			}

			static Type Part(TypeSerialized part)
			{
				if (part.Type == null)
					throw new ArgumentException("The scene names no type " + part.TypeName);
				return part.Type;
			}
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
				case "type":
					Type(line.Trim().Substring(words[0].Length).Trim());
					break;
				case "key":
					KeyCode key;
					if (words.Length > 1 && Enum.TryParse(words[1], true, out key))
						Input.PressKey(key);
					else
						output.WriteLine("Unknown key: " + line.Trim().Substring(words[0].Length).Trim());
					Engine.Step(FrameTime);
					break;
				case "pinch":
					Pinch(new Vector2(Number(words, 1), Number(words, 2)), Number(words, 3), Number(words, 4));
					break;
				case "wait":
					Wait(Number(words, 1));
					break;
				case "screen":
					PrintScreen();
					break;
				case "replay":
					PlayReplay((int)Number(words, 1));
					break;
				case "pause":
				case "resume":
					// The app goes to the background or comes back: Unity's OnApplicationPause (the game saves).
					Engine.ApplicationPause(words[0] == "pause");
					break;
				case "quit":
					return Quit();
				default:
					output.WriteLine("Unknown command: " + words[0]);
					break;
			}
			// The game asked the device to open a page (NativeTools.OpenURL), which a phone's browser would show.
			if (NativeTools.OpenedURL != null)
			{
				output.WriteLine("Opened " + NativeTools.OpenedURL);
				NativeTools.OpenedURL = null;
			}
			// The game asked to quit (NativeTools.QuitApplication): the run ends there.
			if (NativeTools.QuitRequested)
				return Quit();
			return true;
		}

		// OnApplicationQuit (the game saves), then the scene is gone; false, as the run ends.
		bool Quit()
		{
			output.WriteLine("Quit at " + UnityEngine.Time.time.ToString("0.##", CultureInfo.InvariantCulture) + " s.");
			Engine.Quit();
			return false;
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

		// A click as the event system delivers it, on the active button of that name, or else on one that shows that text
		// or the picture of that name (a tile of a list, a tab).
		void Click(string name)
		{
			Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled).ToArray();
			Button button = buttons.FirstOrDefault(b => b.name == name)
				?? buttons.FirstOrDefault(b => b.GetComponentsInChildren<Text>().Any(t => t.isActiveAndEnabled && t.text == name))
				?? buttons.FirstOrDefault(b => b.GetComponentsInChildren<Image>().Any(i => i.isActiveAndEnabled && i.sprite != null && i.sprite.name == name));
			if (button != null)
				ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			else if (!UIDialog.Press(name))
				output.WriteLine("No active button named " + name);
			Engine.Step(FrameTime);
		}

		// Plays back the player's saved replay of that number (ReplayManager.Replays, the newest kept first).
		void PlayReplay(int index)
		{
			ReplayManager replays = Player.Current.GetComponentInChildren<ReplayManager>();
			if (replays == null || index < 0 || index >= replays.Replays.Count)
				output.WriteLine("No replay " + index + "; saved: " + (replays == null ? 0 : replays.Replays.Count));
			else
				replays.Play(replays.Replays[index]);
			Engine.Step(FrameTime);
		}

		// Types the text into the active input field and ends the edit, as Unity raises it.
		void Type(string text)
		{
			InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isActiveAndEnabled);
			if (field == null)
				output.WriteLine("No active input field");
			else
			{
				field.text = text;
				field.onEndEdit.Invoke(field.text);
			}
			Engine.Step(FrameTime);
		}

		// Two fingers centred at the point move apart from one distance to the other over a few frames, then lift; the
		// pointer is held at the first finger and released with it, as Unity makes the mouse from touches.
		void Pinch(Vector2 centre, float from, float to)
		{
			const int Frames = 10;
			for (int i = 0; i <= Frames; i++)
			{
				Vector2 half = new Vector2(Mathf.Lerp(from, to, (float)i / Frames) / 2f, 0f);
				Input.SetTouches(new Touch { fingerId = 0, position = centre - half }, new Touch { fingerId = 1, position = centre + half });
				pointer = centre - half;
				Input.SetMouse(pointer, true);
				Engine.Step(FrameTime);
			}
			Input.SetTouches();
			held = false;
			Input.SetMouse(pointer, false);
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
			foreach (WindowBase window in WindowBase.OpenedWindows)
				output.WriteLine("  [" + window.GetType().Name + "]");
			foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
				output.WriteLine("  " + text.name + ": " + text.text);
			// The items a panel lays out to be dragged onto the map (a recipe's good, a basket, a tool), by their item id.
			foreach (DragItemPrefab item in UnityEngine.Object.FindObjectsOfType<DragItemPrefab>().Where(d => d.isActiveAndEnabled && d.transform.parent.GetComponent<GroupLayoutPool>() != null))
				output.WriteLine("  drag item " + item.ItemId + " at " + UiPoint(item.transform));
			foreach (RawImage image in UnityEngine.Object.FindObjectsOfType<RawImage>().Where(i => i.isActiveAndEnabled && i.texture != null))
				output.WriteLine("  " + image.name + " shows " + image.texture.name);
			// The pictures an open window's parts show (a row's item, the daily bonus's mark of the current day), a blank one left out.
			foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.isActiveAndEnabled && i.sprite != null && i.sprite.name != "" && WindowBase.OpenedWindows.Any(w => i.transform.IsChildOf(w.transform))))
				output.WriteLine("  " + image.name + " shows " + image.sprite.name);
			if (UIDialog.Current != null)
				output.WriteLine("  Dialog " + UIDialog.Current);
			// In another's city the shop button shows the way home.
			if (Player.Active != null && !Player.Active.IsCurrent())
				output.WriteLine("  In the city of " + Player.Active.name + ", the shop button leads home");
			// The map objects a tap reaches (GameCamera's raycast on the clicker, clickable and area layers, the map's
			// clickable objects and the areas that can be opened), at the screen point of the collider's centre or the
			// object's position.
			int layers = LayersManager.clicker | LayersManager.clickable | LayersManager.area;
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layers & 1 << c.gameObject.layer) != 0).Select(c => c.gameObject)
				.Concat(MapObject.objectList.Where(m => m.isActiveAndEnabled && m.IsClickable).Select(m => m.gameObject))
				.Concat(AreaManager.instance.AllAreas.Where(a => a.IsClickable).Select(a => a.gameObject)).Distinct())
			{
				Collider collider = go.GetComponent<Collider>();
				Vector3 world = collider != null ? collider.bounds.center : go.transform.position;
				if (OnScreen(world))
					output.WriteLine("  " + go.name + " at " + ScreenPoint(world));
			}
			// The tiles the road and the footpath lay.
			foreach (Mimenia.SDK.Road.RoadBase road in UnityEngine.Object.FindObjectsOfType<Mimenia.SDK.Road.RoadBase>())
				output.WriteLine("  " + road.name + " lays " + road.Points.Count + " tiles");
			if (AreaHighlight.instance != null && AreaHighlight.instance.IsShown)
				output.WriteLine("  area selected at " + ScreenPoint(AreaHighlight.instance.transform.position) + ", " + AreaHighlight.instance.Nodes.Count + " cells");
			// The buttons a dragged building is dropped on, while they show.
			foreach (HousesButton button in UnityEngine.Object.FindObjectsOfType<HousesButton>().Where(b => b.isActiveAndEnabled))
				output.WriteLine("  " + button.GetType().Name + " at " + UiPoint(button.transform));
			// The bubbles on show, by the object they stand over.
			foreach (Bubble bubble in UnityEngine.Object.FindObjectsOfType<Bubble>().Where(b => b.isActiveAndEnabled && b.GetComponentInParent<BubbleNode>() != null))
				output.WriteLine("  bubble over " + bubble.GetComponentInParent<BubbleNode>().transform.parent.name);
			// The tutorial's pointers on show (FloatingGUI's arrow and hand), by what they point at.
			foreach (FloatingElement pointer in UnityEngine.Object.FindObjectsOfType<FloatingElement>().Where(e => e.isActiveAndEnabled && e.Target != null))
				output.WriteLine("  " + pointer.GetType().Name + " points at " + pointer.Target.name + " at " + (pointer.Target is RectTransform ? UiPoint(pointer.Target) : ScreenPoint(pointer.Target.position)));
			// The units walking or driving the town, where they are now.
			foreach (Unit unit in UnityEngine.Object.FindObjectsOfType<Unit>().Where(u => u.isActiveAndEnabled && OnScreen(u.transform.position)))
				output.WriteLine("  unit " + unit.name + " at " + ScreenPoint(unit.transform.position));
			if (SelectionHighlight.instance != null && SelectionHighlight.instance.IsShown)
				output.WriteLine("  selected at " + ScreenPoint(SelectionHighlight.instance.Center) + ", " + SelectionHighlight.instance.Size.x + " x " + SelectionHighlight.instance.Size.y + " cells");
			// The sprites the map's objects show (a desk's order icons, a station's marks and presents), a blank one left out.
			foreach (Component part in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.enabled && r.sprite != null && r.sprite.name != "")
				.Concat<Component>(UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.enabled && i.sprite != null && i.sprite.name != "" && i.transform.root.GetComponent<Canvas>() == null)).Where(c => c.gameObject.activeInHierarchy && OnScreen(c.transform.position)))
				output.WriteLine("  " + part.name + " shows " + (part is Image ? ((Image)part).sprite : ((SpriteRenderer)part).sprite).name);
			// The animators on show that play a state (on the map or on an open window), by the object of the game that carries them.
			foreach (Animator animator in UnityEngine.Object.FindObjectsOfType<Animator>().Where(a => a.isActiveAndEnabled && a.playing != null && (a.transform is RectTransform || OnScreen(a.transform.position))))
			{
				Transform owner = animator.transform;
				while (owner.parent != null && !owner.GetComponents<MonoBehaviour>().Any(m => m.GetType().Assembly == typeof(Player).Assembly))
					owner = owner.parent;
				output.WriteLine("  " + owner.name + " " + animator.name + " plays " + animator.playing);
			}
		}

		static string ScreenPoint(Vector3 world)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(world);
			return Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y);
		}

		// A part of the canvas, whose place is its screen point.
		static string UiPoint(Transform part)
		{
			return Mathf.RoundToInt(part.position.x) + " " + Mathf.RoundToInt(part.position.y);
		}

		static bool OnScreen(Vector3 world)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(world);
			return point.x >= 0f && point.x < Screen.width && point.y >= 0f && point.y < Screen.height;
		}
	}
}
