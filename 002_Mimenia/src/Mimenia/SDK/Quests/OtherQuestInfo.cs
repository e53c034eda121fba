/*
 * Saves as {"s": state byte, "t": task list}, and loading replaces the whole task array. A null
 * task is written as an empty object, which loading skips because it lacks "i", so that slot is
 * gone after a save and load.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
	// An order of several item tasks, each with its own rewards: a train's carriages or a delivery.
	[Serializable]
	public class OtherQuestInfo
	{
		public OtherQuestState state;
		public OtherQuestTask[] tasks = new OtherQuestTask[0];

		public virtual JsonObject Serialize()
		{
			var result = new JsonObject();
			result["s"] = (byte)state;
			var list = new JsonArray();
			foreach (var task in tasks)
				list.Add(task != null ? task.Serialize() : new JsonObject());
			result["t"] = list;
			return result;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			// Null data leaves the state and tasks untouched.
			if (_data == null)
				return;
			// A missing "s" gives 0, which is active.
			state = (OtherQuestState)JSONHelper.Get(_data, "s", (byte)0);
			var list = JSONHelper.Get(_data, "t", (JsonArray)null);
			var loaded = new List<OtherQuestTask>();
			if (list != null)
			{
				foreach (var element in list)
				{
					var taskData = element as JsonObject;
					if (taskData == null || !taskData.ContainsKey("i"))
						continue;
					loaded.Add(OtherQuestTask.Load(this, taskData));
				}
			}
			tasks = loaded.ToArray();
		}
	}
}
