using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	// One kind of task a quest manager hands out: the items it may ask for, the premade quests it
	// offers first, and the rewards it may add.
	[Serializable]
	public class TaskData : DatabaseEntry
	{
		[Serializable]
		public class RewardWeight
		{
			public Item Item;
			public int Weight = 1;
			// How many times one list may give this entry; 0 means no limit.
			public int Limit;
		}

		// A working copy of a RewardWeights: the uses left for each entry.
		public class RewardPool
		{
			public readonly Dictionary<RewardWeight, int> Left = new Dictionary<RewardWeight, int>();

			public void Use(RewardWeight _weight)
			{
				int left;
				if (_weight != null && Left.TryGetValue(_weight, out left) && left > 0)
					Left[_weight] = left - 1;
			}
		}

		[Serializable]
		public class RewardWeights
		{
			public List<RewardWeight> Weights = new List<RewardWeight>();

			public RewardPool ParseList()
			{
				var pool = new RewardPool();
				foreach (var weight in Weights)
				{
					if (weight != null && weight.Item != null)
						pool.Left[weight] = weight.Limit > 0 ? weight.Limit : int.MaxValue;
				}
				return pool;
			}

			// A weighted pick among the entries that have uses left in _pool; null when none has.
			public RewardWeight FindRandom(RewardPool _pool)
			{
				int total = 0;
				foreach (var pair in _pool.Left)
				{
					if (pair.Value > 0)
						total += Mathf.Max(0, pair.Key.Weight);
				}
				if (total <= 0)
					return null;

				int roll = UnityEngine.Random.Range(0, total);
				foreach (var pair in _pool.Left)
				{
					if (pair.Value <= 0)
						continue;
					roll -= Mathf.Max(0, pair.Key.Weight);
					if (roll < 0)
						return pair.Key;
				}
				return null;
			}
		}

		[SerializeField]
		private QuestType category;

		public QuestType Category
		{
			get
			{
				return category;
			}
			set
			{
				if (category == value)
					return;
				category = value;
				SetChanged();
			}
		}

		[Tooltip("Не предлагать заготовленные квесты этого задания")]
		public bool skipPremades;

		public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();

		[Tooltip("Предметы, которые может попросить сгенерированный квест")]
		public List<int> taskItemIDs = new List<int>();

		public int MinCount = 1;
		public int MaxCount = 3;

		[Tooltip("Сколько предметов в одном квесте из GenerateMulti")]
		public int MultiCount = 3;

		public RewardWeights RewardList = new RewardWeights();

		// A quest for one random item of taskItemIDs; the reward is coins worth the items and one
		// experience point per item.
		public QuestInfo Generate()
		{
			if (taskItemIDs.Count == 0)
				return null;

			var quest = new QuestInfo();
			quest.type = Category;
			quest.Owner = this;
			var itemId = taskItemIDs[UnityEngine.Random.Range(0, taskItemIDs.Count)];
			var count = UnityEngine.Random.Range(Mathf.Max(1, MinCount), Mathf.Max(1, MinCount, MaxCount) + 1);
			quest.tasks.Add(new QuestTask(itemId, count));
			AddRewards(quest, itemId, count);
			return quest;
		}

		// One-task quests for up to MultiCount different items of taskItemIDs.
		public IEnumerable<QuestInfo> GenerateMulti()
		{
			var ids = new List<int>(taskItemIDs);
			var result = new List<QuestInfo>();
			while (ids.Count > 0 && result.Count < Mathf.Max(1, MultiCount))
			{
				var index = UnityEngine.Random.Range(0, ids.Count);
				var itemId = ids[index];
				ids.RemoveAt(index);

				var quest = new QuestInfo();
				quest.type = Category;
				quest.Owner = this;
				var count = UnityEngine.Random.Range(Mathf.Max(1, MinCount), Mathf.Max(1, MinCount, MaxCount) + 1);
				quest.tasks.Add(new QuestTask(itemId, count));
				AddRewards(quest, itemId, count);
				result.Add(quest);
			}
			return result;
		}

		private static void AddRewards(QuestInfo _quest, int _itemId, int _count)
		{
			var itemDb = ItemDatabase.instance;
			var data = itemDb[_itemId];
			var price = data != null ? Mathf.Max(1, data.BasicPrice) : 1;
			_quest.rewards.Add(new QuestReward(itemDb.basicCurrencyId, price * _count));
			_quest.rewards.Add(new QuestReward(itemDb.expId, _count));
		}

		public override List<ScriptableObject> ComponentList()
		{
			return null;
		}

		public override string GetCategoryKey()
		{
			return Category.ToString();
		}

		public override byte GetCategoryID()
		{
			return (byte)Category;
		}

		public override void SetCategory(byte _categoryID)
		{
			Category = (QuestType)_categoryID;
		}
	}
}
