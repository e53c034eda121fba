// Renaming the city, the sounds and their toggles, a session's replay, and a version reactor clearing an
// area, through the host's start.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimenia.Tests
{
	public class CityPartsTests
	{
		// Changes the saved profile (slot data_0) of a PlayerPrefs file, as another build or a spoiled file would have it.
		internal static void EditProfile(string prefs, Action<JObject> edit)
		{
			// data_0 holds the profile as a JSON string, so it is parsed a second time.
			JObject file = JObject.Parse(File.ReadAllText(prefs));
			JObject profile = JObject.Parse((string)file["data_0"]);
			edit(profile);
			// The edited profile is written back as a string, keeping the format that the load
			// expects.
			file["data_0"] = profile.ToString();
			File.WriteAllText(prefs, file.ToString());
		}

		static bool Logged(string text)
		{
			// Matches any logged message that contains the text anywhere in it.
			return UnityEngine.Debug.Logged.Any(l => l.Value.Contains(text));
		}

		[Fact]
		public void TheCityIsRenamedAnEmptyNameIgnoredAndTheNameKeptAfterARestart()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				Assert.Contains("nameText: Riverside", game.Run("wait 1", "click renameCityButton", "type Riverside", "click okButton", "screen"));
				// Typing nothing keeps the earlier name.
				Assert.Contains("nameText: Riverside", game.Run("click renameCityButton", "type ", "click okButton", "screen"));
				game.Run("quit");
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				// After the restart the name shows under the cityNameText label.
				Assert.Contains("cityNameText: Riverside", game.Run("wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ItemLevelUpAndIdleSoundsAreLoggedAndTheSoundAndMusicTogglesAreKept()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1");
				// The theme starts at full volume at the first start.
				Assert.True(Logged("AudioController: plays theme (music) at volume 1"));
				// 350 experience crosses the 100 threshold, so the level-up sound is logged along
				// with the item sounds.
				Player.Current.Items.AddItem(ItemDatabase.instance.expId, 350, null, StatisticTag.NONE);
				game.Run("wait 10");
				foreach (string sound in new[] { "exp", "congrats", "coin", "farm" })
					Assert.True(Logged("AudioController: plays " + sound + " at volume 1"), sound);
				// Both toggles are switched off before the quit, so the save keeps them off.
				game.Run("click settingsButton", "click soundButton", "click musicButton", "quit");
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 11");
				Assert.False(SoundManager.sfx || SoundManager.music);
				// With sound off the farm's sound still plays, but at volume 0, and the theme
				// never starts.
				Assert.True(Logged("AudioController: plays farm at volume 0"));
				Assert.False(Logged("plays theme"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ASavedSessionIsPlayedBackAndASpoiledReplayReportsItsError()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				string flowerbed = Regex.Match(game.Run("wait 1", "screen"), @"flowerbed at (\d+ \d+)").Groups[1].Value;
				game.Run("tap " + flowerbed, "wait 1", "quit");
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				// Only one replay is saved, so index 3 is refused with the count that exists.
				Assert.Contains("No replay 3; saved: 1", game.Run("wait 1", "replay 3"));
				// Nothing is selected before the replay runs.
				Assert.DoesNotContain("selected at ", game.Run("screen"));
				// The recorded tap selects the flowerbed again.
				Assert.Contains("selected at ", game.Run("replay 0", "wait 3", "screen"));
				Assert.True(Logged("Loading replay savegame") && Logged("Mouse state: Down") && Logged("Mouse state: Up"));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				game.Run("quit");
			}
			// Replaces the replay list with a single entry whose payload is valid base64 but not a
			// zip, so the load must fail.
			EditProfile(prefs, p => p["rpl"] = new JObject { ["r"] = new JArray(new JObject { ["s"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("not a zip")) }) }.ToString());
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1", "replay 0", "wait 1");
				Assert.Contains("Error loading steam!", game.Errors);
			}
		}

		[Fact]
		public void AProfileOfAnOlderVersionLoadsWithTheFreedAreasEntitiesInStorage()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				Assert.Contains("flowerbed at ", game.Run("wait 1", "screen"));
				game.Run("quit");
			}
			// Citizens were walking near the flowerbed and the dog when the older version saved.
			EditProfile(prefs, p =>
			{
				// Marks the profile as saved by an older version.
				p["ver"] = "0.9";
				JObject entities = JObject.Parse((string)p["en"]);
				// Adds eight citizens at x = 2.5, 3.0, … 6.0 and z = 9, with eIds 100, 102, … 114.
				for (int i = 0; i < 8; i++)
					((JArray)entities["list"]).Add(new JObject { ["eId"] = 100 + 2 * i, ["x"] = 2.5 + 0.5 * i, ["z"] = 9, ["sId"] = 33 });
				p["en"] = entities.ToString();
			});
			using (GameFixture game = new GameFixture(prefs))
			{
				// The stored flowerbed leaves the map at once; the dog and the citizens stay.
				string screen = game.Run("wait 0.2", "screen");
				Assert.DoesNotContain("flowerbed at ", screen);
				Assert.Contains("dog at ", screen);
				Assert.Contains("house at ", screen);
				Assert.Equal(8, Player.Current.Entities.GetEntities().Count(e => e.EntityData.name == "citizen"));
				// Exactly one entity is in storage, and the storage count agrees.
				Assert.Single(Player.Current.Entities.GetEntitiesInStorage(4));
				Assert.Equal(1, Player.Current.Entities.storageCount());
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
