/*
 * Holds per-level settings and the rules for spending experience items on levels. levels[n-1]
 * describes level n, and its experience is the cost to leave that level. check keeps spending
 * experience while the player can afford the current level. The extension methods report how much
 * experience is still needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK
{
	[Serializable]
	public class SingleLevedData
	{
		public int tutorialQuests;
		public int easyQuests;
		public int experience = 100;
		public float challengeChance = 0.05f;
		public List<Item> reward = new List<Item>();
	}

	public class PlayerExperience : MonoBehaviour
	{
		public SingleLevedData[] levels;

		public static PlayerLevelHandler LevelUpEvent;

		public static PlayerExperience instance { get { return DataManager.levelData; } }
		/// <summary>
		/// -1 at or past the last entry, which stops check's loop.
		/// </summary>
		public static int maxExp { get { return Player.Current.level >= instance.levels.Length ? -1 : instance.levels[Player.Current.level - 1].experience; } }

		public static void check()
		{
			// Example: at level 1, with levels[0].experience 100 and 250 experience held, 100 is
			// removed, levels[1].reward is granted and the level becomes 2; the loop then compares
			// the remaining 150 with levels[1].experience.
			for (var exp = maxExp; exp > 0; exp = maxExp)
			{
				var experienceId = ItemDatabase.instance.expId;
				if (Player.Current.Items.ItemCount(experienceId) < exp) break;
				Player.Current.Items.RemoveItem(experienceId, exp, null, StatisticTag.NONE);
				Player.Current.Items.AddItems(instance.levels[Player.Current.level].reward, null, StatisticTag.BONUS_LEVELUP, ProcessMethod.NoCheck);
				++Player.Current.level;
			}
		}

		public static List<Item> BasicReward(int level)
		{
			var list = new List<Item>();
			list.Add(new Item(ItemDatabase.instance.basicCurrencyId));
			list.Add(new Item(ItemDatabase.instance.bankCurrencyId));

			if (level < 1 || level > instance.levels.Length) return list;

			foreach (var it in list)
			{
				var r = instance.levels[level - 1].reward.Find(_r => _r.id == it.id);
				if (r != null) it.Count = r.Count;
			}

			return list;
		}
	}

	public static class _PlayerExperience
	{
		public static int ExpNeedToLevel(this Player _player)
		{
			if (!PlayerExperience.instance.levels.IsInRange(_player.level - 1)) return 0;

			return PlayerExperience.instance.levels[_player.level - 1].experience - (int)_player.Items.Experience.Count;
		}
		public static int ExpNeedToLevel(this Player _player, int _level)
		{
			if (_player.level >= _level) return 0;

			var level = 0;
			// Sums the costs from the current level up to _level - 1 (from 2 to 4 it adds
			// levels[1] and levels[2]), then subtracts the experience held.
			for (var i = _player.level - 1; i < _level - 1; i++)
			{
				if (PlayerExperience.instance.levels.IsInRange(i)) level += PlayerExperience.instance.levels[i].experience;
			}

			return Mathf.Max(level - (int)_player.Items.Experience.Count, 0);
		}

		public static void LevelUp(this Player _player)
		{
			_player.Items.AddItem(_player.Items.Experience.id, _player.ExpNeedToLevel(), null, StatisticTag.TRANSFER_IN);
		}
	}
}
