// The camera, buying and placing buildings, moving, selling and storing them, buying areas and the
// people limit, through the host's commands.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	public class BuildingTests
	{
		// Where the last screen shows the named object.
		static string At(string screen, string name)
		{
			// The two leading spaces are part of the pattern, and the last match wins when the
			// name is listed more than once. For example, "  farm at 640 360" yields "640 360". No
			// match fails the test through NotEmpty rather than through an index error.
			MatchCollection found = Regex.Matches(screen, "  " + name + @" at (\d+ \d+)");
			Assert.NotEmpty(found);
			return found[found.Count - 1].Groups[1].Value;
		}

		// A part of the profile the run saved, by its key ("en" the entities, "zn" the areas).
		internal static string Saved(GameFixture game, string key)
		{
			// The prefs file is a JSON map of strings, and the profile under data_0 is itself JSON
			// text, so it is parsed twice. The value under the key is returned in string form, and
			// the tests compare it with compact JSON text.
			var prefs = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(game.PrefsFile));
			return JsonConvert.DeserializeObject<Dictionary<string, object>>(prefs["data_0"])[key].ToString();
		}

		static int Coins
		{
			get { return Player.Current.Items.Coins.Count; }
		}

		static List<EntityBase> Entities(string name)
		{
			// Single throws unless exactly one database entry has the name. ToList takes a
			// snapshot, so later changes to the map do not alter a list already returned.
			return Player.Current.Entities.GetEntities(EntityDatabase.instance.entries.Single(e => e.name == name)).ToList();
		}

		// A long press on the named building, then a drag to the point and a release.
		static string Drag(GameFixture game, string name, string to)
		{
			// The source point comes from a fresh screen. The two-second wait after the press
			// gives the long press time to take hold before anything moves.
			string from = At(game.Run("screen"), name);
			game.Run("press " + from, "wait 2");
			// A target named is found where it shows once the press has settled the camera.
			if (!char.IsDigit(to[0]))
				to = At(game.Run("screen"), to);
			game.Run("move " + to);
			// The screen is captured while the building is still held, before the release. This
			// way it shows messages such as DragNotAllowed that belong to the held state.
			string screen = game.Run("screen");
			game.Run("release", "wait 1");
			return screen;
		}

		[Fact]
		public void AShopTileBuysABuildingThatIsPlacedPaidOnConfirmBuiltByItsTimerAndFinishedByATapForItsExperience()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "wait 1", "screen");
				int exp = (int)Player.Current.Items.Experience.Count;
				// After the buy the shop is closed and the fountain waits to be placed. Coins are
				// still 500 because payment waits for the placement to be confirmed.
				Assert.DoesNotContain("[ShopWindow]", screen);
				Assert.Equal("fountain", ShopItem.lastBought.name);
				Assert.Equal(500, Coins);
				// The tap at 100 600 confirms the placement, and only then are the 80 coins taken
				// (500 to 420). The entity is still a builder at this point.
				game.Run("tap 100 600", "wait 1");
				EntityBuilder builder = (EntityBuilder)Entities("fountain").Single();
				Assert.Equal(420, Coins);
				Assert.False(builder.IsComplete);
				// Ten seconds of game time complete the fountain's build timer.
				game.Run("wait 10");
				Assert.True(builder.IsComplete);
				// The tap on the finished building turns the builder into a decoration and pays
				// its experience.
				game.Run("tap " + At(game.Run("screen"), "fountain"), "wait 1");
				Assert.IsType<EntityDecoration>(Entities("fountain").Single());
				game.Run("quit");
				Assert.Contains("\"sId\":11", Saved(game, "en"));
				// The fountain's expOnBuild (Entities.json).
				Assert.Contains("{\"i\":3,\"c\":" + (exp + 5) + "}", Saved(game, "it"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ATapOnTheConfirmBubbleOfABoughtBuildingCancelsItUnpaid()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "wait 1", "screen");
				Assert.Contains("bubble over fountain", screen);
				// The clone's parentheses are escaped, because At uses the name as part of a
				// regex.
				game.Run("tap " + At(screen, @"BubbleButton\(Clone\)"), "wait 1");
				Assert.Empty(Entities("fountain"));
				Assert.Equal(500, Coins);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABuildingStillBeingPlacedAtQuitIsNotSavedSoTheNextStartBuysItAgain()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1", "click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "wait 1", "quit");
				// The fountain that was still being placed does not appear among the saved
				// entities.
				Assert.DoesNotContain("\"tg\":11", Saved(game, "en"));
				// The path is kept past the dispose, so a second fixture can start from the same
				// saved file.
				prefs = game.PrefsFile;
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				// After the restart the fountain can be bought again and waits for confirmation
				// once more.
				Assert.Contains("bubble over fountain", game.Run("wait 1", "click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheShopTabsNewCountGoesOnceItsNewBuildingHasBeenSeen()
		{
			using (GameFixture game = new GameFixture())
			{
				// Level 2 brings the bakery, new in the production tab.
				game.Run("wait 1");
				// 100 experience is the level-one threshold checked in PlayerRulesTests, so this
				// reaches level 2.
				Player.Current.Items.AddItem(ItemDatabase.instance.expId, 100, null, StatisticTag.NONE);
				game.Run("wait 3");
				// Closes what the level-up opened, so the next click reaches the shop button.
				GUIManager.Instance.CloseAllWindows(true);
				Assert.Contains("newCountText: 1", game.Run("click shopButton", "wait 1", "screen"));
				// Opening the production tab marks the bakery as seen. Switching to another tab
				// then shows no new count on any tab.
				Assert.DoesNotContain("newCountText", game.Run("click production", "wait 1", "click houses", "wait 1", "screen"));
				Assert.DoesNotContain("newCountText", game.Run("click closeButton", "wait 1", "click shopButton", "wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABuyOverTheLimitUnderTheLevelOrShortOfWorkersIsRefusedWithTheReasonAndTooFewCoinsAskForWhatIsMissing()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Counts every entity that is neither a customer nor a citizen, which is the set
				// the one-more check below compares against.
				int city = Player.Current.Entities.GetEntities().Count(e => e.EntityData.Category != EntityCategory.Customer && e.EntityData.Category != EntityCategory.Citizen);
				game.Run("click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "wait 1", "tap 100 600", "wait 1");
				// A second fountain is refused because the limit has been reached.
				Assert.Contains("text: " + Language.Get("FailLimitReached"), game.Run("click shopButton", "wait 1", "click decorations", "wait 1", "click fountain", "screen"));
				// The bakery is refused under level 2, and the message carries the level that is
				// needed.
				Assert.Contains("text: " + Language.Get("Level_needed", 2), game.Run("click production", "wait 1", "click bakery", "screen"));
				// The bakery needs ten people at work: the need-people message over the shop says so.
				Player.Current.Population.Value = 0;
				// With the population at zero, reaching level 2 leaves only the missing workers to
				// block the bakery.
				QuestTests.ReachLevel(game, 2);
				string workers = game.Run("click shopButton", "wait 1", "click production", "wait 1", "click bakery", "wait 1", "screen");
				Assert.Contains("[ShopWindow]", workers);
				Assert.Contains("titleText: " + Language.Get("workPeopleLocale"), workers);
				// Only the first fountain was added. None of the refused buys placed anything.
				Assert.Equal(city + 1, Player.Current.Entities.GetEntities().Count(e => e.EntityData.Category != EntityCategory.Customer && e.EntityData.Category != EntityCategory.Citizen));
				// Removes all coins but 20.
				Player.Current.Items.RemoveItems(new List<Item> { new Item(ItemDatabase.instance.basicCurrencyId, Coins - 20) }, null, StatisticTag.NONE);
				string shortage = game.Run("click okButton", "click decorations", "wait 1", "click flowerbed", "wait 1", "tap 100 600", "wait 1", "screen");
				Assert.Contains("[UINeedResourcesInterface]", shortage);
				// The row shows the 30 coins missing of the flowerbed's 50.
				Assert.Matches(@"  countText: 30\s", shortage);
				// Nothing is paid when the buy fails for lack of coins.
				Assert.Equal(20, Coins);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ALongPressDragsABuildingToAFreeCellWhichTheProfileKeeps()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// A target made of digits is used as the point directly, with no lookup.
				Drag(game, "flowerbed", "200 500");
				Vector3 cell = Entities("flowerbed").Single().ViewObjectTransform.position;
				// 4, 0, 10 is the flowerbed's starting cell, which the sale test also relies on.
				Assert.NotEqual(new Vector3(4f, 0f, 10f), cell);
				game.Run("quit");
				// The format "0.0#" writes one or two decimals, for example 6 as 6.0 and 6.25 as
				// 6.25. The invariant culture keeps the decimal point from becoming a comma.
				Assert.Contains(string.Format(CultureInfo.InvariantCulture, "\"eId\":25,\"x\":{0:0.0#},\"z\":{1:0.0#}", cell.x, cell.z), Saved(game, "en"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABuildingDraggedOntoAnOccupiedCellShowsItCannotStandThereAndGoesToAFreeOne()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Assert.Contains("text: " + Language.Get("DragNotAllowed"), Drag(game, "flowerbed", "farm"));
				EntityBase flowerbed = Entities("flowerbed").Single();
				// CheckFreeSpace is true for the cell the flowerbed ended on, so it was moved off
				// the occupied one.
				Assert.True(Map.CheckFreeSpace(flowerbed.GetData<ComponentMapObjectData>().mapObject, flowerbed.ViewObjectTransform.position));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABuildingDroppedOnTheSaleButtonIsSoldForItsPriceThatTheCoinCounterShowsOrGoesBackWhenTheSaleIsClosed()
		{
			using (GameFixture game = new GameFixture())
			{
				// Pressing and moving to 400 300 shows the sale button, and its point is read from
				// that same screen.
				string screen = game.Run("wait 1", "press " + At(game.Run("wait 1", "screen"), "flowerbed"), "wait 2", "move 400 300", "screen");
				string sale = At(screen, "SaleHousesButton");
				// The drop opens a sale confirmation that shows the price of 50.
				game.Run("move " + sale, "release", "wait 1");
				Assert.Contains("priceText: 50", game.Run("screen"));
				game.Run("click closeButton", "wait 1");
				// Closing the sale returns the flowerbed to its starting cell.
				Assert.Equal(new Vector3(4f, 0f, 10f), Entities("flowerbed").Single().ViewObjectTransform.position);
				Drag(game, "flowerbed", sale);
				// Confirming the sale pays the price: 500 + 50 = 550, which both the counter and
				// Coins show.
				Assert.Contains("coinsCountText: 550", game.Run("click okButton", "wait 1", "screen"));
				Assert.Empty(Entities("flowerbed"));
				Assert.Equal(550, Coins);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABuildingDroppedOnTheStorageButtonIsStoredAndItsStorageTileTakesItBack()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// 740 100 is the screen point used for the storage button.
				Drag(game, "flowerbed", "740 100");
				game.Run("click okButton", "wait 1");
				Assert.Empty(Entities("flowerbed"));
				Assert.Single(Player.Current.Entities.GetEntitiesInStorage(EntityCategory.Decoration));
				Assert.Contains("nameText: flowerbed", game.Run("click shopButton", "wait 1", "click storageButton", "wait 1", "screen"));
				// Clicking the stored tile takes the flowerbed back, and the tap at 100 600 places
				// it on the map.
				game.Run("click flowerbed", "wait 1", "tap 100 600", "wait 1");
				Assert.Single(Entities("flowerbed"));
				Assert.Empty(Player.Current.Entities.GetEntitiesInStorage(EntityCategory.Decoration));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TwoTapsOnALockedAreaBuyItAndTheProfileKeepsItButAnAreaAboveTheLevelStaysLocked()
		{
			using (GameFixture game = new GameFixture())
			{
				// Zooming out and panning brings both areas on screen, and both points are read
				// from this one screen.
				string screen = game.Run("wait 1", "pinch 640 360 400 100", "wait 2", "press 1000 650", "move 800 450", "move 600 250", "release", "wait 3", "screen");
				string area1 = At(screen, "Area 1"), area2 = At(screen, "Area 2");
				// The first tap on an area only selects it.
				Assert.Contains("area selected at ", game.Run("tap " + area2, "wait 1", "screen"));
				// The second tap on area 2 buys nothing, because it is above the level.
				game.Run("tap " + area2, "wait 1");
				Assert.False(AreaManager.instance[2].Unlocked);
				game.Run("tap " + area1, "wait 1", "tap " + area1, "wait 1");
				Assert.True(AreaManager.instance[1].Unlocked);
				// Area 1 costs 300 of the 500 starting coins.
				Assert.Equal(500 - 300, Coins);
				game.Run("quit");
				// The saved areas list holds only area 1 as open.
				Assert.Equal("{\"o\":[1]}", Saved(game, "zn"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ASecondTapOnALockedAreaShortOfCoinsOffersTheShortageWhichGemsBuy()
		{
			using (GameFixture game = new GameFixture())
			{
				string area1 = At(game.Run("wait 1", "pinch 640 360 400 100", "wait 2", "press 1000 650", "move 800 450", "move 600 250", "release", "wait 3", "screen"), "Area 1");
				// Leaves 100 coins, 200 short of the area's 300.
				Player.Current.Items.RemoveItems(new List<Item> { new Item(ItemDatabase.instance.basicCurrencyId, 400) }, null, StatisticTag.NONE);
				Assert.Contains("[UINeedResourcesInterface]", game.Run("tap " + area1, "wait 1", "tap " + area1, "wait 1", "screen"));
				// The buy button covers the shortage with gems and also spends the 100 coins held,
				// leaving 0.
				game.Run("click buyButton", "wait 1");
				Assert.True(AreaManager.instance[1].Unlocked);
				Assert.Equal(0, Coins);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void APinchSnapsTheZoomToALevelAndShowingATargetFliesTheCameraToIt()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1", "pinch 640 360 100 300", "wait 3");
				// Whatever the pinch, the zoom settles on one of three levels.
				Assert.Contains(GameCamera.instance.zoom, new[] { 0.1f, 0.4f, 0.8f });
				GameCamera.instance.ShowObject(Entities("farm").Single().ViewObjectTransform);
				string[] farm = At(game.Run("wait 3", "screen"), "farm").Split(' ');
				// ShowObject brings the farm to around 640 360: within 50 pixels horizontally and
				// 100 vertically.
				Assert.InRange(int.Parse(farm[0]), 590, 690);
				Assert.InRange(int.Parse(farm[1]), 260, 460);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AtThePeopleLimitThePeopleButtonAndTheShopsHouseAskForHousesAndACottageRaisesTheLimit()
		{
			using (GameFixture game = new GameFixture())
			{
				// Buys a house, places it, waits 31 seconds for the build and taps it to finish.
				game.Run("wait 1", "click shopButton", "wait 1", "click house", "wait 1", "tap 100 600", "wait 31", "tap 640 360", "wait 1");
				// The finished house brings the population to 20, which is the limit.
				Assert.Equal(20, Player.Current.Population.Value);
				Assert.Contains("titleText: " + Language.Get("maxPeopleLocale"), game.Run("click peopleButton", "wait 2", "screen"));
				string full = game.Run("click okButton", "click shopButton", "wait 1", "click house", "wait 1", "screen");
				Assert.Contains("[ShopWindow]", full);
				Assert.Contains("titleText: " + Language.Get("maxPeopleLocale"), full);
				// Buys a cottage, places it and waits 21 seconds for its build. The tap after this
				// finishes it.
				game.Run("click okButton", "click cottage", "wait 1", "tap 100 600", "wait 21");
				game.Tap("cottage");
				// The cottage raises the limit from 20 to 40.
				Assert.Equal(40, Player.Current.Population.Limit);
				Assert.Contains("[UIHintInterface]", game.Run("click peopleButton", "wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}
	}
}
