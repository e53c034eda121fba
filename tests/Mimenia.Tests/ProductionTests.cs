// Jobs 18-23: production, its speed-up and queue slots, garbage, clickers, table drops and pets, through the host's commands.
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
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

		[Fact]
		public void AFarmTappedProducesWheatByDragAndItsHarvestPaysExperienceUpToALevel()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				for (int i = 0; i < 5; i++)
				{
					string window = game.Run("tap " + At(game.Run("screen"), "farm"), "wait 1", "screen");
					string farm = At(window, "farm");
					Assert.Contains("[UIProduceInterface]", window);
					game.Run(Drag(At(window, "drag item 4"), farm));
					Assert.True(Player.Current.Entities.GetEntities().Single(e => e.EntityData.name == "farm").GetData<Mimenia.SDK.Entities.ComponentJobQueueData>().GotJob());
					game.Run("wait 61");
					window = game.Run("tap " + farm, "wait 1", "screen");
					game.Run(Drag(At(window, "drag item -1"), At(window, "farm")));
				}
				Assert.Equal(5 + 5, Player.Current.Items.ItemCount(Wheat));
				Assert.Equal(2, Player.Current.level);
				Assert.Empty(game.Errors);
			}
		}
	}
}
