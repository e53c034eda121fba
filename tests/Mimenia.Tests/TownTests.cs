// A fence by a house, roads and footpaths laid, priced, confirmed and deleted, and the units that
// walk and drive the town. A road or path is put where the shop puts what it sells (EntityBase.Create); the rest is
// typed.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using RoadPath = Mimenia.SDK.Road.Path;

namespace Mimenia.Tests
{
	public class TownTests
	{
		/// <summary>
		/// Projects a world point through the main camera and rounds it to whole pixels, as "x y".
		/// That is the form the host's tap, press and move commands take.
		/// </summary>
		static string At(Vector3 world)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(world);
			return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
		}

		/// <summary>
		/// Takes a cell on the ground plane (y = 0) given by its x and z.
		/// </summary>
		static string At(float x, float z)
		{
			return At(new Vector3(x, 0f, z));
		}

		static int Coins()
		{
			return Player.Current.Items.Coins.Count;
		}

		[Fact]
		public void TheShopsRoadStartsTheEditBesideTheRoadAtTheViewsCentre()
		{
			using (GameFixture game = new GameFixture())
			{
				// Dragging from that cell to 640 360 brings it near the view's centre. The shop's
				// road then starts beside it, and its edit opens priced at 10.
				game.Run("wait 1", "press " + At(14.5f, 6.5f), "move 900 570", "move 800 500", "move 700 400", "move 640 360", "release", "wait 1");
				Assert.Contains("PaymentText: 10", game.Run("click shopButton", "wait 1", "click roads", "wait 1", "click road", "wait 1", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ARoadIsLaidByTapsAndTheFlagButNotOffTheMapPricedConfirmedAndARunDeleted()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Entity 30 placed at this cell starts a road edit without going through the
				// shop's windows.
				EntityBase.Create(EntityDatabase.instance[30], new Vector3(14.5f, 0f, 6.5f));
				// The flag dragged on past the map's edge, or a tap there, lays no tile there.
				game.Run("wait 1", "tap " + At(14.5f, 2.5f), "wait 1", "press " + At(14.5f, 2.5f), "move " + At(14.5f, 0.5f), "move " + At(14.5f, -1.5f), "release", "wait 1", "tap " + At(12.5f, -1.5f));
				// Only the tiles laid on the map are priced. The confirm then takes the 40 from
				// the starting 500, leaving 460.
				Assert.Contains("PaymentText: 40", game.Run("wait 1", "screen"));
				game.Run("click ConfirmButton", "wait 1");
				Assert.Equal(460, Coins());
				// The tile tapped at 14.5, 0.5 is looked up by its whole-number corner, 14, 0.
				Assert.True(TheRoad.Instance.HavePoint(new Vector2(14f, 0f)));
				game.Run("tap " + At(14.5f, 0.5f), "wait 1");
				// Tapping a laid tile selects its run. The delete button is then tapped where its
				// world position falls on screen.
				game.Run("tap " + At(TheRoad.Instance.DeleteButton.transform.position), "wait 1");
				Assert.Contains("Question: Remove this stretch?", game.Run("screen"));
				game.Run("click ConfirmButton", "wait 1");
				Assert.False(TheRoad.Instance.HavePoint(new Vector2(14f, 0f)));
				// Only the selected run goes; a point outside it stays.
				Assert.True(TheRoad.Instance.HavePoint(new Vector2(14f, 8f)));
				game.Run("quit");
				string saved = System.IO.File.ReadAllText(game.PrefsFile);
				Assert.Contains("roadPoints", saved);
				// After the quit, the save still holds road points, but none starting at 14, 0, so
				// the deletion was written out.
				Assert.DoesNotContain("[14.0,0.0,", saved);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AFootpathIsLaidPricedConfirmedAndDeletedAndAMovedHouseGetsOne()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Entity 31 placed here starts a footpath edit from this cell.
				EntityBase.Create(EntityDatabase.instance[31], new Vector3(16.5f, 0f, 4.5f));
				game.Run("wait 1", "tap " + At(16.5f, 2.5f), "wait 1", "press " + At(16.5f, 2.5f), "move " + At(15.5f, 2.5f), "move " + At(14.5f, 2.5f), "release", "wait 1");
				Assert.True(RoadPath.Instance.HavePoint(new Vector2(14f, 2f)));
				string screen = game.Run("screen");
				// Five coins a tile, but for the tiles on the road's own cells.
				int tiles = RoadPath.Instance.UnconfirmedPoints.Count(p => !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(p)));
				Assert.Contains("PaymentText: " + tiles * 5, screen);
				game.Run("click ConfirmButton", "wait 1");
				// The confirm takes exactly the shown price from the starting 500.
				Assert.Equal(500 - tiles * 5, Coins());
				Assert.True(RoadPath.Instance.HavePoint(new Vector2(16f, 2f)));
				game.Run("tap " + At(16.5f, 2.5f), "wait 1");
				game.Run("tap " + At(RoadPath.Instance.DeleteButton.transform.position), "wait 1", "click ConfirmButton", "wait 1");
				Assert.False(RoadPath.Instance.HavePoint(new Vector2(16f, 2f)));
				// The house dragged two cells along gets a free footpath from its door to the road.
				int before = RoadPath.Instance.Points.Count;
				// A 1.5 second hold picks the house up before the drag moves it two cells. The tap
				// after the release completes the move.
				game.Run("press " + At(4f, 4f), "wait 1.5", "move " + At(5f, 4f), "move " + At(6f, 4f), "release", "wait 1", "tap " + At(18.5f, 14.5f), "wait 1");
				Assert.True(RoadPath.Instance.Points.Count > before);
				// The path added for the moved house costs nothing, so the coins are still those
				// left after the confirm above.
				Assert.Equal(500 - tiles * 5, Coins());
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AFenceBoughtByAHouseIsDrawnOncePaidWithItsBonusAndDeletedAfterConfirmingNotCancelling()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "click shopButton", "wait 1", "click decorations", "wait 1", "click fence", "wait 1", "tap 1100 150", "wait 1", "screen");
				ushort house = Player.Current.Entities.GetEntities(EntityCategory.House)[0].ID;
				// A fence drawn freely has 24 tiles. Its price takes the coins from 500 to 460,
				// and the house gets a 1.5 coin bonus.
				Assert.Equal(24, Regex.Matches(screen, "fence\\(Clone\\) at").Count);
				Assert.Equal(460, Coins());
				Assert.Equal(1.5f, HouseFenceBuilder.Instance.GetCoinBonus(house));
				// The first fence tile's screen point is read from the screen dump, so it can be
				// tapped to select the fence.
				string tile = Regex.Match(screen, "fence\\(Clone\\) at (\\d+ \\d+)").Groups[1].Value;
				game.Run("tap " + tile, "wait 1");
				game.Run("tap " + At(HouseFenceBuilder.Instance.DeleteButton.transform.position), "wait 1");
				Assert.Contains("Question: Remove this fence?", game.Run("screen"));
				game.Run("click CancelButton", "wait 1");
				// Cancelling the question keeps the fence, so it is selected again before the
				// delete is confirmed.
				Assert.True(HouseFenceBuilder.Instance.FenceExists(house));
				game.Run("tap " + tile, "wait 1");
				game.Run("tap " + At(HouseFenceBuilder.Instance.DeleteButton.transform.position), "wait 1", "click ConfirmButton", "wait 1");
				Assert.DoesNotContain("fence(Clone)", game.Run("screen"));
				Assert.False(HouseFenceBuilder.Instance.FenceExists(house));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AFenceBesideAnotherBuildingDrawsThatSideOneCellInAndTheSidesBesideItEndThere()
		{
			using (GameFixture game = new GameFixture())
			{
				// The garbage dragged onto the house's fence line below it.
				game.Run("wait 1", "press " + At(8f, 10f), "wait 1.5", "move " + At(6f, 9f), "move " + At(4f, 7f), "release", "wait 1", "tap " + At(18.5f, 14.5f), "wait 1");
				game.Run("click shopButton", "wait 1", "click decorations", "wait 1", "click fence", "wait 1", "tap 1100 150", "wait 1");
				ushort house = Player.Current.Entities.GetEntities(EntityCategory.House)[0].ID;
				// GetFenceByHouseID is not public, so it is called through reflection to reach the
				// fence's tiles.
				HouseFence fence = (HouseFence)typeof(HouseFenceBuilder).GetMethod("GetFenceByHouseID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(HouseFenceBuilder.Instance, new object[] { house });
				Vector3[] tiles = fence.FenceTiles.Select(t => (Vector3)t.Node.position).ToArray();
				// The side next to the garbage is drawn one cell in, so the fence has 22 tiles
				// instead of 24, and none lies beyond z = 5.5.
				Assert.Equal(22, tiles.Length);
				Assert.All(tiles, t => Assert.True(t.z <= 5.5f));
				// The far corners keep both their tiles.
				Assert.Equal(2, tiles.Count(t => t.x == 6.5f && t.z == 1.5f));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AFenceWhoseShortageIsDeclinedIsNotDrawn()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Removing 480 leaves 20 coins, less than the fence's 40, so buying it opens the
				// shortage window.
				Player.Current.Items.RemoveItems(new List<Item> { new Item(ItemDatabase.instance.basicCurrencyId, 480) }, null, StatisticTag.NONE);
				game.Run("click shopButton", "wait 1", "click decorations", "wait 1", "click fence", "wait 1", "tap 1100 150", "wait 1", "click closeButton", "wait 1");
				Assert.DoesNotContain("fence", game.Run("screen"));
				Assert.Equal(20, Coins());
				game.Run("quit");
				// Declining the shortage leaves no fence in the save either.
				Assert.DoesNotContain("houseID", System.IO.File.ReadAllText(game.PrefsFile));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void CitizensCustomersTheGirlAndTheCatWalkAndCarsDriveTheRoad()
		{
			using (GameFixture game = new GameFixture())
			{
				// Screens at 8 and 11 seconds are compared: a unit line from the first that is
				// missing from the second is a unit that moved.
				string first = game.Run("wait 8", "screen");
				string later = game.Run("wait 3", "screen");
				string[] units = Regex.Matches(first, "unit (\\S+) at \\d+ \\d+").Select(m => m.Value).ToArray();
				Assert.Contains(units, u => u.StartsWith("unit TownUnitCar"));
				// The citizens and customers, the girl and the cat walk where they like, on the screen or off it.
				string[] walkers = Object.FindObjectsOfType<Unit>().Select(u => u.name).Where(n => !n.StartsWith("TownUnitCar")).Distinct().OrderBy(n => n).ToArray();
				Assert.Contains("cat", walkers);
				Assert.Contains("girl", walkers);
				Assert.Contains(walkers, n => n == "citizen" || n == "customer");
				Assert.Contains(units, u => !later.Contains(u));
				Assert.Contains(units, u => u.StartsWith("unit citizen") && !later.Contains(u));
				// A customer's next spot on its path is free only where no other walker stands.
				TownUnit[] customers = Object.FindObjectsOfType<TownUnit>().Where(u => u.name == "customer").ToArray();
				// CheckFree is not public; the overload taking a Vector3 is picked by its
				// parameter types. The test needs at least two customers on the map.
				var checkFree = typeof(Unit).GetMethod("CheckFree", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(Vector3) }, null);
				// The spot where the other customer stands is not free; a spot far from everyone
				// is.
				Assert.False((bool)checkFree.Invoke(customers[0], new object[] { customers[1].Trans.localPosition }));
				Assert.True((bool)checkFree.Invoke(customers[0], new object[] { new Vector3(1000f, 0f, 1000f) }));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheWalkersAreNotSavedSoARestartBringsOneGirlAndOneCatAgain()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 8", "quit");
				// The ids of the girl, cat and citizen entries are joined as a regex alternation.
				// The \b below keeps id 3 from matching within 30.
				string walkers = string.Join("|", EntityDatabase.instance.entries.Where(e => e.name == "girl" || e.name == "cat" || e.name == "citizen").Select(e => e.id));
				Assert.DoesNotMatch("\"sId\":(" + walkers + ")\\b", BuildingTests.Saved(game, "en"));
			}
			// The second fixture loads the first one's save, so it starts from what the quit
			// wrote.
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 8");
				Assert.Single(Player.Current.Entities.GetEntities<EntityGirl>());
				Assert.Single(Player.Current.Entities.GetEntities<EntityCat>());
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ARoadDearerThanTheCoinsAsksForTheShortageAndDecliningTakesTheNewTilesAway()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// Taking 480 leaves 20 coins, less than the 30 this edit costs.
				Player.Current.Items.RemoveItems(new List<Item> { new Item(0, 480) }, null, StatisticTag.SHOP);
				EntityBase.Create(EntityDatabase.instance[30], new Vector3(14.5f, 0f, 6.5f));
				game.Run("wait 1", "tap " + At(14.5f, 2.5f), "wait 1");
				Assert.Contains("PaymentText: 30", game.Run("screen"));
				Assert.Contains("[UINeedResourcesInterface]", game.Run("click ConfirmButton", "wait 1", "screen"));
				// Closing the shortage window declines it. This ends the edit and removes the new
				// tile, and the coins stay at 20.
				game.Run("click closeButton", "wait 1");
				Assert.DoesNotContain("[UIRoadEditInterface]", game.Run("screen"));
				Assert.False(TheRoad.Instance.HavePoint(new Vector2(14f, 2f)));
				Assert.Equal(20, Coins());
				Assert.Empty(game.Errors);
			}
		}
	}
}
