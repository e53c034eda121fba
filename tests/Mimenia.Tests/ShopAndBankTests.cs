// Storage and its upgrade, the shortage bought with gems, the bank and special offers, through the host's commands.
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Monetization;
using Xunit;

namespace Mimenia.Tests
{
	public class ShopAndBankTests
	{
		/// <summary>
		/// Reads the player's count of the item the item database names as bank currency. It is
		/// read fresh at each assertion, so it always shows the balance after the last command.
		/// </summary>
		static int Gems
		{
			get { return Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId); }
		}

		[Fact]
		public void ABankPackClickedIsAskedOfTheStoreWhichAnswersUnpaidSoNoGemsAreCreditedUnlessPaid()
		{
			using (GameFixture game = new GameFixture())
			{
				// Store.Requests is reached through the type, so it is cleared first; only the
				// purchase made below is then recorded.
				Store.Requests.Clear();
				string bank = game.Run("wait 1", "click addCrystalButton", "wait 1", "screen");
				Assert.Contains("[UIBank]", bank);
				Assert.Contains("priceText: $4.99", bank);
				game.Run("click prefab(Clone)", "wait 1");
				// With the store answering unpaid, the click still sends the pack's product id,
				// but the balance stays at its starting 20.
				Assert.Equal(new[] { "gems_small.com.mimenia.citybuilder" }, Store.Requests);
				Assert.Equal(20, Gems);
				Store.AnswerPaid = true;
				game.Run("click prefab(Clone)", "wait 1");
				// The flag is reset before the assertion, so a failing check cannot leave the
				// store answering paid.
				Store.AnswerPaid = false;
				// The paid answer credits the pack once: 20 plus 20 gives 40.
				Assert.Equal(40, Gems);
				Assert.Empty(game.Errors);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheStorageShowsItsGoodsAndIsUpgradedPaidInItemsOrWithTheShortageBought(bool withPlanks)
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				if (withPlanks)
					Player.Current.Items.AddItem(9, 2, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				string storage = game.Run("click shopButton", "wait 1", "click storageButton", "wait 1", "click Resources", "wait 1", "screen");
				Assert.Contains("[UIStorage]", storage);
				Assert.Contains("nameText: wheat", storage);
				Assert.Contains("count: " + (withPlanks ? 7 : 5) + "/60", storage);
				game.Run("click extendStorageButton", "wait 1", "click extendButton", "wait 1");
				if (!withPlanks)
					Assert.Contains("priceText: 2", game.Run("screen", "click buyButton", "wait 1"));
				// Either way the upgrade lifts the capacity from 60 to 80, and item 9 ends at
				// zero.
				Assert.Equal(80, Player.Current.Items.Size);
				Assert.Equal(300, Player.Current.Items.ItemCount(0));
				Assert.Equal(withPlanks ? 20 : 18, Gems);
				Assert.Equal(0, Player.Current.Items.ItemCount(9));
				// A quit with the next upgrade's shortage on show declines nothing.
				Assert.Contains("[UINeedResourcesInterface]", game.Run("click shopButton", "wait 1", "click storageButton", "wait 1", "click extendStorageButton", "wait 1", "click extendButton", "wait 1", "screen", "quit"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ALevelStartsATimedOfferWhoseButtonShowsItsPackAndWhoseExpirySetsTheCooldown()
		{
			using (GameFixture game = new GameFixture())
			{
				Assert.DoesNotContain("specialOfferTime", game.Run("wait 1", "screen"));
				Player.Current.Items.AddItem(ItemDatabase.instance.expId, 100, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
				game.Run("wait 2");
				Assert.Equal("gems_medium", SpecialOfferData.instance.Offer.Name);
				// The level-up's timer replaces the one the load started: one runs.
				var timers = (System.Collections.IList)typeof(UnityEngine.MonoBehaviour).GetField("coroutines", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(SpecialOfferData.instance);
				Assert.Equal(1, timers.Count);
				string offer = game.Run("click closeButton", "click specialOfferButton", "wait 1", "screen");
				Assert.Contains("[UISuperOfferInterface]", offer);
				Assert.Contains("amountText: 110", offer);
				Assert.Contains("specialOfferTime: ", offer);
				game.Run("click closeButton", "wait 605");
				Assert.DoesNotContain("specialOfferTime", game.Run("screen"));
				Assert.True(SpecialOfferData.instance.NextTime > Mimenia.SDK.Tools.Clocks.time + 3000);
				Assert.Empty(game.Errors);
			}
		}
	}
}
