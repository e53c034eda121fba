// Jobs 42 and 46: a farm's clips, small visual parts and debug helpers, running in the started game.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	public class SmallPartsTests
	{
		[Fact]
		public void AFarmsCropsPlayTheirClipsFromItsViewDataAsItProduces()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Mimenia.SDK.Entities.EntityFarm farm = (Mimenia.SDK.Entities.EntityFarm)Mimenia.SDK.Player.Current.Entities.GetEntityByID(23);
				farm.jobs.AddJob(ItemDatabase.instance[4]);
				Assert.Contains("farm farm plays grow_wheat_1", game.Run("wait 1", "screen"));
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
				game.Run("wait 0.1");
				Mimenia.SDK.Entities.EntityBase house = Mimenia.SDK.Player.Current.Entities.GetEntityByID(21);
				Assert.NotNull(house.ViewGameObject.GetComponent<PopOnEnable>());
				Assert.NotEqual(Vector3.one, house.ViewGameObject.transform.localScale);
				Rotator windmill = Mimenia.SDK.Player.Current.Entities.GetEntityByID(23).ViewGameObject.GetComponentInChildren<Rotator>();
				float angle = windmill.transform.localEulerAngles.z;
				game.Run("wait 1");
				Assert.Equal(Vector3.one, house.ViewGameObject.transform.localScale);
				Assert.Equal(angle + 45f, windmill.transform.localEulerAngles.z, 0);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void RotatorTurnsItsObjectAtItsSpeedUntilDisabled()
		{
			using (GameFixture game = new GameFixture())
			{
				Rotator rotator = new GameObject("Windmill").AddComponent<Rotator>();
				game.Run("wait 2");
				Assert.Equal(30f, rotator.transform.localEulerAngles.z, 0);
				rotator.enabled = false;
				game.Run("wait 1");
				Assert.Equal(30f, rotator.transform.localEulerAngles.z, 0);
			}
		}

		[Fact]
		public void EnableDebuggerLogsLaterEnablesAndEveryDisable()
		{
			using (GameFixture game = new GameFixture())
			{
				GameObject watched = new GameObject("Watched", typeof(EnableDebugger));
				UnityEngine.Debug.Logged.Clear();
				watched.SetActive(false);
				watched.SetActive(true);
				string[] logged = UnityEngine.Debug.Logged.Select(l => l.Value).ToArray();
				Assert.Equal(new[] { "Disabled: Watched", "Enabled: Watched" }, logged);
			}
		}

		[Fact]
		public void TestButtonHidesItselfWhenItWakes()
		{
			using (GameFixture game = new GameFixture())
			{
				GameObject button = new GameObject("Test", typeof(TestButton));
				Assert.False(button.activeSelf);
			}
		}
	}
}
