// The tutorial a new profile plays, answered through the host's commands, and the waits it rests on.
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Newtonsoft.Json;
using Mimenia.SDK.Tutorial;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	public class TutorialTests
	{
		// The play counts the saved profile holds.
		static JObject Played(string prefsFile)
		{
			Dictionary<string, string> prefs = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(prefsFile));
			return (JObject)JObject.Parse(JObject.Parse(prefs["data_0"])["tut"].ToString())["pc"];
		}

		[Fact]
		public void ANewProfilesTutorialRunsFromItsFirstDialogToItsEndAndSavesAsPlayed()
		{
			string prefs;
			using (GameFixture game = new GameFixture(tutorial: true))
			{
				Assert.Contains("text: Welcome, mayor!", game.Run("wait 1", "screen"));
				string screen = game.Run("click nextButton", "wait 0.5", "screen");
				Assert.Contains("text: This is your farm. Tap it!", screen);
				screen = game.Run("click nextButton", "wait 0.5", "tap " + QuestTests.Point(screen, "farm"), "wait 1", "screen");
				Assert.Contains("TutorialArrow points at farm", screen);
				// The farm's progress window (the produce window closed by a tap beside it) points at its speed-up button,
				// which a tap at the point shown presses.
				screen = game.Run("tap 100 650", "wait 1", "tap " + QuestTests.Point(screen, "farm"), "wait 1", "screen");
				Assert.Contains("text: Tap the speed-up button to finish at once.", screen);
				Assert.Contains("TutorialArrow points at speedUpButton", screen);
				Assert.Contains("text: Tap the settings button.", game.Run("tap " + QuestTests.Point(screen, "points at speedUpButton"), "wait 1", "screen"));
				Assert.Contains("UITraningAnim lessonAnimator plays Settings", game.Run("click nextButton", "click settingsButton", "wait 0.5", "screen"));
				// The girl walks to the tutorial's path and along it, to its last point.
				screen = game.Run("click okButton", "wait 5", "pinch 640 360 400 100", "wait 5", "screen");
				Vector3 end = Camera.main.WorldToScreenPoint(GameObject.Find("/Tutorials/Tutorial Path/Tutorial Path 2").transform.position);
				Assert.Contains($"unit girl at {Mathf.RoundToInt(end.x)} {Mathf.RoundToInt(end.y)}", screen);
				// It waits for a citizen to be given the goods it asks for: tapped where the zoomed-out map shows it.
				Assert.DoesNotContain("text: Visit your friends", screen);
				foreach (Match citizen in Regex.Matches(screen, @"  citizen at (\d+ \d+)"))
					if ((screen = game.Run("tap " + citizen.Groups[1].Value, "wait 0.5", "screen")).Contains("[UIMobsInterface]"))
						break;
				string[] item = QuestTests.Point(screen, "drag item \\d+").Split(' ');
				int x = int.Parse(item[0]), y = int.Parse(item[1]);
				screen = game.Run($"press {x} {y}", $"move {x + 60} {y + 60}", $"move {x + 120} {y + 120}", "release", "wait 0.5", "screen");
				Assert.DoesNotContain("text: Visit your friends", screen);
				// The farm's wheat collected from its table, a tap opens its produce window, whose recipe the tutorial selects.
				screen = game.Run("tap " + QuestTests.Point(screen, "table item"), "wait 1", "screen");
				screen = game.Run("tap " + QuestTests.Point(screen, "farm"), "wait 1", "screen");
				Assert.Contains("[UIProduceInterface]", screen);
				Assert.Contains("text: Visit your friends", screen);
				// Another window does not end the friends step; the friends window does.
				Assert.DoesNotContain("text: Well done!", game.Run("click nextButton", "click addCrystalButton", "wait 1", "screen"));
				Assert.Contains("text: Well done!", game.Run("click friendsButton", "wait 2", "screen"));
				Assert.DoesNotContain("[UITutorialInterface]", game.Run("click nextButton", "wait 1", "screen"));
				game.Run("quit");
				Assert.Equal(1, (int)Played(game.PrefsFile)["Tutorial"]);
				Assert.Empty(game.Errors);
				prefs = game.PrefsFile;
			}
			// The played profile's next start does not play it again, the delivery station the tutorial built beside
			// opens by a tap, and its quit saves.
			using (GameFixture game = new GameFixture(prefs, tutorial: true))
			{
				string screen = game.Run("wait 1", "screen");
				Assert.DoesNotContain("[UITutorialInterface]", screen);
				Assert.Contains("[UICarQuests]", game.Run("tap " + QuestTests.Point(screen, "delivery"), "wait 1", "screen"));
				game.Run("click CloseButton", "wait 1");
				game.Run("quit");
				Assert.Equal(2, (int)Played(prefs)["Tutorial Start"]);
				Assert.Empty(game.Errors);
			}
			File.Delete(prefs);
		}
	

		static T Stage<T>(Tutorial tutorial) where T : TutorialStage
		{
			T stage = new GameObject(tutorial.name + " " + typeof(T).Name).AddComponent<T>();
			tutorial.Stages.Add(stage);
			return stage;
		}

		[Fact]
		public void APlayCountConditionWaitsWhileItsTutorialPlaysAndTheTutorialHoldsTheSavesWhileItPlays()
		{
			using (GameFixture game = new GameFixture(tutorial: true))
			{
				game.Run("wait 1");
				Tutorial first = new GameObject("First").AddComponent<Tutorial>();
				Stage<TutorialActionWait>(first).Seconds = 2f;
				Tutorial second = new GameObject("Second").AddComponent<Tutorial>();
				TutorialConditionPlayCount played = Stage<TutorialConditionPlayCount>(second);
				played.Target = first;
				played.Type = TutorialConditionPlayCount.ConditionType.Played;
				first.Begin();
				second.Begin();
				game.Run("wait 1");
				Assert.True(second.IsPlaying);
				game.Run("wait 1.1");
				Assert.False(first.IsPlaying);
				Assert.False(second.IsPlaying);
				Assert.Equal(1, Tutorials.PlayCount(second));
				// The scene's tutorial still plays its first dialog: the quit does not save.
				Assert.Contains("[UITutorialInterface]", game.Run("screen"));
				game.Run("quit");
				Assert.False(File.Exists(game.PrefsFile) && File.ReadAllText(game.PrefsFile).Contains("data_0"));
				Assert.Empty(game.Errors);
			}
		}
	}
}
