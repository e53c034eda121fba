// The rules the start, the save and levelling up rest on: storage capacity and its upgrade, and the level thresholds.
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Xunit;

namespace Mimenia.Tests
{
	public class PlayerRulesTests
	{
		/// <summary>
		/// Item ids used below.
		/// </summary>
		const int Wheat = 4, Planks = 9;

		[Fact]
		public void StorageRejectsWhatDoesNotFitUntilItIsUpgradedWithItsPrice()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				PlayerItems items = Player.Current.Items;
				Assert.Equal(60, items.Size);
				Assert.Equal(5, items.StorageItemsCount());
				// With 5 stored and a size of 60, 54 more fits and 55 does not.
				Assert.True(items.CanAddItem(Wheat, 54));
				Assert.False(items.CanAddItem(Wheat, 55));
				Assert.False(items.AddItem(Wheat, 56, null, StatisticTag.NONE));
				// A refused add changes nothing.
				Assert.Equal(5, items.ItemCount(Wheat));
				// Coins do not count against the capacity.
				Assert.True(items.AddItem(ItemDatabase.instance.basicCurrencyId, 100000, null, StatisticTag.NONE));

				// The upgrade fails without planks, even with plenty of coins.
				Assert.False(items.TryUpgrade());
				Assert.Equal(60, items.Size);
				items.AddItem(Planks, 2, null, StatisticTag.NONE);
				int coins = items.Coins.Count;
				// Two planks and 200 coins buy the upgrade, taking the size from 60 to 80 and
				// using the planks up.
				Assert.True(items.TryUpgrade());
				Assert.Equal(80, items.Size);
				Assert.Equal(coins - 200, (int)items.Coins.Count);
				Assert.Equal(0, items.ItemCount(Planks));
			}
		}

		[Fact]
		public void ExperienceShortOfTheThresholdKeepsTheLevel()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Player player = Player.Current;
				player.Items.AddItem(ItemDatabase.instance.expId, 99, null, StatisticTag.NONE);
				Assert.Equal(1, player.level);
				// 99 of 100 leaves 1 to go.
				Assert.Equal(1, player.ExpNeedToLevel());
				player.Items.AddItem(ItemDatabase.instance.expId, 1, null, StatisticTag.NONE);
				Assert.Equal(2, player.level);
				// The level-up uses the experience up, and level 2 needs 200.
				Assert.Equal(0, player.Items.ItemCount(ItemDatabase.instance.expId));
				Assert.Equal(200, player.ExpNeedToLevel());
			}
		}
	}
}
