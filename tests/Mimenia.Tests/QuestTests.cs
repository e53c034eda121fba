// Story quests, orders, the ship, the train, the delivery station, achievements and the festival, through
// the host's start and commands.
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Xunit;

namespace Mimenia.Tests
{
	/// <summary>
	/// Drives the game through a GameFixture's text commands (wait, tap, click, press, move,
	/// release, screen, quit), then checks Player.Current's items, quests and open windows. Screen
	/// positions come from the text that the screen command returns, read by Point, so taps follow
	/// wherever the delivery station is drawn. ReachLevel feeds experience until a level is reached
	/// and closes the windows the level-ups opened, so later clicks reach the intended buttons.
	/// Tests that span restarts keep the fixture's PrefsFile, quit so the profile is written, and
	/// start a new fixture on the same file.
	/// </summary>
	public class QuestTests
	{
		/// <summary>
		/// Adds experience 500 at a time until the player's level is at least LEVEL; a level at or
		/// below the current one adds nothing. The loop relies on the level rising inside AddItem
		/// itself, before any wait. The wait then lets the level-up run, and CloseAllWindows shuts
		/// the windows it opened.
		/// </summary>
		internal static void ReachLevel(GameFixture game, int level)
		{
			while (Player.Current.level < level)
				Player.Current.Items.AddItem(ItemDatabase.instance.expId, 500, null, StatisticTag.NONE);
			game.Run("wait 1");
			GUIManager.Instance.CloseAllWindows(true);
		}

		[Fact]
		public void BelowLevelFiveTheAchievementsButtonFloatsTheLevelNeeded()
		{
			using (GameFixture game = new GameFixture())
			{
				// At level 1 the click opens no achievements window and floats the level needed
				// instead.
				string screen = game.Run("wait 1", "click AchievementsButton", "screen");
				Assert.Contains("text: Opens at level 5", screen);
				Assert.DoesNotContain("[UIAchievementInterface]", screen);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void ADeliveryOrderSentProgressesItsAchievementWhoseRewardIsClaimedInTheWindow()
		{
			using (GameFixture game = new GameFixture())
			{
				string station = Point(game.Run("wait 1", "screen"), "delivery");
				ReachLevel(game, 5);
				// Gems are counted after levelling, since level-ups can pay gems, so only the
				// achievement's reward shows in the difference.
				int gems = Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId);
				game.Run("tap " + station, "wait 1", "click SendButton", "wait 1");
				// One order sent brings OrderDone's progress to 1.
				Assert.Equal(1f, Player.Current.Achievements.Get("OrderDone").progress);
				string screen = game.Run("click AchievementsButton", "wait 1", "screen");
				Assert.Contains("[UIAchievementInterface]", screen);
				game.Run("click takeRewardButton", "wait 1");
				// Claiming the first level of OrderDone pays 5 gems and raises its level to 1.
				Assert.Equal(gems + 5, Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId));
				Assert.Equal(1, Player.Current.Achievements.Get("OrderDone").level);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		/// <summary>
		/// Finds "NAME at X Y" in a screen dump and returns "X Y", ready to append to "tap ". Only
		/// the first match counts, NAME is used as a pattern as given, and when it is absent the
		/// result is an empty string.
		/// </summary>
		internal static string Point(string screen, string name)
		{
			return System.Text.RegularExpressions.Regex.Match(screen, name + @" at (\d+ \d+)").Groups[1].Value;
		}

		[Fact]
		public void ADeliveryOrderIsSentWithItsItemsAndTheHelicopterBringsItsReward()
		{
			using (GameFixture game = new GameFixture())
			{
				string station = Point(game.Run("wait 1", "screen"), "delivery");
				// Tapping the station opens the order window, and its selected order is the one
				// SendButton sends.
				Assert.Contains("[UICarQuests]", game.Run("tap " + station, "wait 1", "screen"));
				CarQuestInfo order = UICarQuests.Instance.SelectedQuest.QuestInfo;
				int wheat = Player.Current.Items.ItemCount(4);
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				// The 30-second wait lets the sent order take its items; the coins come only when
				// the station is tapped again.
				game.Run("click SendButton", "wait 30");
				Assert.Equal(wheat - (int)order.tasks[0].Item.Count, Player.Current.Items.ItemCount(4));
				// The station is found again from a fresh dump, and tapping it collects the
				// order's coin reward, after which no order is active.
				game.Run("tap " + Point(game.Run("screen"), "delivery"), "wait 3");
				Assert.Equal(coins + order.GetCoinReward(), Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				Assert.Null(Player.Current.Quests.ActiveCarQuest);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void AnotherDeliveryOrderIsSelectedByItsTileThatShowsItsName()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("tap " + Point(game.Run("wait 1", "screen"), "delivery"), "wait 1");
				// The second order, at index 1, is picked by clicking its tile, which is labelled
				// with its translated name.
				string name = Language.Get(Player.Current.Quests.CarQuests[1].Name);
				string screen = game.Run("click " + name, "wait 1", "screen");
				Assert.Contains("QuestText: " + name + "\n", screen);
				// QuestNumber counts from one, and no raw quest_name key may reach the screen.
				Assert.Contains("QuestNumber: 2\n", screen);
				Assert.DoesNotContain("quest_name", screen);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		// The orders in use (sent, and on the station) have different names, and the free names are the ten less theirs.
		static void AssertDeliveryNames()
		{
			// Called only after an order has been sent, as the active order's name is added to the
			// names in use.
			var quests = Player.Current.Quests;
			var used = quests.CarQuests.Select(q => q.Name).Append(quests.ActiveCarQuest.Name).ToList();
			Assert.Equal(used.Count, used.Distinct().Count());
			// Free names are quest_name1 to quest_name10 minus those in use, compared sorted so
			// order does not matter. For example, with three orders on the station and one sent,
			// six names are free.
			Assert.Equal(Enumerable.Range(1, 10).Select(i => "quest_name" + i).Except(used).OrderBy(n => n), quests.EnabledNames.OrderBy(n => n));
		}

		[Fact]
		public void TheDeliveryOrdersFreeNamesAreTheTenLessThoseInUseAcrossRestarts()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				// The path outlives the first fixture, so the restarts below load the profile
				// saved at its quit.
				prefs = game.PrefsFile;
				game.Run("tap " + Point(game.Run("wait 1", "screen"), "delivery"), "wait 1", "click SendButton", "wait 1");
				AssertDeliveryNames();
				game.Run("quit");
			}
			// Two restarts show the names hold across a load and the save that follows it, not
			// only the first save.
			for (int restart = 0; restart < 2; restart++)
				using (GameFixture game = new GameFixture(prefs))
				{
					game.Run("wait 1");
					AssertDeliveryNames();
					game.Run("quit");
				}
		}

		[Fact]
		public void ADeletedDeliveryOrderIsReplacedAfterItsCooldown()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("tap " + Point(game.Run("wait 1", "screen"), "delivery"), "wait 1");
				// Kept by reference so its replacement can be told apart by identity.
				CarQuestInfo order = Player.Current.Quests.CarQuests[0];
				// A deleted order leaves a cooldown timer in its slot.
				Assert.Contains("timerText", game.Run("click DeleteButton", "wait 1", "screen"));
				// After 901 seconds a new order fills the slot and the deleted list is empty
				// again.
				game.Run("wait 901");
				Assert.NotSame(order, Player.Current.Quests.CarQuests[0]);
				Assert.Empty(Player.Current.Quests.DeletedCarQuestsManager);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		[Fact]
		public void TheFirstStoryQuestIsOnTheHudItsSpendingIsMetByADeliveryAndItsRewardClaimedAfterARestart()
		{
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				string screen = game.Run("wait 1", "screen");
				// The first story quest shows on the HUD from the start.
				Assert.Contains("titleText: The first order", screen);
				// One delivery meets its objective, and the quit saves the profile with the reward
				// unclaimed.
				game.Run("tap " + Point(screen, "delivery"), "wait 1", "click SendButton", "wait 1", "quit");
			}
			// Waiting on its reward, the quest has its row from the start, as the tutorial leaves it; its claim pays after
			// another quest's unmet objectives were viewed.
			using (GameFixture game = new GameFixture(prefs))
			{
				game.Run("wait 1");
				ReachLevel(game, 2);
				// After level 2, the second quest shows one of its objectives at 1 of 2.
				Assert.Contains("itemProgress: 1/2", game.Run("click A bigger town", "wait 1", "screen"));
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				// Back on The first order, its objective reads met, 1/1.
				Assert.Contains("itemProgress: 1/1", game.Run("click closeButton", "wait 1", "click The first order", "wait 1", "screen"));
				game.Run("click takeRewardButton", "wait 1");
				// The claim pays 50 coins and lists quest 1 as completed.
				Assert.Equal(coins + 50, Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				Assert.Contains(1, Player.Current.Quests.QuestsMain.Completed);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void TheSecondStoryQuestsFenceObjectiveCountsAFenceDrawnByAHouse()
		{
			using (GameFixture game = new GameFixture())
			{
				string screen = game.Run("wait 1", "screen");
				// The first quest is met and claimed in this run, so the second one is next.
				game.Run("tap " + Point(screen, "delivery"), "wait 1", "click SendButton", "wait 1", "click The first order", "wait 1", "click takeRewardButton", "wait 1");
				ReachLevel(game, 2);
				// A fence is bought from the decorations shop and placed with a tap at 100 600.
				game.Run("click shopButton", "wait 1", "click decorations", "wait 1", "click fence", "wait 1", "tap 100 600", "wait 1");
				// The pattern ties the 1/1 to the fence line, so another objective's 1/1 cannot
				// pass it.
				Assert.Matches(@"itemProgress: 1/1\s+itemDescription: Build: Fence x 1", game.Run("click A bigger town", "wait 1", "screen"));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void AQuestRewardIsNotClaimedBeforeItsObjectiveIsMet()
		{
			using (GameFixture game = new GameFixture())
			{
				// With no delivery sent, the first quest's objective is unmet.
				game.Run("wait 1", "click The first order", "wait 1");
				Assert.Contains(WindowBase.OpenedWindows, w => w is QuestsInterface);
				// The click then completes nothing and leaves no reward pending.
				game.Run("click takeRewardButton", "wait 1");
				Assert.Empty(Player.Current.Quests.QuestsMain.Completed);
				Assert.Empty(Player.Current.Quests.GetRewardsPending());
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void TheOldMillIsRepairedByATapPayingItsPriceOnceTheLevelAllows()
		{
			using (GameFixture game = new GameFixture())
			{
				// The press, the moves and the release drag the view.
				game.Run("wait 1", "press 900 600", "move 880 580", "move 700 400", "move 500 200", "release", "wait 1");
				// Five of item 8 are given; the repair takes all of them, as the count of 0 below
				// shows.
				Player.Current.Items.AddItem(8, 5, null, StatisticTag.NONE);
				EntityRepairable mill = Player.Current.Entities.GetEntities().OfType<EntityRepairable>().Single(e => e.EntityData.name == "old_mill");
				// Below level 10 the tap floats the level needed and starts no repair.
				Assert.Contains("text: Opens at level 10", game.Run("tap " + game.PointOf("old_mill"), "screen"));
				Assert.False(mill.IsRepairing);
				ReachLevel(game, 10);
				// The tap has centred the mill; it is tapped off the centre, where the main interface's offer button lies.
				game.Run("press 300 300", "move 315 300", "move 500 300", "release", "wait 1");
				// Found on screen by name and tapped, the mill takes its price at once and is
				// repaired within 61 seconds.
				game.Tap("old_mill");
				Assert.Equal(0, Player.Current.Items.ItemCount(8));
				game.Run("wait 61");
				Assert.True(mill.IsRepaired);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		[Fact]
		public void TheFestivalIsRepairedOnceThenABoxOfItsMarketIsBought()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// At level 8 the festival button opens the repair window.
				ReachLevel(game, 8);
				Assert.Contains("[UIRepairFestival]", game.Run("click FestivalButton", "wait 1", "screen"));
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				// The repair costs 100 coins, which the final balance check counts.
				game.Run("click repairButton", "wait 1");
				Assert.True(Player.Current.Quests.FestivalIsRepaired);
				Assert.Contains("[UINewFestivalInterface]", game.Run("click FestivalButton", "wait 1", "screen"));
				// The first market box, whose price and count are read before buying so the
				// changes can be checked.
				FestivalManager.ItemFlagged box = FestivalManager.Instance.Items[0];
				int price = (int)FestivalManager.Instance.GetBuyPrice(box).Count;
				int held = Player.Current.Items.ItemCount(box.id);
				// A click on the first FestivalSellBox clone buys the box.
				game.Run("click FestivalSellBox(Clone)", "wait 1");
				Assert.True(box.IsBought);
				Assert.Equal(held + (int)box.Count, Player.Current.Items.ItemCount(box.id));
				Assert.Equal(coins - 100 - price, Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		// Taps a citizen that asks for something where it walks now, on the screen, until its window opens.
		static EntityCitizen TapAskingCitizen(GameFixture game)
		{
			// The 20-second wait lets citizens appear and take a request.
			game.Run("wait 20");
			// Up to 20 rounds, 2 seconds apart, try each asking citizen whose view has a
			// MapObject; if all fail, it throws.
			for (int i = 0; i < 20; i++)
			{
				foreach (EntityCitizen citizen in Player.Current.Entities.GetEntities<EntityCitizen>().Where(c => c.Quest != null && c.ViewGameObject != null && c.ViewGameObject.GetComponentInChildren<MapObject>() != null))
				{
					MapObject view = citizen.ViewGameObject.GetComponentInChildren<MapObject>();
					UnityEngine.Collider collider = view.GetComponent<UnityEngine.Collider>();
					// The collider's centre is used when there is one, otherwise the object's
					// position.
					UnityEngine.Vector3 point = UnityEngine.Camera.main.WorldToScreenPoint(collider != null ? collider.bounds.center : view.transform.position);
					// Points outside 50 to 1230 across or 50 to 670 up are skipped, keeping the
					// tap off the screen's edges.
					if (point.x < 50 || point.x > 1230 || point.y < 50 || point.y > 670)
						continue;
					game.Run("tap " + (int)point.x + " " + (int)point.y, "wait 1");
					// Citizens may stand on one spot: the window names the one the tap reached.
					WindowBase window = WindowBase.OpenedWindows.FirstOrDefault(w => w is UIMobsInterface);
					if (window != null)
						return (EntityCitizen)typeof(UIMobsInterface).GetField("_entityCustomer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
				}
				game.Run("wait 2");
			}
			throw new Xunit.Sdk.XunitException("No citizen asking for something could be tapped");
		}

		[Fact]
		public void ACitizenAsksForItemsGivesItsRewardWhenTheyAreDraggedToItThenWalksOnAndAsksAgainAtItsNextStop()
		{
			using (GameFixture game = new GameFixture())
			{
				EntityCitizen citizen = TapAskingCitizen(game);
				Assert.Contains(WindowBase.OpenedWindows, w => w is UIMobsInterface);
				QuestInfo quest = citizen.Quest;
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				// The player holds 5 of the asked item at the start, shown over the task's count.
				Assert.Contains("countText: 5/" + quest.tasks[0].itemCount, game.Run("screen"));
				UnityEngine.Vector3 place = citizen.ViewObjectTransform.position;
				// The drag from 640 360 delivers the asked items to the citizen.
				game.Run("press 640 360", "move 700 420", "move 760 480", "release", "wait 1");
				// The coin reward is the quest's reward entry for the basic currency.
				Assert.Equal(coins + quest.rewards.First(r => r.itemID == ItemDatabase.instance.basicCurrencyId).itemCount, Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				// Served, it walks on and asks again at its next stop.
				for (int i = 0; i < 10 && (citizen.Quest == null || citizen.Quest == quest); i++)
					game.Run("wait 1");
				// Within 10 seconds it must hold a new quest object and stand somewhere else.
				Assert.NotNull(citizen.Quest);
				Assert.NotSame(quest, citizen.Quest);
				Assert.NotEqual(place, citizen.ViewObjectTransform.position);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		[Fact]
		public void ACitizenRefusesADeliveryWithoutItsItemsAndOffersToBuyTheShortage()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				// All of item 4 is removed before a citizen is tapped.
				Player.Current.Items.RemoveItem(4, Player.Current.Items.ItemCount(4), null, StatisticTag.NONE);
				EntityCitizen citizen = TapAskingCitizen(game);
				QuestInfo quest = citizen.Quest;
				game.Run("press 640 360", "move 700 420", "move 760 480", "release", "wait 1");
				// The refused citizen keeps the same quest, and the shortage window opens.
				Assert.Same(quest, citizen.Quest);
				Assert.Contains(WindowBase.OpenedWindows, w => w is UINeedResourcesInterface);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		[Fact]
		public void ACitizensWindowClosesAtATapOnTheGroundAndTheCitizenWalksOnUnserved()
		{
			using (GameFixture game = new GameFixture())
			{
				EntityCitizen citizen = TapAskingCitizen(game);
				QuestInfo quest = citizen.Quest;
				int coins = Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
				UnityEngine.Vector3 place = citizen.ViewObjectTransform.position;
				// A tap on the ground at 100 650 shuts the window; 2 seconds later the citizen has
				// moved with the same request and no coins paid.
				game.Run("tap 100 650", "wait 2");
				Assert.DoesNotContain(WindowBase.OpenedWindows, w => w is UIMobsInterface);
				Assert.Same(quest, citizen.Quest);
				Assert.Equal(coins, Player.Current.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
				Assert.NotEqual(place, citizen.ViewObjectTransform.position);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	
		[Fact]
		public void TheBoardHoldsOrdersFromItsGeneratorAndTheProfileKeepsThem()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 2");
				// After 2 seconds the board holds two active orders, each with owner 72.
				QuestManagerBoard board = Player.Current.GetComponent<QuestManagerBoard>();
				Assert.Equal(2, board.ActiveQuests.Count);
				Assert.All(board.ActiveQuests, q => Assert.Equal(72, q.OwnerID));
				game.Run("quit");
				// The prefs file is JSON whose data_0 entry is itself a JSON string of profile
				// keys; its pq entry must carry "ow":72.
				var prefs = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(System.IO.File.ReadAllText(game.PrefsFile));
				var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>((string)prefs["data_0"]);
				Assert.Contains("\"ow\":72", profile["pq"]);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
