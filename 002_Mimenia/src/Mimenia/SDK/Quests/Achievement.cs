using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
	// A goal with up to three levels: each level has a goal and a reward taken by hand.
	[Serializable]
	public class Achievement
	{
		[Serializable]
		public class Level
		{
			public int goal = 1;
			public Item reward;
		}

		public string name;
		public List<Level> levels = new List<Level>();

		// The levels whose reward was taken.
		public int level;
		public float progress;

		public float maxProgress
		{
			get { return levels.IsInRange(level) ? levels[level].goal : levels.Count > 0 ? levels[levels.Count - 1].goal : 0; }
		}

		// Every level's reward was taken.
		public bool RewardDone
		{
			get { return level >= levels.Count; }
		}

		// The current level's goal is reached.
		public bool done
		{
			get { return !RewardDone && progress >= maxProgress; }
		}

		public void AddProgress(float _value)
		{
			progress += _value;
		}

		public bool GetReward()
		{
			if (!done)
				return false;
			var reward = levels[level].reward;
			if (reward != null)
				Player.Current.Items.AddItem(reward.Clone(), null, Plugins.StatisticTag.Quest, ProcessMethod.NoCheck);
			level++;
			return true;
		}

		// Rewards waiting first, then unfinished ones, finished ones last; by name within a group.
		public static int compare(Achievement _a, Achievement _b)
		{
			var rank = Rank(_a).CompareTo(Rank(_b));
			return rank != 0 ? rank : string.CompareOrdinal(_a.name, _b.name);
		}

		private static int Rank(Achievement _achievement)
		{
			return _achievement.done ? 0 : _achievement.RewardDone ? 2 : 1;
		}
	}
}
