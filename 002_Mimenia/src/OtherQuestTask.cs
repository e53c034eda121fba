/*
 * Saves as the item's own JSON plus "st" for the state byte and "rw" for the rewards. Load builds
 * the item from that same object and each reward from its list entry.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

// One task of an OtherQuestInfo: the item to load and the rewards it gives once loaded.
[Serializable]
public class OtherQuestTask
{
	[NonSerialized]
	public OtherQuestInfo Owner;

	public Item Item;
	public Item[] Rewards;
	public QuestState State = QuestState.Active;

	public OtherQuestTask(OtherQuestInfo _owner, Item _item, Item[] _rewards)
	{
		Owner = _owner;
		Item = _item;
		// Null rewards become an empty array, so the loop in Serialize never meets null.
		Rewards = _rewards ?? new Item[0];
	}

	public JsonObject Serialize()
	{
		var result = Item.Serialize();
		result["st"] = (byte)State;
		var rewards = new JsonArray();
		foreach (var reward in Rewards)
			rewards.Add(reward.Serialize());
		result["rw"] = rewards;
		return result;
	}

	public static OtherQuestTask Load(OtherQuestInfo _owner, JsonObject _data)
	{
		var rewardsData = JSONHelper.Get(_data, "rw", (JsonArray)null);
		var rewards = new Item[rewardsData != null ? rewardsData.Count : 0];
		for (int i = 0; i < rewards.Length; i++)
			rewards[i] = new Item(rewardsData[i] as JsonObject);
		var task = new OtherQuestTask(_owner, new Item(_data), rewards);
		// Owner comes from the caller, not from the JSON; a missing "st" gives 0, which is Active.
		task.State = (QuestState)JSONHelper.Get(_data, "st", (byte)0);
		return task;
	}
}
