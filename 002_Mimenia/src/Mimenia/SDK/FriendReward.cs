using System;
using System.Collections.Generic;

namespace Mimenia.SDK
{
	// The reward for visiting a friend's town, once a day for each friend.
	public class FriendReward : PlayerStoredOptional
	{
		public const string NameShort = "fr";
		public const string NameFull = "FriendReward";

		// Friend id → the day (DateTime.Today ticks) the reward was last taken.
		private readonly Dictionary<string, long> collected = new Dictionary<string, long>();

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		public bool CanCollectReward(string _friendId)
		{
			long day;
			return !string.IsNullOrEmpty(_friendId) && (!collected.TryGetValue(_friendId, out day) || day < DateTime.Today.Ticks);
		}

		public override void BeforeDeserialize()
		{
			collected.Clear();
		}

		public override JsonObject Serialize()
		{
			var result = new JsonObject();
			foreach (var pair in collected)
				result[pair.Key] = pair.Value;
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			if (_data == null)
				return;
			foreach (var pair in _data)
				collected[pair.Key] = pair.Value.Cast(0L);
		}
	}
}
