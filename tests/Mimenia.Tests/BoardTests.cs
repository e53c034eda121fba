// The airplane's board orders, opened by the scene's board button, one filled with items and rewarded, through
// the host's start and commands.
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Xunit;

namespace Mimenia.Tests
{
	public class BoardTests
	{
		/// <summary>
		/// Read fresh on every access from whatever Player.Current is at that moment, so it always
		/// follows the running game's player and holds no reference between tests.
		/// </summary>
		static QuestManagerBoard Board
		{
			get { return Player.Current.GetComponent<QuestManagerBoard>(); }
		}

		[Fact]
		public void ABoardOrderFilledWithItsItemsGivesItsRewardAndANewOrderTakesItsPlace()
		{
			// Each test builds its own GameFixture and disposes it when the using block ends, so
			// board state never carries from one test to the next.
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// The one-second wait before this lets the game run before the board is read.
				// ActiveQuests[0] needs at least one order to exist by then.
				QuestInfo order = Board.ActiveQuests[0];
				QuestTask task = order.tasks[0];
				// Adds exactly what the first task asks for, so the order counts as ready. The
				// total read just after is what the order's button shows.
				Player.Current.Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.NONE);
				int items = Player.Current.Items.ItemCount(task.itemID);
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				string screen = game.Run("click BoardButton", "wait 0.5", "screen");
				Assert.Contains("[UIBoardInterface]", screen);
				Assert.Contains("icon 0 shows order_ready", screen);
				// The button is found by its label, held count over needed count. For example, a
				// player holding 2 of an item whose task wants 5 has 7 after the add, so the label
				// is "7/5".
				screen = game.Run("click " + items + "/" + task.itemCount, "wait 0.5", "screen");
				Assert.DoesNotContain(order, Board.ActiveQuests);
				Assert.Contains("icon 0 shows order_active", screen);
				// The filled order is gone and the board still holds two, so a new order has taken
				// its place.
				Assert.Equal(2, Board.ActiveQuests.Count);
				Assert.Equal(items - task.itemCount, Player.Current.Items.ItemCount(task.itemID));
				// Only the coin reward is checked. First throws if the order carries no reward in
				// the basic currency.
				Assert.Equal(coins + order.rewards.First(r => r.itemID == ItemDatabase.instance.basicCurrencyId).itemCount, Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void ABoardOrderWithoutItsItemsStaysAndOffersToBuyTheShortage()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				QuestInfo order = Board.ActiveQuests[0];
				// Removes every unit held, so the order's button reads "0/" followed by the needed
				// count.
				Player.Current.Items.RemoveItem(order.tasks[0].itemID, Player.Current.Items.ItemCount(order.tasks[0].itemID), null, StatisticTag.NONE);
				string screen = game.Run("click BoardButton", "wait 0.5", "click 0/" + order.tasks[0].itemCount, "wait 0.5", "screen");
				Assert.Contains(order, Board.ActiveQuests);
				Assert.Contains("icon 0 shows order_active", screen);
				// The order stays active, and the shortage window is open among the opened
				// windows.
				Assert.Contains(WindowBase.OpenedWindows, w => w is UINeedResourcesInterface);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
