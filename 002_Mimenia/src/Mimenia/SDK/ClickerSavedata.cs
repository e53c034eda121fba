using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
	// Clicks spent on each clicker group. One spent click comes back every RestoreSpeed minutes.
	public class ClickerSavedata : PlayerStored
	{
		public const string NameShort = "cl";
		public const string NameFull = "Clickers";

		private class Clicks
		{
			public int Count;
			// The Clocks time from which the next click is restored.
			public long Since;
		}

		private readonly Dictionary<int, Clicks> clicks = new Dictionary<int, Clicks>();

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		private static long RestoreSeconds(ClickerManager.ClickerGroup _group)
		{
			return Mathf.Max(1, (int)_group.RestoreSpeed) * 60L;
		}

		// Brings the record up to now: each full restore interval since Since gives one click back.
		private Clicks Restore(ClickerManager.ClickerGroup _group)
		{
			Clicks record;
			if (!clicks.TryGetValue(_group.Index, out record))
				return null;
			var step = RestoreSeconds(_group);
			var restored = (int)((Clocks.time - record.Since) / step);
			if (restored > 0)
			{
				record.Count = Mathf.Max(0, record.Count - restored);
				record.Since += restored * step;
			}
			if (record.Count == 0)
			{
				clicks.Remove(_group.Index);
				return null;
			}
			return record;
		}

		public void AddClick(ClickerManager.ClickerGroup _group)
		{
			if (_group == null)
				return;
			var record = Restore(_group);
			if (record == null)
			{
				record = new Clicks { Since = Clocks.time };
				clicks[_group.Index] = record;
			}
			record.Count++;
		}

		public int GetClicks(ClickerManager.ClickerGroup _group)
		{
			if (_group == null)
				return 0;
			var record = Restore(_group);
			return record != null ? record.Count : 0;
		}

		// The Time.time at which the next spent click comes back; a past time when none is spent.
		public float GetNextTimeAppear(ClickerManager.PrefabGroup _group)
		{
			var record = _group != null ? Restore(_group) : null;
			if (record == null)
				return Time.time - 1f;
			return Time.time + (record.Since + RestoreSeconds(_group) - Clocks.time);
		}

		public override void BeforeDeserialize()
		{
			clicks.Clear();
		}

		public override JsonObject Serialize()
		{
			var result = new JsonObject();
			foreach (var pair in clicks)
				result[pair.Key.ToString()] = new JsonArray { pair.Value.Count, pair.Value.Since };
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			if (_data == null)
				return;
			foreach (var pair in _data)
			{
				int index;
				var values = pair.Value as JsonArray;
				if (!int.TryParse(pair.Key, out index) || values == null || values.Count < 2)
					continue;
				clicks[index] = new Clicks { Count = values[0].Cast(0), Since = values[1].Cast(0L) };
			}
		}
	}
}
