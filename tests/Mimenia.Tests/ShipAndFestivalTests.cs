// The ship repaired at its wharf, its crates loaded, its tourists ashore and aboard,
// the ship gone and back; a festival box loaded from the storage and sold; the crates, the trip, the sale and the stock kept
// across a restart, the stock renewed once a restock hour has passed; through the host's start and commands.
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimenia.Tests
{
	public class ShipAndFestivalTests
	{
		static int Coins
		{
			get { return Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId); }
		}

		// Pans the view to the wharf and taps it.
		static void TapWharf(GameFixture game)
		{
			if (QuestTests.Point(game.Run("screen"), "Desk_ship") == "")
				game.Run("press 900 300", "move 700 300", "move 500 300", "release", "wait 1");
			game.Tap("Desk_ship");
		}

		[Fact]
		public void TheRepairedShipBringsTouristsAshoreWhoWalkIntoTown()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Assert.Empty(Player.Current.Entities.GetEntities<EntityTourist>());
				TapWharf(game);
				game.Run("wait 45");
				EntityTourist[] tourists = Player.Current.Entities.GetEntities<EntityTourist>().ToArray();
				Assert.Equal(2, tourists.Length);
				Assert.All(tourists, t => Assert.True(UnityEngine.Vector3.Distance(t.ViewObjectWorldPosition, Wharf.PointNavigateToWharf) > 2f));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void TheShipIsRepairedItsCratesLoadedItLeavesWithItsTouristsAndComesBackWithWhatTheyBoughtAfterARestart()
		{
			string prefs;
			int coins;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1");
				coins = Coins;
				TapWharf(game);
				Assert.True(Player.Current.Quests.ShipIsRepaired);
				Assert.Equal(coins - 150, Coins);
				game.Run("wait 45");
				Assert.True(Steamship.instance.available && Boat.instance.available);
				// A tourist buys once, then the crates are loaded: the tourists go aboard and the ship sails.
				foreach (int id in new[] { 4, 5, 8 })
					Player.Current.Items.AddItem(id, 10, null, StatisticTag.NONE);
				EntityTourist tourist = Player.Current.Entities.GetEntities<EntityTourist>().First(t => t.Quest != null);
				UnityEngine.Vector3 point = UnityEngine.Camera.main.WorldToScreenPoint(tourist.ViewGameObject.GetComponent<UnityEngine.Collider>().bounds.center);
				game.Run("tap " + (int)point.x + " " + (int)point.y, "wait 1", "press 640 360", "move 700 420", "move 760 480", "release", "wait 1");
				Assert.Equal(1, (int)Player.Current.Quests.ShipRewardItem.Count);
				GUIManager.Instance.CloseAllWindows(true);
				for (int i = 0; i < 3; i++)
					TapWharf(game);
				Assert.False(Boat.instance.available);
				game.Run("wait 30");
				Assert.Empty(Player.Current.Entities.GetEntities<EntityTourist>());
				Assert.False(Steamship.instance.available);
				Assert.True(Player.Current.Quests.currentShipTimer > 0);
				coins = Coins;
				game.Run("quit");
			}
			// The trip goes on from its saved departure; the clock starts again from the real time, which the first run's
			// game time ran ahead of.
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 5");
				Assert.False(Steamship.instance.available);
				Assert.Equal(coins, Coins);
				game.Run("wait 300");
				Assert.True(Steamship.instance.available);
				Assert.Equal(coins + 1, Coins);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void TheShipsCratesAndTheOnesLoadedAreKeptAcrossRestarts()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1");
				TapWharf(game);
				game.Run("wait 30");
				foreach (int id in new[] { 4, 5, 8 })
					Player.Current.Items.AddItem(id, 10, null, StatisticTag.NONE);
				game.Run("quit");
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				TapWharf(game);
				game.Run("quit");
			}
			// The first crate stays loaded: two more make the full load, and the boat leaves.
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				TapWharf(game);
				Assert.True(Boat.instance.available);
				TapWharf(game);
				Assert.False(Boat.instance.available);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		// A level-8 player's repaired festival market with 5 wheat sold from its first box: the coins of the sale wait.
		static void SellWheatAtTheFestival(GameFixture game)
		{
			game.Run("wait 1");
			while (Player.Current.level < 8)
				Player.Current.Items.AddItem(ItemDatabase.instance.expId, 500, null, StatisticTag.NONE);
			game.Run("wait 1");
			GUIManager.Instance.CloseAllWindows(true);
			game.Run("click FestivalButton", "wait 1", "click repairButton", "wait 1", "click FestivalButton", "wait 1");
			Assert.Contains("[UIStorage]", game.Run("click FestivalBox(Clone)", "wait 1", "screen"));
			Assert.Contains("[UILoadGoods]", game.Run("click Resources", "wait 1", "click wheat", "wait 1", "screen"));
			Assert.Contains("itemCountText: x5", game.Run("click okButton", "wait 1", "screen"));
			game.Run("click sendOrder", "wait 1");
		}

		[Fact]
		public void AFestivalBoxIsLoadedFromTheStorageSoldAndItsCoinsTakenFromTheCoinBoxOnceExported()
		{
			using (GameFixture game = new GameFixture())
			{
				SellWheatAtTheFestival(game);
				Assert.Equal(0, Player.Current.Items.ItemCount(4));
				int coins = Coins;
				game.Run("wait 150", "click FestivalButton", "wait 1", "click FestivalBox(Clone)", "wait 1");
				Assert.Equal(coins + 30, Coins);
				Assert.Null(FestivalManager.Instance.PendingCoins);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void AFestivalSaleAndTheMarketsNewStockOfGoodsAreKeptAcrossARestart()
		{
			string prefs;
			string stock;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				SellWheatAtTheFestival(game);
				// A new stock for gems: goods only.
				game.Run("click FestivalButton", "wait 1", "click ResetItemsButton", "wait 1");
				stock = string.Join(",", FestivalManager.Instance.Items.Select(i => i.id + "x" + (int)i.Count));
				Assert.All(FestivalManager.Instance.Items, i => Assert.Equal(ItemCategory.Resource, i.Data.Category));
				game.Run("quit");
			}
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				Assert.Equal(stock, string.Join(",", FestivalManager.Instance.Items.Select(i => i.id + "x" + (int)i.Count)));
				int coins = Coins;
				// The clock starts again from the real time, which the first run's game time ran ahead of.
				game.Run("wait 170", "click FestivalButton", "wait 1", "click FestivalBox(Clone)", "wait 1");
				Assert.Equal(coins + 30, Coins);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void TheMarketsStockMadeBeforeTheLastRestockHourIsRenewedAtTheNextStartAndOneMadeAfterItIsKept()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1", "quit");
			}
			// A stock of 99 wheat, which the market never makes, made a day ago (one of the hours has passed since), then now.
			foreach ((DateTime made, bool kept) in new[] { (DateTime.Now.AddDays(-1), false), (DateTime.Now, true) })
			{
				CityPartsTests.EditProfile(prefs, p =>
				{
					JObject data = JObject.Parse((string)p["cdt"]);
					data["festival"]["s"] = JArray.Parse("[{\"i\":4,\"c\":99,\"b\":false}]");
					data["festival"]["st"] = made.ToBinary();
					p["cdt"] = data.ToString();
				});
				using (GameFixture game = new GameFixture(prefs))
				{
					game.Run("wait 1");
					Assert.Equal(kept, FestivalManager.Instance.Items.Any(i => i.Count == 99));
					Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				}
			}
		}

		[Fact]
		public void TheFestivalPaysNothingBeforeTheExportTimeNorTakesASecondSaleMeanwhile()
		{
			using (GameFixture game = new GameFixture())
			{
				SellWheatAtTheFestival(game);
				int coins = Coins;
				game.Run("click FestivalButton", "wait 1", "click FestivalBox(Clone)", "wait 1");
				Assert.Equal(coins, Coins);
				Assert.False(FestivalManager.Instance.Sell(new System.Collections.Generic.List<Item> { new Item(ItemDatabase.instance.basicCurrencyId, 1) }));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void AWharfTapWithoutTheRepairsPriceRepairsNothingAndOffersTheShortage()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Player.Current.Items.RemoveItem(ItemDatabase.instance.basicCurrencyId, Coins - 100, null, StatisticTag.NONE);
				TapWharf(game);
				Assert.False(Player.Current.Quests.ShipIsRepaired);
				Assert.Contains(WindowBase.OpenedWindows, w => w is UINeedResourcesInterface);
				Assert.Empty(Player.Current.Entities.GetEntities<EntityTourist>());
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
