// Starts the game as the host does, on a PlayerPrefs file of its own, and drives it through the host's commands.
using System;
using System.IO;
using System.Linq;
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

		// A start on a PlayerPrefs file of its own, or on the file an earlier start saved to.
		public GameFixture(string prefsFile = null)
		{
			PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "mimenia-test-" + Guid.NewGuid().ToString("N") + ".prefs.json");
			UnityEngine.Debug.Quiet = true;
			UnityEngine.Debug.Logged.Clear();
			PlayerPrefs.FilePath = PrefsFile;
			Game = Host.Game.Start(Output);
		}

		public string Run(params string[] commands)
		{
			Output.GetStringBuilder().Clear();
			foreach (string c in commands)
				Game.Execute(c);
			return Output.ToString();
		}

		public string[] Errors
		{
			get { return UnityEngine.Debug.Logged.Where(l => l.Key == LogType.Error || l.Key == LogType.Exception).Select(l => l.Value).ToArray(); }
		}

		public void Dispose()
		{
			Engine.Reset();
		}
	}
}
