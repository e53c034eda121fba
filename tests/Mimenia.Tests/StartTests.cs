// The game's start, the profile's save and load, and levelling up, through the Player as the host starts it;
// the daily bonus and the award for coming back, by the day of the profile's last save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimenia.Tests
{
	/// <summary>
	/// Starts the game through GameFixture, with a fresh or prepared prefs file, and checks the
	/// Player it loads, what quit and autosave write, and the rewards of levelling. Tests spanning
	/// restarts keep PrefsFile, quit to save, then start a new fixture on it. Away edits a saved
	/// profile through CityPartsTests.EditProfile, moving its last-save time back by whole days so
	/// the next start sees the player as away.
	/// </summary>
	public class StartTests
	{
		static int Count(Item item)
		{
			return item.Count;
		}

		[Fact]
		public void FirstStartMakesANewProfileWithTheDefaultItemsAndEntities()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Player player = Player.Current;
				Assert.True(player.Loaded);
				Assert.True(player.IsNewProfile);
				Assert.Equal(1, player.level);
				Assert.Equal(500, Count(player.Items.Coins));
				// Sorted by name so order does not matter; the reload test counts the same 14.
				Assert.Equal(new[] { "bush", "bush", "delivery", "Desk_plane", "Desk_ship", "dog", "farm", "flowerbed", "garbage", "house", "old_mill", "path", "Railway", "road" }, player.Entities.GetEntities().Select(e => e.EntityData.name).OrderBy(n => n));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AnEmptyPrefsFileHoldsNoProfileSoTheStartMakesANewOne()
		{
			// GetTempFileName makes an empty file, which the start treats as holding no profile.
			using (GameFixture game = new GameFixture(Path.GetTempFileName()))
			{
				game.Run("wait 1");
				Assert.True(Player.Current.IsNewProfile);
				Assert.Empty(game.Errors);
				File.Delete(game.PrefsFile);
			}
		}

		[Fact]
		public void ABrokenProfileAsksWhetherToStopSavingAndNoPressedByItsTextKeepsSaving()
		{
			// The profile holds only a level and an items entry of this shape, which the load
			// rejects, leaving Loaded false.
			string profile = JsonConvert.SerializeObject(new Dictionary<string, string> { { "lvl", "1" }, { "it", "{\"i\":[5]}" } });
			string prefs = Path.GetTempFileName();
			File.WriteAllText(prefs, JsonConvert.SerializeObject(new Dictionary<string, string> { { "data_0", profile } }));
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				Assert.False(Player.Current.Loaded);
				Assert.Contains("[Yes (Recommended)] [No]", game.Run("screen"));
				// No is clicked by its text, after which the player counts as loaded and no dialog
				// remains.
				game.Run("click No");
				Assert.True(Player.Current.Loaded);
				Assert.Null(UIDialog.Current);
			}
			File.Delete(prefs);
		}

		[Fact]
		public void TheScreenShowsTheCityAndATapOnABuildingSelectsIt()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "screen");
				Assert.Contains("farm at ", screen);
				Assert.Contains("flowerbed at ", screen);
				// The flowerbed's coordinates are read from the dump, as QuestTests.Point does.
				string flowerbed = Regex.Match(screen, @"flowerbed at (\d+ \d+)").Groups[1].Value;
				Assert.Contains("selected at ", game.Run("tap " + flowerbed, "wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void QuitSavesTheProfileAndTheNextStartLoadsTheSameCity()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1");
				// 42 coins on top of the starting 500 make the 542 checked after the reload.
				Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 42, null, StatisticTag.NONE);
				game.Run("quit");
			}
			Assert.Contains("data_0", File.ReadAllText(prefs));
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				Player player = Player.Current;
				Assert.False(player.IsNewProfile);
				Assert.Equal(542, Count(player.Items.Coins));
				Assert.Equal(14, player.Entities.GetEntities().Count);
				Assert.Empty(game.Errors);
			}
			File.Delete(prefs);
		}

		[Fact]
		public void AutosaveWritesTheProfileWhileTheGameRuns()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Before 180 seconds no profile is written; the 181-second wait passes the
				// autosave.
				Assert.False(File.Exists(game.PrefsFile) && File.ReadAllText(game.PrefsFile).Contains("\"data_0\""));
				game.Run("wait 181");
				Assert.Contains("\"data_0\"", File.ReadAllText(game.PrefsFile));
				File.Delete(game.PrefsFile);
			}
		}

		[Fact]
		public void ExperienceRaisesTheLevelPaysEachLevelsRewardAndShowsTheLevelUpWindow()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Player player = Player.Current;
				// 350 experience gains two levels with 50 left over; the rewards add 100 and 150
				// coins and 2 and 1 gems to the starting 500 coins and 20 gems.
				player.Items.AddItem(ItemDatabase.instance.expId, 350, null, StatisticTag.NONE);
				game.Run("wait 1");
				Assert.Equal(3, player.level);
				Assert.Equal(50, Count(player.Items.Experience));
				Assert.Equal(500 + 100 + 150, Count(player.Items.Coins));
				Assert.Equal(20 + 2 + 1, player.Items.ItemCount(ItemDatabase.instance.bankCurrencyId));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				Assert.Contains(WindowBase.OpenedWindows, w => w is UILevelUpInterface);
			}
		}

		// The saved profile of PREFS at level 5 (the daily bonus's), saved DAYS earlier, with the daily bonus's state DAILY.
		static void Away(string prefs, int days, string daily = null)
		{
			CityPartsTests.EditProfile(prefs, p =>
			{
				// Level 5 is needed for the daily bonus.
				p["lvl"] = "5";
				// last holds a DateTime's binary form as a string; subtracting DAYS makes the save
				// look that many days older.
				p["last"] = DateTime.FromBinary(long.Parse((string)p["last"])).AddDays(-days).ToBinary().ToString();
				if (daily != null)
				{
					// cdt is itself a JSON string; its daily entry is replaced by DAILY parsed as
					// JSON.
					JObject custom = JObject.Parse((string)p["cdt"]);
					custom["daily"] = JObject.Parse(daily);
					p["cdt"] = custom.ToString();
				}
			});
		}

		[Fact]
		public void TheDailyBonusRunGoesOnDayByDayRoundsPastItsLastDayAndTwoDaysAwayPayTheAwardForComingBackOnce()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				// A first start and quit write the profile the loop then edits.
				game.Run("wait 1", "quit");
			}
			// The days away, the run's state saved (else as the last start left it), the day then current (none: the window
			// stays shut, as today's is taken) and its coins: the day after the last of five the run rounds to the first.
			foreach ((int days, string daily, int current, int coins) start in new[] { (0, (string)null, 1, 50), (0, null, 0, 0), (1, null, 2, 100), (1, "{\"r\":4,\"c\":true}", 1, 50) })
			{
				// Each start edits what the previous quit saved, so the cases depend on their
				// order.
				Away(prefs, start.days, start.daily);
				using (GameFixture game = new GameFixture(prefs))
				{
					string screen = game.Run("wait 3", "screen");
					int coins = Count(Player.Current.Items.Coins);
					// The daily window shows only when a day is current.
					Assert.Equal(start.current > 0, screen.Contains("[UIDailyBonus]"));
					if (start.current > 0)
						Assert.Contains("day " + start.current + " shows current", screen);
					// Clicked even when the window is shut, which then pays nothing.
					game.Run("click collectButton");
					Assert.Equal(coins + start.coins, Count(Player.Current.Items.Coins));
					game.Run("quit");
				}
			}
			// Two days away the run starts again, and the award for coming back opens instead; it pays once.
			Away(prefs, 2);
			using (GameFixture game = new GameFixture(prefs))
			{
				string screen = game.Run("wait 3", "screen");
				Assert.Contains("[UIAwardForTheReturn]", screen);
				Assert.Contains("countText: 300", screen);
				int coins = Count(Player.Current.Items.Coins), gems = Count(Player.Current.Items.Gems);
				game.Run("click collectButton");
				// The window is reopened and collected again; the totals, 300 coins and 10 gems,
				// show it paid once.
				GUIManager.Instance.OpenWindow<UIAwardForTheReturn>();
				game.Run("click collectButton");
				Assert.Equal(coins + 300, Count(Player.Current.Items.Coins));
				Assert.Equal(gems + 10, Count(Player.Current.Items.Gems));
				// The run of days in a row is back at 0.
				Assert.Equal(0, UIDailyBonus.Instance.InARow);
				Assert.Empty(game.Errors);
			}
			File.Delete(prefs);
		}
	}
}
