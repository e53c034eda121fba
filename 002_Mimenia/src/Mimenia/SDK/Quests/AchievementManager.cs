/*
 * Counts achievement progress from Statistics events while the component lives, from Awake to
 * OnDestroy, and only for the current player. Each touched achievement is saved as a [level,
 * progress] pair under its name. BeforeDeserialize zeroes every achievement, so any that a
 * following load leaves out stay at zero.
 */
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	// The player's achievements and their progress.
	public class AchievementManager : PlayerStored
	{
		public const string NameShort = "ach";
		public const string NameFull = "Achievements";

		public static AchievementManager Instance
		{
			get { return Player.Current != null ? Player.Current.Achievements : null; }
		}

		[Tooltip("Уровень, с которого открываются достижения")]
		public int appearLevel = 5;

		public List<Achievement> Achivements = new List<Achievement>();

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		public Achievement Get(string _name)
		{
			// Returns the first achievement with exactly that name, or null.
			return Achivements.Find(t => t.name == _name);
		}

		private void Awake()
		{
			Statistics.OnTracked += Count;
		}

		private void OnDestroy()
		{
			Statistics.OnTracked -= Count;
		}

		// What the game counts for its statistics (an order done, a building sold...) raises the
		// current player's achievement of that name by one.
		private void Count(Statistics.Event _event)
		{
			var achievement = Player != null && Player.IsCurrent() ? Get(_event.Name) : null;
			if (achievement != null)
				achievement.AddProgress(1);
		}

		public override void BeforeDeserialize()
		{
			foreach (var achievement in Achivements)
			{
				achievement.level = 0;
				achievement.progress = 0;
			}
		}

		public override JsonObject Serialize()
		{
			var result = new JsonObject();
			foreach (var achievement in Achivements)
			{
				// Untouched achievements are skipped; e.g. level 2 with progress 3.5 is saved as
				// [2, 3.5].
				if (achievement.level > 0 || achievement.progress > 0)
					result[achievement.name] = new JsonArray { achievement.level, achievement.progress };
			}
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			// Null data changes nothing.
			if (_data == null)
				return;
			foreach (var achievement in Achivements)
			{
				var values = JSONHelper.Get(_data, achievement.name, (JsonArray)null);
				// A missing entry, or one with fewer than two values, leaves that achievement as
				// it was.
				if (values == null || values.Count < 2)
					continue;
				achievement.level = values[0].Cast(0);
				achievement.progress = values[1].Cast(0f);
			}
		}
	}
}
