using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

namespace Mimenia.SDK
{
	// A delivery order of the helicopter station: a name key ("quest_nameN"), its slot number, the
	// items to send and the coins and experience it pays on return.
	[Serializable]
	public class CarQuestInfo : OtherQuestInfo
	{
		public string Name;
		public int Number;
		public int Coins;
		public int Exp;

		public int GetCoinReward()
		{
			return Coins;
		}

		public int GetExpReward()
		{
			return Exp;
		}

		// The player owns every item the order asks for.
		public bool IsReady()
		{
			var player = Player.Current;
			if (player == null)
				return false;
			foreach (var task in tasks)
			{
				if (task != null && player.Items.ItemCount(task.Item.id) < (int)task.Item.Count)
					return false;
			}
			return true;
		}

		public Item[] NeededItemQuest()
		{
			var result = new Item[tasks.Length];
			for (int i = 0; i < tasks.Length; i++)
				result[i] = tasks[i].Item.Clone();
			return result;
		}

		public override JsonObject Serialize()
		{
			var result = base.Serialize();
			if (Name != null)
				result["n"] = Name;
			result["nm"] = Number;
			result["co"] = Coins;
			result["ex"] = Exp;
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);
			if (_data == null)
				return;
			Name = JSONHelper.Get(_data, "n", (string)null);
			Number = JSONHelper.Get(_data, "nm", 0);
			Coins = JSONHelper.Get(_data, "co", 0);
			Exp = JSONHelper.Get(_data, "ex", 0);
		}
	}
}
