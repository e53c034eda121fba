// The train, repaired at level 10, its carriages loaded with items, its trip sped up and its rewards taken,
// through the host's start and commands.
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Xunit;

namespace Mimenia.Tests
{
	public class TrainTests
	{
		// A start at level 10 whose train is repaired by a tap on it and the repair window's button.
		static string RepairTrain(GameFixture game)
		{
			game.Run("wait 4");
			QuestTests.ReachLevel(game, 10);
			// The train's screen position is looked up in a fresh dump.
			game.Run("tap " + QuestTests.Point(game.Run("screen"), "Train"), "wait 0.5", "click repairButton", "wait 1");
			// The repair window's leftovers are closed so the later taps reach the scene.
			GUIManager.Instance.CloseAllWindows(true);
			return game.Run("screen");
		}

		static string[] Carriages(string screen)
		{
			// Captures only "x y", ready for a tap command. It matches both the scene's Carriage
			// and its clones.
			return Regex.Matches(screen, @"Carriage(?:\(Clone\))? at (\d+ \d+)").Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void TheTrainLoadedWithItemsLeavesASpeedUpBringsItBackAndACarriageGivesItsRewards()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = RepairTrain(game);
				Assert.True(Player.Current.Quests.TrainIsRepaired);
				Assert.Contains("image shows gems", screen);
				// Five of each of items 4, 5 and 8 are added, so every carriage can be loaded.
				foreach (int id in new[] { 4, 5, 8 })
					Player.Current.Items.AddItem(id, 5, null, StatisticTag.NONE);
				string[] carriages = Carriages(screen);
				// Loading a carriage marks it done. The three loaded carriages give TrainBonus its
				// three entries.
				Assert.Contains("mark 0 shows carriage_done", game.Run("tap " + carriages[0], "wait 0.5", "screen"));
				foreach (string carriage in carriages.Skip(1))
					game.Run("tap " + carriage, "wait 0.5");
				Assert.Equal(3, Player.Current.Quests.TrainBonus.Count);
				// After 14 seconds the train has left and is unavailable until it returns or is
				// sped up.
				game.Run("wait 14");
				Assert.False(Train.instance.available);
				int gems = Player.Current.Items.ItemCount(1);
				Assert.Contains("[UISpeedUpTrain]", game.Run("tap " + QuestTests.Point(game.Run("screen"), "Train"), "wait 0.5", "screen"));
				// The speed-up is paid from item 1 (the gems). Within 27 seconds the train is back
				// with a present on show.
				Assert.Contains("present 0 shows present", game.Run("click couseNowButton", "wait 27", "screen"));
				Assert.True(Train.instance.available);
				Assert.True(Player.Current.Items.ItemCount(1) < gems);
				gems = Player.Current.Items.ItemCount(1);
				// One tap on the first carriage empties TrainBonus and adds 3 to item 1.
				game.Run("tap " + Carriages(game.Run("screen"))[0], "wait 0.5");
				Assert.Empty(Player.Current.Quests.TrainBonus);
				Assert.Equal(gems + 3, Player.Current.Items.ItemCount(1));
				Assert.Contains("Carriage MyAnimatror plays Vagon_open_baze", game.Run("screen"));
				// The message lists the errors when the assertion fails.
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void BelowLevelTenTheTrainFloatsTheLevelAndACarriageWithoutItsItemsStaysEmpty()
		{
			using (GameFixture game = new GameFixture())
			{
				// The first dump is taken before the level is raised; the train already plays On.
				Assert.Contains("Train myAnimator plays On", game.Run("wait 1", "screen"));
				string train = QuestTests.Point(game.Run("wait 3", "screen"), "Train");
				Assert.Contains("text: Opens at level 10", game.Run("tap " + train, "wait 0.3", "screen"));
				string screen = RepairTrain(game);
				OtherQuestTask task = Player.Current.Quests.TrainQuest.tasks[0];
				// All of the first task's item is removed, so the carriage tap cannot complete the
				// task and opens the shortage window instead.
				Player.Current.Items.RemoveItem(task.Item.id, Player.Current.Items.ItemCount(task.Item.id), null, StatisticTag.NONE);
				game.Run("tap " + Carriages(screen)[0], "wait 0.5");
				Assert.NotEqual(QuestState.Done, task.State);
				Assert.Contains(WindowBase.OpenedWindows, w => w is UINeedResourcesInterface);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
