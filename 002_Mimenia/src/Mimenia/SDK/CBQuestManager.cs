/*
 * Holds one player's story quests together with the train, ship, festival and delivery-station
 * state, and stores all of it under "cb" as one JSON object. Story quests sit in QuestList groups.
 * StartAvailable begins each quest the player can reach at its first order, orders report back
 * through StageDone, and OrderDone moves to the next order or marks the quest finished. All times
 * are absolute Clocks.time values in seconds; Update polls the train and brings it back once its
 * return time has passed. Deserialize only adds to the collections, so they must be emptied first,
 * and BeforeDeserialize does that; once the profile is loaded, OnLoaded restarts the orders that
 * were running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
	// The story quests (QuestData made of orders of QuestActions) and the player's transport and
	// festival state: the train, the ship, the delivery station and the Elvis festival.
	public class CBQuestManager : PlayerStored
	{
		/// <summary>
		/// GetNameShort and GetNameFull return these names for profile storage.
		/// </summary>
		public const string NameShort = "cb";
		public const string NameFull = "CBQuests";

		// A group of quests: the quests that started, the ones that finished, and each running
		// quest's current order.
		[Serializable]
		public class QuestList
		{
			/// <summary>
			/// Key of this list inside the saved "q" object, so it must be unique among the lists
			/// and must not change between saves.
			/// </summary>
			public string Name;
			public List<QuestData> Quests = new List<QuestData>();

			/// <summary>
			/// Ids of finished quests; they come only from the profile data and are not serialized
			/// by Unity.
			/// </summary>
			[NonSerialized]
			public readonly List<int> Completed = new List<int>();
			/// <summary>
			/// Maps each running quest to the index of its current order in quest.Orders.
			/// </summary>
			[NonSerialized]
			public readonly Dictionary<QuestData, int> Active = new Dictionary<QuestData, int>();

			public bool IsComplete(QuestData _quest)
			{
				return _quest != null && Completed.Contains(_quest.ID);
			}

			public bool GetActive(QuestData _quest)
			{
				return _quest != null && Active.ContainsKey(_quest);
			}

			public List<QuestActionsOrder> GetCurrents()
			{
				var result = new List<QuestActionsOrder>(Active.Count);
				foreach (var pair in Active)
				{
					var order = pair.Key.Orders.Get(pair.Value);
					if (order != null)
						result.Add(order);
				}
				return result;
			}
		}

		#region Events

		public static event Action<QuestData> OnQuestPending;
		public static event Action<QuestActionsOrder> OnQuestBegin;
		public static event Action<QuestActionsOrder> OnQuestComplete;
		public static event Action<QuestActionsOrder, QuestActions> OnQuestStage;
		public static event Action<QuestData, List<Item>> OnQuestClaimed;
		public static event Action<QuestActions, QuestLogic> OnQuestUpdateProgress;
		public static event Action OnTrainRepaired;

		public event Action OnTrainReturn;
		public event Action OnTrainReward;
		public event Action OnTrainTask;
		public event Action<CarQuestInfo> OnQuestEnabled;

		#endregion

		public QuestList QuestsMain = new QuestList { Name = "main" };
		public QuestList QuestsSpecial = new QuestList { Name = "special" };

		/// <summary>
		/// Orders whose reward is waiting to be claimed, each held once; the save stores them as a
		/// quest id and an order id.
		/// </summary>
		private readonly List<QuestActionsOrder> rewardsPending = new List<QuestActionsOrder>();

		/// <summary>
		/// Main is yielded before special, so IsComplete, ListOf and the save loops always check
		/// the main list first.
		/// </summary>
		public IEnumerable<QuestList> AllQuests
		{
			get
			{
				yield return QuestsMain;
				yield return QuestsSpecial;
			}
		}

		#region Story quests

		public bool IsComplete(QuestData _quest)
		{
			foreach (var list in AllQuests)
			{
				if (list.IsComplete(_quest))
					return true;
			}
			return false;
		}

		public bool IsPlayingOrComplete(QuestData _quest)
		{
			foreach (var list in AllQuests)
			{
				if (list.IsComplete(_quest) || list.GetActive(_quest))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Null when no list holds the quest; in that case OrderDone raises OnQuestComplete and
		/// does nothing more.
		/// </summary>
		private QuestList ListOf(QuestData _quest)
		{
			foreach (var list in AllQuests)
			{
				if (list.Quests.Contains(_quest))
					return list;
			}
			return null;
		}

		// Starts every quest of the lists whose level is reached and which is neither running
		// nor done.
		public void StartAvailable()
		{
			foreach (var list in AllQuests)
			{
				foreach (var quest in list.Quests)
				{
					if (quest == null || list.IsComplete(quest) || list.GetActive(quest))
						continue;
					// BeginOrder reads Orders[0], so a quest with no orders is skipped. A quest at
					// Level 5 waits while the player is at level 4, and OnLevelUp runs this check
					// again.
					if (Player == null || Player.level < quest.Level || quest.Orders.Count == 0)
						continue;
					OnQuestPending.Execute(quest);
					BeginOrder(list, quest, 0);
				}
			}
		}

		private void BeginOrder(QuestList _list, QuestData _quest, int _index)
		{
			// The index is stored before Begin runs, so if the order finishes and reports during
			// Begin, OrderDone can still find it in Active.
			_list.Active[_quest] = _index;
			var order = _quest.Orders[_index];
			// OrderDone, GetReward and the save all reach the quest through the order, so the
			// owner must be set before the order runs.
			order.OwnerQuest = _quest;
			order.Begin();
			OnQuestBegin.Execute(order);
		}

		// Called by an order when one of its QuestActions finishes.
		public void StageDone(QuestActionsOrder _order, QuestActions _actions)
		{
			OnQuestStage.Execute(_order, _actions);
			if (_order.IsComplete)
				OrderDone(_order);
		}

		public void UpdateProgress(QuestActions _actions, QuestLogic _logic)
		{
			OnQuestUpdateProgress.Execute(_actions, _logic);
		}

		private void OrderDone(QuestActionsOrder _order)
		{
			var quest = _order.OwnerQuest;
			var list = ListOf(quest);
			// Raised even when the quest is in no list or is no longer running.
			OnQuestComplete.Execute(_order);
			if (list == null)
				return;

			int index;
			if (!list.Active.TryGetValue(quest, out index))
				return;
			// With three orders, finishing index 1 begins index 2. Finishing index 2 drops the
			// quest from Active, records its id once in Completed, and runs StartAvailable again.
			if (index + 1 < quest.Orders.Count)
			{
				BeginOrder(list, quest, index + 1);
				return;
			}
			list.Active.Remove(quest);
			list.Completed.AddOnce(quest.ID);
			StartAvailable();
		}

		// Puts the order's reward out to be taken by the player.
		public void PutReward(QuestActionsOrder _order)
		{
			// Null orders and orders already pending are ignored, so the same reward cannot be
			// queued twice.
			if (_order != null && !rewardsPending.Contains(_order))
				rewardsPending.Add(_order);
		}

		public List<QuestActionsOrder> GetRewardsPending()
		{
			// Returns the live list, not a copy, so a caller that changes it changes the pending
			// rewards.
			return rewardsPending;
		}

		// Gives a pending reward when it fits in storage; false when nothing is pending or it
		// does not fit.
		public bool GetReward(QuestActionsOrder _order)
		{
			if (_order == null || !rewardsPending.Contains(_order))
				return false;
			var reward = _order.GetReward();
			// Space is checked once with Reject before anything happens, so the add below can skip
			// the check. If the check fails the order stays pending and can be claimed later.
			if (!Player.Items.CanAddItems(reward, ProcessMethod.Reject))
				return false;
			rewardsPending.Remove(_order);
			Player.Items.AddItems(reward, null, StatisticTag.CBQuest, ProcessMethod.NoCheck);
			OnQuestClaimed.Execute(_order.OwnerQuest, reward);
			return true;
		}

		#endregion

		#region Train

		[Tooltip("Уровень, с которого можно починить поезд")]
		public int TrainLevel = 10;
		/// <summary>
		/// Cost of TryRepairTrain when the repair is not free.
		/// </summary>
		public Item[] TrainRepairItems = new Item[0];
		/// <summary>
		/// How many tasks GenerateQuestMulti is asked for; there is one task per carriage.
		/// </summary>
		public int trainCarriageCount = 4;
		[Tooltip("Время поездки поезда, секунды")]
		public long TrainTripTime = 3600;

		public bool TrainIsRepaired;
		public OtherQuestInfo TrainQuest = new OtherQuestInfo();
		/// <summary>
		/// One Item array per carriage task of each finished trip, waiting to be taken;
		/// CheckTrainReward is true only when this is empty.
		/// </summary>
		public List<Item[]> TrainBonus = new List<Item[]>();
		/// <summary>
		/// Absolute clock time when the trip ends; 0 means no trip is running, because SummonTrain
		/// resets it to 0 and Update ignores 0.
		/// </summary>
		private long trainReturnTime;

		public bool TrainUnlocked
		{
			get { return TrainIsRepaired; }
		}

		// Negative while the train is away (minus the seconds left of its trip), positive once the
		// trip is over: it comes back, or is home.
		public long currentTrainTimer
		{
			get { return Clocks.time - trainReturnTime; }
		}

		// The clock time the trip ends at.
		public long AbsTrainTimer
		{
			get { return trainReturnTime; }
		}

		public string GetTrainTime()
		{
			// When the train returns at 5000 and the time is 4400, the timer is -600, so 600
			// seconds are formatted; a train at home clamps to 0.
			return Math.Max(0L, -currentTrainTimer).SecToTime();
		}

		public bool TryRepairTrain(bool _free)
		{
			// A train that is already repaired reports success and costs nothing.
			if (TrainIsRepaired)
				return true;
			if (!_free)
			{
				// The cost is checked before anything is removed, so a player who is short loses
				// nothing.
				if (!Player.Items.CanRemoveItems(TrainRepairItems))
					return false;
				Player.Items.RemoveItems(TrainRepairItems, null, StatisticTag.Train);
			}
			TrainIsRepaired = true;
			NewTrainQuest();
			if (Train.instance != null)
				Train.instance.InitCarriages();
			OnTrainRepaired.Execute();
			return true;
		}

		private void NewTrainQuest()
		{
			var train = Player.TrainQuests;
			var generators = TaskDatabase.instance.GetByCategory(QuestType.Railway);
			// Picks one Railway generator at random (Range with ints excludes the maximum, so
			// three generators give index 0 to 2). An entry that is not TaskData counts as none.
			var data = generators.Count > 0 ? generators[UnityEngine.Random.Range(0, generators.Count)] as TaskData : null;
			var quest = train != null && data != null ? train.GenerateQuestMulti(data, trainCarriageCount) : null;
			// A missing player quest source, a missing generator or a null result all leave an
			// empty order, so TrainQuest is never null.
			TrainQuest = quest ?? new OtherQuestInfo();
			OnTrainTask.Execute();
			OnTrainReward.Execute();
		}

		// The rewards of every task of the order.
		public IEnumerable<Item> ProbableReward(OtherQuestInfo _quest)
		{
			var result = new List<Item>();
			// A null order, like null tasks, adds nothing.
			if (_quest == null)
				return result;
			foreach (var task in _quest.tasks)
			{
				if (task != null)
					result.AddRange(task.Rewards);
			}
			return result;
		}

		// The groups joined, with counts of the same item added up.
		public List<Item> Rewards(List<Item[]> _groups)
		{
			var result = new List<Item>();
			foreach (var group in _groups)
			{
				foreach (var item in group)
				{
					// Items are merged by id. The groups [{5,2},{7,1}] and [{5,3}] give {5,5} and
					// {7,1}. The first item of each id enters through Clone, and later counts are
					// added to that entry.
					var same = result.Find(t => t.id == item.id);
					if (same != null)
						same.Count = (int)same.Count + (int)item.Count;
					else
						result.Add(item.Clone());
				}
			}
			return result;
		}

		// A carriage was loaded: its task is done; when all are, the train leaves with the
		// rewards.
		public void CheckCarriegesTasks(OtherQuestTask _task)
		{
			if (_task == null)
				return;
			_task.State = QuestState.Done;
			OnTrainTask.Execute();
			foreach (var task in TrainQuest.tasks)
			{
				// Null tasks do not block departure; any other task that is not Done leaves the
				// train waiting.
				if (task != null && task.State != QuestState.Done)
					return;
			}
			SendTrain();
		}

		private void SendTrain()
		{
			// The rewards must be collected before NewTrainQuest replaces TrainQuest and its
			// tasks.
			foreach (var task in TrainQuest.tasks)
			{
				if (task != null)
					TrainBonus.Add(task.Rewards);
			}
			trainReturnTime = Clocks.time + TrainTripTime;
			OnTrainReturn.Execute();
			NewTrainQuest();
			if (Train.instance != null)
				Train.instance.SendTrain();
		}

		// The trip is over, or sped up: the train comes back and its carriages show the rewards.
		private void SummonTrain(bool _speedUp)
		{
			// Clearing the time makes Update bring the train back only once.
			trainReturnTime = 0;
			if (Train.instance != null)
				Train.instance.SummonTrain(Train.instance.InitCarriages, _speedUp);
		}

		private void Update()
		{
			// Without the check for more than zero, the reset value 0 would summon the train on
			// every frame.
			if (trainReturnTime > 0 && trainReturnTime <= Clocks.time)
				SummonTrain(false);
		}

		public void SpeedUpTrain()
		{
			SummonTrain(true);
		}

		public bool CheckTrainReward()
		{
			return TrainBonus.Count == 0;
		}

		// Gives the carriage's group of rewards; _index is the carriage.
		public void GiveReward(Item[] _rewards, int _index)
		{
			if (_rewards == null)
				return;
			Player.Items.AddItems(_rewards, null, StatisticTag.Train, ProcessMethod.NoCheck);
			// List.IndexOf compares arrays by reference. When the array passed in is not one of
			// the stored groups, the group at _index is removed instead, if that index exists.
			var found = TrainBonus.IndexOf(_rewards);
			if (found >= 0)
				TrainBonus.RemoveAt(found);
			else if (TrainBonus.IsInRange(_index))
				TrainBonus.RemoveAt(_index);
			OnTrainReward.Execute();
		}

		// Gives every reward the train brought back.
		public void TakeTrainReward()
		{
			if (TrainBonus.Count == 0)
				return;
			// Every group is merged by Rewards and added at once with no space check, and then the
			// list is emptied.
			Player.Items.AddItems(Rewards(TrainBonus), null, StatisticTag.Train, ProcessMethod.NoCheck);
			TrainBonus.Clear();
			OnTrainReward.Execute();
			// All taken: the carriages ask for the next order's items, as Carriage.Open has them.
			if (Train.instance != null)
				Train.instance.InitCarriages();
		}

		#endregion

		#region Ship

		public Item[] ShipRepairItems = new Item[0];
		[Tooltip("Время плавания корабля, секунды")]
		public long ShipTripTime = 3600;

		public bool ShipIsRepaired;
		/// <summary>
		/// An id of -1 with a count of 0 means there are no goods to pay.
		/// </summary>
		public Item ShipRewardItem = new Item(-1, 0);
		private long shipReturnTime;

		public long currentShipTimer
		{
			// Seconds left on the voyage, never below 0: a return at 5000 with the time at 4400
			// gives 600, and any time after the return gives 0.
			get { return Math.Max(0L, shipReturnTime - Clocks.time); }
		}

		public bool TryRepairShip(bool _free)
		{
			if (ShipIsRepaired)
				return true;
			if (!_free)
			{
				if (!Player.Items.CanRemoveItems(ShipRepairItems))
					return false;
				Player.Items.RemoveItems(ShipRepairItems, null, StatisticTag.REPAIR_SHIP);
			}
			ShipIsRepaired = true;
			return true;
		}

		// All tourists are aboard: the ship sails.
		public void SendShip()
		{
			shipReturnTime = Clocks.time + ShipTripTime;
			Steamship.instance.SendShip();
		}

		// The ship is back: the goods the tourists bought are paid.
		public void ShipReturn()
		{
			shipReturnTime = 0;
			// Only a real item with a positive count is paid.
			if (ShipRewardItem.id >= 0 && (int)ShipRewardItem.Count > 0)
				Player.Items.AddItem(ShipRewardItem.Clone(), null, StatisticTag.QUEST_SHIP, ProcessMethod.NoCheck);
			// The count is zeroed after paying, so a second ShipReturn pays nothing.
			ShipRewardItem.Count = 0;
		}

		#endregion

		#region Festival

		/// <summary>
		/// Static, so it is shared by every manager; only the FestivalEndTime setter writes it,
		/// using the activity test at the moment of setting.
		/// </summary>
		public static float currentFestivalMultiplier = 1f;

		public Item[] FestivalRepairItems = new Item[0];
		public float festivalMultiplier = 1.5f;
		[Tooltip("Время, добавляемое к фестивалю за ускорение, секунды")]
		public long addedFestivalTime = 600;
		public int FestivalSpeedUp = 5;
		public bool FestivalIsRepaired;

		private long festivalEndTime;

		public long FestivalEndTime
		{
			get { return festivalEndTime; }
			set
			{
				festivalEndTime = value;
				currentFestivalMultiplier = IsFestivalActive() ? festivalMultiplier : 1f;
			}
		}

		public bool IsFestivalActive()
		{
			// Strictly later than now: an end time equal to now, or 0, counts as over.
			return festivalEndTime > Clocks.time;
		}

		public bool TryRepairFestival()
		{
			if (FestivalIsRepaired)
				return true;
			if (!Player.Items.CanRemoveItems(FestivalRepairItems))
				return false;
			Player.Items.RemoveItems(FestivalRepairItems, null, StatisticTag.Festival);
			FestivalIsRepaired = true;
			return true;
		}

		#endregion

		#region Delivery

		public int DeliveryQuestNamesCount = 10;
		[Tooltip("Заказов на станции: первый уровень и шаг уровней на ещё один")]
		public int CarQuestsBase = 3;
		public int CarQuestsLevelStep = 5;
		public int CarQuestsMax = 6;
		[Tooltip("Время до замены отменённого заказа, секунды")]
		public long DeleteCooldown = 900;
		[Tooltip("Предметы, которые просит станция")]
		public List<int> CarItemIDs = new List<int>();

		public List<string> EnabledNames = new List<string>();
		public List<CarQuestInfo> CarQuests = new List<CarQuestInfo>();
		public Dictionary<CarQuestInfo, long> DeletedCarQuestsManager = new Dictionary<CarQuestInfo, long>();
		public CarQuestInfo ActiveCarQuest;

		public int GetCarQuestsCount()
		{
			var level = Player != null ? Player.level : 1;
			// The order count is base plus one for every step of levels, capped at the maximum;
			// Max(1, step) guards against a step of 0. With 3, 5 and 6, level 1 gives 3, level 12
			// gives 5, and level 20 gives 7, capped to 6. Without a player, level 1 is used.
			return Mathf.Clamp(CarQuestsBase + level / Mathf.Max(1, CarQuestsLevelStep), 0, CarQuestsMax);
		}

		public void RefreshCarQuests()
		{
			CarQuests.Clear();
			for (int i = 0; i < GetCarQuestsCount(); i++)
			{
				var quest = GenerateCarQuestInfo();
				// Orders are numbered from 1, and the slot number is kept when an order is
				// replaced.
				quest.Number = i + 1;
				CarQuests.Add(quest);
			}
		}

		// A new order of one to three items the player can make; _takeName reuses a name freed by
		// a finished or cancelled order.
		public CarQuestInfo GenerateCarQuestInfo(bool _takeName = false)
		{
			var quest = new CarQuestInfo();
			quest.state = OtherQuestState.active;
			// A free name is taken out of the pool, so no two orders share it while the pool
			// lasts. When the pool is empty, a random "quest_name" with a number from 1 to
			// DeliveryQuestNamesCount is used, and that name may repeat.
			if (EnabledNames.Count > 0)
			{
				var index = UnityEngine.Random.Range(0, EnabledNames.Count);
				quest.Name = EnabledNames[index];
				EnabledNames.RemoveAt(index);
			}
			else
				quest.Name = "quest_name" + UnityEngine.Random.Range(1, DeliveryQuestNamesCount + 1);

			// The configured ids are copied, so removing picks does not change CarItemIDs. When
			// none are configured, every item the player can produce is used, except currency.
			var ids = new List<int>(CarItemIDs);
			if (ids.Count == 0)
			{
				foreach (var entry in ItemDatabase.instance.entries)
				{
					var data = entry as ItemData;
					if (data != null && data.Category != ItemCategory.Currency && Player != null && data.CanBeProduced(Player))
						ids.Add(data.id);
				}
			}
			var tasks = new List<OtherQuestTask>();
			var taskCount = UnityEngine.Random.Range(1, 4);
			var coins = 0;
			// Each pick is removed from the pool, so the items are distinct. There are 1 to 3
			// tasks of 1 to 5 items each, fewer if the pool runs out. An empty pool gives no
			// tasks, but the order still pays 1 coin and 1 experience.
			while (ids.Count > 0 && tasks.Count < taskCount)
			{
				var index = UnityEngine.Random.Range(0, ids.Count);
				var data = ItemDatabase.instance[ids[index]];
				ids.RemoveAt(index);
				var count = UnityEngine.Random.Range(1, 6);
				tasks.Add(new OtherQuestTask(quest, new Item(data.id, count), new Item[0]));
				coins += Mathf.Max(1, data.BasicPrice) * count;
			}
			quest.tasks = tasks.ToArray();
			// With an item priced 10 asked 3 times and one priced 4 asked twice, coins is 38, so
			// the order pays 57 coins and 38 / 5 = 7 experience.
			quest.Coins = Mathf.Max(1, Mathf.RoundToInt(coins * 1.5f));
			quest.Exp = Mathf.Max(1, coins / 5);
			return quest;
		}

		// The sent order came back; ActiveCarQuest stays set for the caller to read its rewards.
		public void EndCarQuest(bool _success)
		{
			if (ActiveCarQuest == null)
				return;
			ActiveCarQuest.state = OtherQuestState.active;
			foreach (var task in ActiveCarQuest.tasks)
			{
				if (task != null)
					task.State = _success ? QuestState.Done : QuestState.Active;
			}
		}

		// Brings back cancelled orders once their cooldown has passed: OnQuestEnabled lets the open
		// window replace the slot; if nobody did, the slot is refilled here.
		public IEnumerator UpdateDeletedQuest()
		{
			var wait = new WaitForSeconds(1f);
			// The coroutine checks once a second and ends when nothing is cancelled, so it has to
			// be started again when an order is cancelled.
			while (DeletedCarQuestsManager.Count > 0)
			{
				// Expired entries are gathered first, because the dictionary cannot be changed
				// while it is being enumerated. An order cancelled at 1000 with a cooldown of 900
				// is due on the first check at or after 1900.
				var expired = new List<CarQuestInfo>();
				foreach (var pair in DeletedCarQuestsManager)
				{
					if (pair.Value + DeleteCooldown <= Clocks.time)
						expired.Add(pair.Key);
				}
				foreach (var quest in expired)
				{
					OnQuestEnabled.Execute(quest);
					// A handler that already removed the entry has dealt with the slot, so it is
					// left alone here.
					if (!DeletedCarQuestsManager.ContainsKey(quest))
						continue;
					DeletedCarQuestsManager.Remove(quest);
					var index = CarQuests.IndexOf(quest);
					// An order that is no longer on the station only leaves the dictionary.
					if (index >= 0)
					{
						var fresh = GenerateCarQuestInfo(true);
						fresh.Number = quest.Number;
						CarQuests[index] = fresh;
						OnQuestEnabled.Execute(fresh);
					}
				}
				yield return wait;
			}
		}

		#endregion

		#region Storage

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		/// <summary>
		/// Deserialize only adds to these collections, so they are emptied first to keep loaded
		/// data from stacking on old data.
		/// </summary>
		public override void BeforeDeserialize()
		{
			foreach (var list in AllQuests)
			{
				list.Completed.Clear();
				list.Active.Clear();
			}
			rewardsPending.Clear();
			TrainBonus.Clear();
			CarQuests.Clear();
			DeletedCarQuestsManager.Clear();
			EnabledNames.Clear();
			ActiveCarQuest = null;
		}

		public override JsonObject Serialize()
		{
			var result = new JsonObject();

			var lists = new JsonObject();
			foreach (var list in AllQuests)
			{
				var listData = new JsonObject();
				var done = new JsonArray();
				foreach (var id in list.Completed)
					done.Add(id);
				listData["d"] = done;
				var active = new JsonArray();
				foreach (var pair in list.Active)
				{
					var order = pair.Key.Orders.Get(pair.Value);
					// Each running quest is saved as its id, its order index and the order's own
					// state.
					active.Add(new JsonObject { { "q", pair.Key.ID }, { "o", pair.Value }, { "s", order != null ? order.Serialize() : new JsonObject() } });
				}
				listData["a"] = active;
				lists[list.Name] = listData;
			}
			result["q"] = lists;

			var pending = new JsonArray();
			foreach (var order in rewardsPending)
				pending.Add(new JsonObject { { "q", order.OwnerQuest != null ? order.OwnerQuest.ID : -1 }, { "o", order.ID } });
			result["rp"] = pending;

			result["tr"] = TrainIsRepaired;
			result["tt"] = trainReturnTime;
			result["tq"] = TrainQuest.Serialize();
			var bonus = new JsonArray();
			foreach (var group in TrainBonus)
			{
				var groupData = new JsonArray();
				foreach (var item in group)
					groupData.Add(item.Serialize());
				bonus.Add(groupData);
			}
			result["tb"] = bonus;

			result["sr"] = ShipIsRepaired;
			result["st"] = shipReturnTime;
			result["si"] = ShipRewardItem.Serialize();

			result["fr"] = FestivalIsRepaired;
			result["fe"] = festivalEndTime;

			var names = new JsonArray();
			foreach (var name in EnabledNames)
				names.Add(name);
			result["en"] = names;
			var cars = new JsonArray();
			foreach (var quest in CarQuests)
				cars.Add(quest != null ? quest.Serialize() : new JsonObject());
			result["cq"] = cars;
			var deleted = new JsonArray();
			foreach (var pair in DeletedCarQuestsManager)
			{
				// Cancelled orders are saved by their slot index in CarQuests, so loading must
				// rebuild "cq" before it reads "cd". A cancelled order that is no longer on the
				// station is not saved.
				var index = CarQuests.IndexOf(pair.Key);
				if (index >= 0)
					deleted.Add(new JsonObject { { "i", index }, { "t", pair.Value } });
			}
			result["cd"] = deleted;
			result["ca"] = ActiveCarQuest != null ? ActiveCarQuest.Serialize() : null;
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			// No data means a fresh profile: only the name pool is filled.
			if (_data == null)
			{
				FreeCarQuestNames();
				return;
			}

			var lists = JSONHelper.Get(_data, "q", (JsonObject)null);
			foreach (var list in AllQuests)
			{
				var listData = lists != null ? JSONHelper.Get(lists, list.Name, (JsonObject)null) : null;
				if (listData == null)
					continue;
				var done = JSONHelper.Get(listData, "d", (JsonArray)null);
				if (done != null)
					foreach (var id in done)
						list.Completed.Add(id.Cast(-1));
				var active = JSONHelper.Get(listData, "a", (JsonArray)null);
				if (active == null)
					continue;
				foreach (var element in active)
				{
					var activeData = element as JsonObject;
					if (activeData == null)
						continue;
					// An entry is dropped when its quest is not in this list or its order index is
					// out of range.
					var quest = list.Quests.Find(t => t != null && t.ID == JSONHelper.Get(activeData, "q", -1));
					var index = JSONHelper.Get(activeData, "o", 0);
					if (quest == null || !quest.Orders.IsInRange(index))
						continue;
					list.Active[quest] = index;
					var order = quest.Orders[index];
					order.OwnerQuest = quest;
					// Only the order's state is restored here; OnLoaded calls Begin later.
					order.Deserialize(JSONHelper.Get(activeData, "s", (JsonObject)null));
				}
			}

			var pending = JSONHelper.Get(_data, "rp", (JsonArray)null);
			if (pending != null)
			{
				foreach (var element in pending)
				{
					var pendingData = element as JsonObject;
					if (pendingData == null)
						continue;
					// Every list is searched, so an order found in both lists is put once, because
					// PutReward ignores duplicates.
					foreach (var list in AllQuests)
					{
						var quest = list.Quests.Find(t => t != null && t.ID == JSONHelper.Get(pendingData, "q", -1));
						var order = quest != null ? quest.Orders.Find(t => t.ID == JSONHelper.Get(pendingData, "o", -1)) : null;
						if (order != null)
						{
							order.OwnerQuest = quest;
							PutReward(order);
						}
					}
				}
			}

			TrainIsRepaired = JSONHelper.Get(_data, "tr", false);
			trainReturnTime = JSONHelper.Get(_data, "tt", 0L);
			TrainQuest = new OtherQuestInfo();
			TrainQuest.Deserialize(JSONHelper.Get(_data, "tq", (JsonObject)null));
			var bonus = JSONHelper.Get(_data, "tb", (JsonArray)null);
			if (bonus != null)
			{
				foreach (var element in bonus)
				{
					var groupData = element as JsonArray;
					if (groupData == null)
						continue;
					var group = new Item[groupData.Count];
					for (int i = 0; i < group.Length; i++)
						group[i] = new Item(groupData[i] as JsonObject);
					TrainBonus.Add(group);
				}
			}

			ShipIsRepaired = JSONHelper.Get(_data, "sr", false);
			shipReturnTime = JSONHelper.Get(_data, "st", 0L);
			var shipItem = JSONHelper.Get(_data, "si", (JsonObject)null);
			ShipRewardItem = shipItem != null ? new Item(shipItem) : new Item(-1, 0);

			FestivalIsRepaired = JSONHelper.Get(_data, "fr", false);
			// Set through the property, so the static multiplier matches the loaded end time.
			FestivalEndTime = JSONHelper.Get(_data, "fe", 0L);

			var cars = JSONHelper.Get(_data, "cq", (JsonArray)null);
			if (cars != null)
			{
				foreach (var element in cars)
				{
					var quest = new CarQuestInfo();
					quest.Deserialize(element as JsonObject);
					CarQuests.Add(quest);
				}
			}
			var deleted = JSONHelper.Get(_data, "cd", (JsonArray)null);
			if (deleted != null)
			{
				foreach (var element in deleted)
				{
					var deletedData = element as JsonObject;
					var index = deletedData != null ? JSONHelper.Get(deletedData, "i", -1) : -1;
					// A missing object or index gives -1, which fails the range check, so that
					// entry is skipped.
					if (CarQuests.IsInRange(index))
						DeletedCarQuestsManager[CarQuests[index]] = JSONHelper.Get(deletedData, "t", 0L);
				}
			}
			var activeCar = JSONHelper.Get(_data, "ca", (JsonObject)null);
			if (activeCar != null)
			{
				ActiveCarQuest = new CarQuestInfo();
				ActiveCarQuest.Deserialize(activeCar);
			}
			// This runs last because the pool depends on the loaded station orders, the cancelled
			// set and the sent order.
			FreeCarQuestNames();
		}

		// The free names are the ten less those of the orders in use (sent, or on the station and not cancelled), each
		// once; an order on the station whose name another in use already has takes a free one.
		private void FreeCarQuestNames()
		{
			EnabledNames.Clear();
			for (int i = 1; i <= DeliveryQuestNamesCount; i++)
				EnabledNames.Add("quest_name" + i);
			if (ActiveCarQuest != null)
				EnabledNames.Remove(ActiveCarQuest.Name);
			foreach (var quest in CarQuests)
			{
				// Names are handed out in order. With 10 names, a sent order named "quest_name2"
				// and station orders named "quest_name2" and "quest_name5", the first station
				// order is renamed "quest_name1", and 3, 4 and 6 to 10 stay free. Cancelled orders
				// keep their names and take none from the pool.
				if (!DeletedCarQuestsManager.ContainsKey(quest) && !EnabledNames.Remove(quest.Name) && EnabledNames.Count > 0)
				{
					quest.Name = EnabledNames[0];
					EnabledNames.RemoveAt(0);
				}
			}
		}

		#endregion

		private void Start()
		{
			// Unsubscribed in OnDestroy, so a destroyed manager is no longer called on level-up or
			// load.
			Player.OnLevelUp += OnLevelUp;
			Player.OnLoaded += OnLoaded;
		}

		private void OnDestroy()
		{
			Player.OnLevelUp -= OnLevelUp;
			Player.OnLoaded -= OnLoaded;
		}

		// Once the profile is loaded, the quests it was playing go on and those whose level is
		// reached start.
		private void OnLoaded(Player _player, bool _switched)
		{
			// The events fire for every player, so loads of other profiles are ignored.
			if (_player != Player)
				return;
			foreach (var list in AllQuests)
			{
				// A copy is enumerated because Begin can finish an order, and OrderDone then
				// changes Active during the loop. Restarted orders do not raise OnQuestBegin.
				foreach (var pair in new List<KeyValuePair<QuestData, int>>(list.Active))
					pair.Key.Orders[pair.Value].Begin();
			}
			StartAvailable();
		}

		private void OnLevelUp(Player _player)
		{
			if (_player == Player)
				StartAvailable();
		}
	}
}
