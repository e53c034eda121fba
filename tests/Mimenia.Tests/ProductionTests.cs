// Production, its speed-up, garbage, clickers, table drops and pets, through the host's commands.
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Xunit;

namespace Mimenia.Tests
{
	public class ProductionTests
	{
		const int Wheat = 4, Wood = 8, Axe = 40;

		// The screen point of the first line that matches, "name at X Y".
		internal static string At(string screen, string what)
		{
			// Escapes the name and allows negative coordinates, for example "drag item -1 at 300
			// -20". Returns an empty string when nothing matches.
			return Regex.Match(screen, Regex.Escape(what) + @" at (-?\d+ -?\d+)").Groups[1].Value;
		}

		// Presses the item, moves it past the drag threshold and over the point, then lets go.
		internal static string[] Drag(string from, string to)
		{
			string[] a = from.Split(' '), b = to.Split(' ');
			// The first move, 15 pixels left of the press, passes the drag threshold before
			// heading to the target.
			return new[] { "press " + from, "move " + (int.Parse(a[0]) - 15) + " " + a[1], "move " + to, "wait 0.2", "release", "wait 0.5" };
		}

		static ComponentJobQueueData FarmJobs
		{
			// Single assumes exactly one farm on the map.
			get { return Player.Current.Entities.GetEntities().Single(e => e.EntityData.name == "farm").GetData<ComponentJobQueueData>(); }
		}

		// Taps the farm and drags its wheat recipe onto it; the farm's screen point.
		static string StartWheat(GameFixture game)
		{
			game.Tap("farm");
			string window = game.Run("screen");
			Assert.Contains("[UIProduceInterface]", window);
			// Drags the first wheat tile (item 4) onto the farm's point.
			game.Run(Drag(At(window, "drag item 4"), game.PointOf("farm")));
			Assert.True(FarmJobs.GotJob());
			// The farm point is read from the window screen, not from PointOf.
			return At(window, "farm");
		}

		[Fact]
		public void AFarmTappedProducesWheatByDragAndItsHarvestPaysExperienceUpToALevel()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				for (int i = 0; i < 5; i++)
				{
					StartWheat(game);
					// Each round waits past the 60-second job, then drags the finished item (drag
					// item -1) onto the farm to harvest it.
					game.Run("wait 61");
					game.Tap("farm");
					game.Run(Drag(At(game.Run("screen"), "drag item -1"), game.PointOf("farm")));
				}
				Assert.Equal(5 + 5, Player.Current.Items.ItemCount(Wheat));
				// Five harvests of 20 experience each reach the 100 needed for level 2.
				Assert.Equal(2, Player.Current.level);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheFarmsSecondTileMakesMilkThoughBothTilesShowWheat()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				game.Tap("farm");
				MatchCollection tiles = Regex.Matches(game.Run("screen"), @"drag item 4 at (-?\d+ -?\d+)");
				// Uses the second of the matching tiles.
				game.Run(Drag(tiles[1].Groups[1].Value, game.PointOf("farm")));
				// One wheat is consumed from the 5 held.
				Assert.Equal(4, Count(Wheat));
				// Milk shows on the table after 121 seconds.
				Assert.Contains("table item shows milk", game.Run("wait 121", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheProgressWindowSpeedsAJobUpWithGems()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				string farm = StartWheat(game);
				string window = game.Run("tap " + farm, "wait 1", "screen");
				Assert.Contains("[UIProgressInterface]", window);
				// Speeding up costs 1 of the 20 gems and turns the job into a drop.
				game.Run("click speedUpButton");
				Assert.False(FarmJobs.GotJob());
				Assert.True(FarmJobs.GotDrop());
				Assert.Equal(19, Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId));
				Assert.Empty(game.Errors);
			}
		}

		static int Count(int item)
		{
			return Player.Current.Items.ItemCount(item);
		}

		static bool Has(string entity)
		{
			return Player.Current.Entities.GetEntities().Any(e => e.EntityData.name == entity);
		}

		// Taps the garbage and drags the tool its window offers onto it.
		static void DragToolOverGarbage(GameFixture game)
		{
			string window = game.Run("tap " + At(game.Run("screen"), "garbage"), "wait 1", "screen");
			Assert.Contains("[UIGarbageInterface]", window);
			// Drags the axe tile onto the garbage.
			game.Run(Drag(At(window, "drag item " + Axe), At(window, "garbage")));
		}

		[Fact]
		public void TheToolDraggedOverGarbageClearsItAndIsSpent()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Player.Current.Items.AddItem(Axe, 1, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				DragToolOverGarbage(game);
				Assert.False(Has("garbage"));
				Assert.Equal(0, Count(Axe));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AMissingToolIsBoughtWithGemsThroughTheNeedResourcesWindowButNotWithTooFew()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				int gems = ItemDatabase.instance.bankCurrencyId;
				DragToolOverGarbage(game);
				Assert.Contains("[UINeedResourcesInterface]", game.Run("screen"));
				// The missing axe is offered for 1 gem.
				Assert.Contains("priceText: 1", game.Run("screen"));
				game.Run("click closeButton");
				Assert.True(Has("garbage"));
				// Removes every gem held.
				Player.Current.Items.RemoveItem(Player.Current.Items.Gems, Count(gems), null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				DragToolOverGarbage(game);
				// With no gems, the buy opens the bank instead.
				Assert.Contains("[UIBank]", game.Run("click buyButton", "screen"));
				Assert.True(Has("garbage"));
				Player.Current.Items.AddItem(gems, 20, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				game.Run("click closeButton");
				DragToolOverGarbage(game);
				// Of the 20 gems, 1 buys the axe and the axe is spent on the garbage.
				game.Run("click buyButton", "wait 1");
				Assert.False(Has("garbage"));
				Assert.Equal(19, Count(gems));
				Assert.Equal(0, Count(Axe));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ATappedBushDropsWoodAndExperienceAndComesBackOnceTheOtherIsTapped()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "screen");
				Assert.Single(Regex.Matches(screen, "bush at "));
				// Only one bush is active at a time.
				EntityClicker first = Player.Current.Entities.GetEntities().OfType<EntityClicker>().Single(c => c.IsActive);
				game.Run("tap " + At(screen, "bush"), "wait 1");
				Assert.False(first.IsActive);
				Assert.Equal(1, Count(Wood));
				Assert.Equal(1, Count(ItemDatabase.instance.expId));
				// Tapping the other bush reactivates the first.
				game.Run("tap " + At(game.Run("screen"), "bush"), "wait 1");
				Assert.True(first.IsActive);
				Assert.Equal(2, Count(Wood));
				// After the debug reload a tap drops once, as at a first start.
				screen = game.Run("key Alpha0", "wait 3", "screen");
				game.Run("tap " + At(screen, "bush"), "wait 1");
				// The debug reload resets the counts, so one tap gives 1 wood and 1 experience.
				Assert.Equal(1, Count(Wood));
				Assert.Equal(1, Count(ItemDatabase.instance.expId));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ADogTappedIsTamedForItsWheatAndItsLastTapPaysTheExperience()
		{
			using (GameFixture game = new GameFixture())
			{
				string tame = game.Run("tap " + At(game.Run("wait 1", "screen"), "dog"), "wait 1", "screen");
				Assert.Contains("[UITamePets]", tame);
				Assert.Contains("nameText: Dog", tame);
				game.Run("click tameButton", "wait 1");
				// Taming costs 2 of the 5 wheat.
				Assert.Equal(3, Count(Wheat));
				EntityPet dog = Player.Current.Entities.GetEntities().OfType<EntityPet>().Single();
				Assert.True(dog.IsRepairing);
				string dogAt = At(tame, "dog");
				Assert.Contains("[UIProgressInterface]", game.Run("tap " + dogAt, "wait 1", "screen"));
				// After 61 seconds the tap finishes the taming and the dog leaves.
				game.Run("wait 61", "tap " + dogAt, "wait 1");
				Assert.True(dog.IsRepaired);
				Assert.Equal(10, Count(ItemDatabase.instance.expId));
				Assert.DoesNotContain("dog at", game.Run("screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheFarmsFinishedWheatLiesOnItsTableAndATapOnItClaimsIt()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				StartWheat(game);
				string table = game.Run("wait 61", "screen");
				Assert.True(FarmJobs.GotDrop());
				// Claiming the table item adds 1 wheat (5 to 6) and 20 experience.
				game.Run("tap " + At(table, "table item"), "wait 1");
				Assert.False(FarmJobs.GotDrop());
				Assert.Equal(6, Count(Wheat));
				Assert.Equal(20, Count(ItemDatabase.instance.expId));
				Assert.DoesNotContain("table item", game.Run("screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void WheatAFullStorageRefusesStaysOnTheFarmAndWhatIsGainedLaterStillFliesToTheHud()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				StartWheat(game);
				game.Run("wait 61");
				// Forced fills the storage exactly to its size with wood.
				Player.Current.Items.AddItem(Wood, Player.Current.Items.Size - Player.Current.Items.totalCount(), null, Mimenia.SDK.Plugins.StatisticTag.NONE, ProcessMethod.Forced);
				game.Tap("farm");
				// The harvest is refused, so the drop stays on the farm.
				game.Run(Drag(At(game.Run("screen"), "drag item -1"), game.PointOf("farm")).Concat(new[] { "wait 3" }).ToArray());
				Assert.True(FarmJobs.GotDrop());
				int particles = UnityEngine.Object.FindObjectsOfType<AttractedParticles>().Length;
				game.Run("tap " + At(game.Run("screen"), "bush"), "wait 0.2");
				// A bush tapped afterwards still spawns new particles.
				Assert.True(UnityEngine.Object.FindObjectsOfType<AttractedParticles>().Length > particles);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABarnBoughtFromTheShopMakesMilkOfWheatAndItsCowsWanderWhileItProduces()
		{
			using (GameFixture game = new GameFixture())
			{
				string barn = At(game.Run("wait 1", "click shopButton", "wait 1", "click production", "wait 1", "click barn", "wait 1", "screen"), "barn");
				// Places the barn, waits 21 seconds for the build and taps the barn to finish it.
				game.Run("tap 100 600", "wait 21", "tap " + barn, "wait 1", "tap 640 600", "wait 1");
				Assert.Contains("cow animator plays Idle", game.Run("screen"));
				game.Tap("barn");
				string window = game.Run("screen");
				Assert.Contains("[UIProduceInterface]", window);
				// The cows move while the barn produces and go idle once the job ends.
				Assert.Contains("cow animator plays IsMoving", game.Run(Drag(At(window, "drag item 4"), game.PointOf("barn")).Concat(new[] { "wait 2", "screen" }).ToArray()));
				Assert.Contains("cow animator plays Idle", game.Run("wait 120", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ARecipeWithoutItsItemsStartsNothingUntilTheShortageIsBoughtWithGems()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				EntityProducer farm = (EntityProducer)FarmJobs.Entity;
				Player.Current.Items.RemoveItem(Wheat, 5, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				// Starting with all wheat removed opens the shortage window instead of a job.
				farm.StartJob(ItemDatabase.instance[5]);
				Assert.Contains("[UINeedResourcesInterface]", game.Run("wait 1", "screen"));
				Assert.False(FarmJobs.GotJob());
				game.Run("click buyButton", "wait 1");
				Assert.True(FarmJobs.GotJob());
				// The bought shortage is consumed at once, and gems fall below 20.
				Assert.Equal(0, Count(Wheat));
				Assert.True(Count(ItemDatabase.instance.bankCurrencyId) < 20);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ABeeTappedDropsWoodAndFliesBackToItsMeadowSecondsLater()
		{
			using (GameFixture game = new GameFixture())
			{
				string bee = At(game.Run("wait 1", "screen"), "bee001");
				// At returns an empty string when no bee shows.
				Assert.NotEqual("", bee);
				Assert.DoesNotContain("bee001 at", game.Run("tap " + bee, "wait 1", "screen"));
				Assert.Equal(1, Count(Wood));
				Assert.Contains("bee001 at", game.Run("wait 10", "screen"));
				Assert.Empty(game.Errors);
			}
		}
	}
}
