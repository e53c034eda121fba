// Jobs 42 and 46: small visual parts and debug helpers, running in the started game.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	public class SmallPartsTests
	{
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
