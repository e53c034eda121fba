// Starts the game as the host does, on a PlayerPrefs file of its own, and drives it through the host's commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Mimenia.Host;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mimenia.Tests
{
	public sealed class GameFixture : IDisposable
	{
		public readonly StringWriter Output = new StringWriter();
		public readonly string PrefsFile;
		public Host.Game Game { get; private set; }

		// A start on a PlayerPrefs file of its own, or on the file an earlier start saved to. The tutorial that a new
		// profile plays (it holds the camera and the saves) is stopped as it begins, but for the tests of the tutorial.
		// A scene named is loaded with the main one, as the host's argument does (promo). Each start draws the same
		// random numbers, so a run gives the same city and the same drops.
		public GameFixture(string prefsFile = null, bool tutorial = false, string scene = null)
		{
			if (!tutorial)
				Mimenia.SDK.Tutorial.Tutorials.OnBegin += StopTutorial;
			PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "mimenia-test-" + Guid.NewGuid().ToString("N") + ".prefs.json");
			UnityEngine.Debug.Quiet = true;
			UnityEngine.Debug.Logged.Clear();
			PlayerPrefs.FilePath = PrefsFile;
			UnityEngine.Random.seed = 1;
			Game = Host.Game.Start(Output, scene);
		}

		public string Run(params string[] commands)
		{
			Output.GetStringBuilder().Clear();
			foreach (string c in commands)
				Game.Execute(c);
			return Output.ToString();
		}

		// The point screen gives for NAME or, where a walking unit stands in front (the game's pick takes a unit's collider
		// before a building's cells), the nearest point within 40 pixels that the game's pick
		// (GameCamera.GetScreenPointObject) finds NAME at, off the items a panel offers to drag.
		public string PointOf(string name)
		{
			string screen = Run("screen");
			Match at = Regex.Match(screen, Regex.Escape(name) + @" at (-?\d+) (-?\d+)");
			MatchCollection items = Regex.Matches(screen, @"drag item \S+ at (-?\d+) (-?\d+)");
			int x0 = int.Parse(at.Groups[1].Value), y0 = int.Parse(at.Groups[2].Value);
			for (int r = 0; r <= 40; r += 10)
				for (int x = x0 - r; x <= x0 + r; x += 10)
					for (int y = y0 - r; y <= y0 + r; y += 10)
					{
						GameObject hit = GameCamera.instance.GetScreenPointObject(Camera.main.ScreenPointToRay(new Vector3(x, y)));
						if (hit != null && hit.name == name && !items.Any(m => Math.Abs(int.Parse(m.Groups[1].Value) - x) < 30 && Math.Abs(int.Parse(m.Groups[2].Value) - y) < 30))
							return x + " " + y;
					}
			return x0 + " " + y0;
		}

		public string Tap(string name)
		{
			return Run("tap " + PointOf(name), "wait 1");
		}

		public string[] Errors
		{
			get { return UnityEngine.Debug.Logged.Where(l => l.Key == LogType.Error || l.Key == LogType.Exception).Select(l => l.Value).ToArray(); }
		}

		// The end of the run: the next start in this process sees what a new process would, so the game's static events
		// drop the handlers of this run's destroyed scene objects (bound to them, or to a closure that holds them), nobody
		// is signed in, and the scene objects' save keys are free again.
		public void Dispose()
		{
			Mimenia.SDK.Tutorial.Tutorials.OnBegin -= StopTutorial;
			Engine.Reset();
			foreach (Type type in typeof(Mimenia.SDK.Player).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Delegate handlers = typeof(Delegate).IsAssignableFrom(field.FieldType) ? (Delegate)field.GetValue(null) : null;
					if (handlers != null)
						field.SetValue(null, handlers.GetInvocationList().Where(h => !Dead(h.Target, h.Method)).Aggregate((Delegate)null, Delegate.Combine));
				}
			// Nobody is signed in, as at a new process's start.
			Mimenia.SDK.SocialPlatforms.SocialManager.SignOut();
			// Nobody is quitting, as at a new process's start.
			Mimenia.SDK.Player.IsQuitting = false;
			// The droppers' handlers, which a process subscribes once.
			Static(typeof(ToolsDropper), "subscribed").SetValue(null, false);
			// The scene objects' save keys, which they keep for the whole run.
			((System.Collections.IDictionary)Static(typeof(PlayerData), "CustomSerializers").GetValue(null)).Clear();
			// The profile's keys the player gathers for its saves and replays.
			((System.Collections.IDictionary)Static(typeof(Mimenia.SDK.Player), "param").GetValue(null)).Clear();
			// The map objects waiting for their colliders, and the coroutine of the gone map that gave them out: a run that
			// ends while objects still wait leaves it set, and no object of the next start would be put on the map.
			((System.Collections.IList)Static(typeof(MapObject), "ActivationQueue").GetValue(null)).Clear();
			Static(typeof(MapObject), "routine").SetValue(null, null);
		}

		// A private static field of the game, which the run leaves set.
		static FieldInfo Static(Type type, string name)
		{
			return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
		}

		static void StopTutorial(Mimenia.SDK.Tutorial.Tutorial tutorial, int played)
		{
			tutorial.Stop();
		}

		static bool Dead(object target, MethodInfo method)
		{
			UnityEngine.Object obj = target as UnityEngine.Object;
			if (obj is object)
				return obj == null;
			// A lambda that captures nothing is bound to its class's shared instance; unless a static constructor (run
			// once a process) added it, a scene object of this run did.
			if (target != null && target.GetType().Name == "<>c")
				return !method.Name.StartsWith("<.cctor>");
			return target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)
				&& target.GetType().GetFields().Any(f => { UnityEngine.Object o = f.GetValue(target) as UnityEngine.Object; return o is object && o == null; });
		}
	}
}
