// A farm's clips and small visual parts, running in the started game.
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	/// <summary>
	/// Checks visual parts in the running game: the clip a farm's crop plays as a wheat job
	/// advances, a house popping to full size, and a windmill turning.
	/// </summary>
	public class SmallPartsTests
	{
		[Fact]
		public void AFarmsCropsPlayTheirClipsFromItsViewDataAsItProduces()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Mimenia.SDK.Entities.EntityFarm farm = (Mimenia.SDK.Entities.EntityFarm)Mimenia.SDK.Player.Current.Entities.GetEntityByID(23);
				// Entity 23 is the farm; a job for item 4 starts a crop.
				farm.jobs.AddJob(ItemDatabase.instance[4]);
				Assert.Contains("farm farm plays grow_wheat_1", game.Run("wait 1", "screen"));
				// The clips advance with time: stage 1 after 1 second, stage 2 after 26, stage 3
				// after 51, and ready after 61.
				Assert.Contains("farm farm plays grow_wheat_2", game.Run("wait 25", "screen"));
				Assert.Contains("farm farm plays grow_wheat_3", game.Run("wait 25", "screen"));
				Assert.Contains("farm farm plays ready_wheat", game.Run("wait 10", "screen"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheViewsCarryTheirSmallPartsFromDataTheHousePopsInAndTheFarmsWindmillTurns()
		{
			using (GameFixture game = new GameFixture())
			{
				// Only 0.1 seconds in, the house's pop has not finished, so its scale is not yet
				// one.
				game.Run("wait 0.1");
				Mimenia.SDK.Entities.EntityBase house = Mimenia.SDK.Player.Current.Entities.GetEntityByID(21);
				Assert.NotNull(house.ViewGameObject.GetComponent<PopOnEnable>());
				Assert.NotEqual(Vector3.one, house.ViewGameObject.transform.localScale);
				Rotator windmill = Mimenia.SDK.Player.Current.Entities.GetEntityByID(23).ViewGameObject.GetComponentInChildren<Rotator>();
				float angle = windmill.transform.localEulerAngles.z;
				game.Run("wait 1");
				Assert.Equal(Vector3.one, house.ViewGameObject.transform.localScale);
				// One second turns the windmill 45 degrees, compared to whole degrees.
				Assert.Equal(angle + 45f, windmill.transform.localEulerAngles.z, 0);
				Assert.Empty(game.Errors);
			}
		}
	}
}
