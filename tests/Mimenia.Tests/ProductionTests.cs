// Jobs 18-23: production, its speed-up and queue slots, garbage, clickers, table drops and pets, through the host's commands.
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
		const int Wheat = 4;

		// The screen point of the first line that matches, "name at X Y".
		internal static string At(string screen, string what)
		{
			return Regex.Match(screen, Regex.Escape(what) + @" at (-?\d+ -?\d+)").Groups[1].Value;
		}

		// Presses the item, moves it past the drag threshold and over the point, then lets go.
		internal static string[] Drag(string from, string to)
		{
			string[] a = from.Split(' '), b = to.Split(' ');
			return new[] { "press " + from, "move " + (int.Parse(a[0]) - 15) + " " + a[1], "move " + to, "wait 0.2", "release", "wait 0.5" };
		}

		static ComponentJobQueueData FarmJobs
		{
			get { return Player.Current.Entities.GetEntities().Single(e => e.EntityData.name == "farm").GetData<ComponentJobQueueData>(); }
		}

		// Taps the farm and drags its wheat recipe onto it; the farm's screen point.
		static string StartWheat(GameFixture game)
		{
			string window = game.Run("tap " + At(game.Run("screen"), "farm"), "wait 1", "screen");
			Assert.Contains("[UIProduceInterface]", window);
			game.Run(Drag(At(window, "drag item 4"), At(window, "farm")));
			Assert.True(FarmJobs.GotJob());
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
					string farm = StartWheat(game);
					game.Run("wait 61");
					string window = game.Run("tap " + farm, "wait 1", "screen");
					game.Run(Drag(At(window, "drag item -1"), At(window, "farm")));
				}
				Assert.Equal(5 + 5, Player.Current.Items.ItemCount(Wheat));
				Assert.Equal(2, Player.Current.level);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheProgressWindowSpeedsAJobUpAndBuysAQueueSlotWithGemsUntilTheyAreTooFew()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				string farm = StartWheat(game);
				string window = game.Run("tap " + farm, "wait 1", "screen");
				Assert.Contains("[UIProgressInterface]", window);
				Assert.Contains("slotPriceText: 10", window);
				game.Run("click slotButton");
				Assert.Equal(2, FarmJobs.GetQueueSlots());
				Assert.Contains("slotPriceText: 20", game.Run("click slotButton", "screen"));
				Assert.Equal(2, FarmJobs.GetQueueSlots());
				Assert.Equal(10, Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId));
				game.Run("click speedUpButton");
				Assert.False(FarmJobs.GotJob());
				Assert.True(FarmJobs.GotDrop());
				Assert.Equal(9, Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId));
				Assert.Empty(game.Errors);
			}
		}
	}
}
