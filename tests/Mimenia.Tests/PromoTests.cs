// The promo scene, built with the main one, plays its cutscene's timed events to the steamship, its batches revealed.
using System.Collections.Generic;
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
				string screen = game.Run("wait 1", "screen");
				Assert.Contains("Path lays 4 tiles", screen);
				Assert.Contains("Promo Stall 1 shows stall", screen);
				Assert.Contains("Promo Signs Promo Sign 1 plays off", screen);
				// The path is revealed point by point, the street's stalls give way to a kiosk and a fountain that jumps, the sign switches on.
				Assert.Contains("Path lays 5 tiles", game.Run("wait 3.6", "screen"));
				HashSet<string> fountain = new HashSet<string>();
				for (int i = 0; i < 17; i++)
					if (ProductionTests.At(screen = game.Run("wait 0.2", "screen"), "Promo Fountain 1") != "")
						fountain.Add(ProductionTests.At(screen, "Promo Fountain 1"));
				Assert.True(fountain.Count > 1);
				Assert.Contains("Path lays 7 tiles", screen);
				Assert.Contains("Promo Kiosk 1 shows kiosk", screen);
				Assert.DoesNotContain("Promo Stall", screen);
				Assert.Contains("Promo Signs Promo Sign 1 plays on", screen);
				screen = game.Run("wait 0.5", "screen");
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
				game.Run("wait 72");
				Assert.True(Player.Current.Quests.ShipIsRepaired);
				Assert.True(Steamship.instance.available);
				Assert.Empty(game.Errors);
			}
		}
	}
}
