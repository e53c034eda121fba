// Job 41: the promo scene, built with the main one, plays its cutscene's timed events to the steamship.
using Mimenia.SDK;
using Xunit;

namespace Mimenia.Tests
{
	public class PromoTests
	{
		[Fact]
		public void ThePromoShowsItsBatchesGrowsReadiesAndCollectsTheFarmAndCallsTheSteamship()
		{
			using (GameFixture game = new GameFixture(scene: "promo"))
			{
				string screen = game.Run("wait 8.5", "screen");
				Assert.Contains("Promo Shop 1 Promo Shop 1 plays start", screen);
				Assert.Contains("Promo Crop 1 Promo Crop 1 plays grow_wheat_1", screen);
				screen = game.Run("wait 3", "screen");
				Assert.Contains("bubble over Promo House 1", screen);
				Assert.Contains("bubble over Promo Farm 1", screen);
				Assert.Contains("Promo Crop 3 Promo Crop 3 plays ready_wheat", screen);
				screen = game.Run("wait 3", "screen");
				Assert.Contains("Promo Shop 1 Promo Shop 1 plays end", screen);
				Assert.Contains("Promo Crop 2 Promo Crop 2 plays harvest_wheat", screen);
				Assert.DoesNotContain("bubble over Promo House", screen);
				Assert.Contains("bubble over Promo Elvis", game.Run("wait 2", "screen"));
				game.Run("wait 2");
				Assert.True(Player.Current.Quests.ShipIsRepaired);
				Assert.True(Steamship.instance.available);
				Assert.Empty(game.Errors);
			}
		}
	}
}
