// Jobs 24-27: storage and its upgrade, the shortage bought with gems, the bank and special offers, through the host's commands.
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Monetization;
using Xunit;

namespace Mimenia.Tests
{
	public class ShopAndBankTests
	{
		static int Gems
		{
			get { return Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId); }
		}

		[Fact]
		public void ABankPackClickedIsAskedOfTheStoreWhichAnswersUnpaidSoNoGemsAreCredited()
		{
			using (GameFixture game = new GameFixture())
			{
				Store.Requests.Clear();
				string bank = game.Run("wait 1", "click addCrystalButton", "wait 1", "screen");
				Assert.Contains("[UIBank]", bank);
				Assert.Contains("priceText: $4.99", bank);
				game.Run("click prefab(Clone)", "wait 1");
				Assert.Equal(new[] { "gems_small.com.mimenia.citybuilder" }, Store.Requests);
				Assert.Equal(20, Gems);
				Assert.Empty(game.Errors);
			}
		}
	}
}
