using System.Collections.Generic;

namespace Mimenia.SDK.Quests
{
	// The TaskData entries, grouped by the QuestType of the manager that uses them.
	public class TaskDatabase : Database
	{
		public static TaskDatabase instance
		{
			get
			{
				return DataManager.tasks;
			}
		}

		public new TaskData this[int id]
		{
			get
			{
				return base[id] as TaskData;
			}
		}

		// A new list each call, so callers may remove from it.
		public List<DatabaseEntry> GetByCategory(QuestType _category)
		{
			return entries.FindAll((DatabaseEntry e) => e is TaskData && ((TaskData)e).Category == _category);
		}

		public override string GetCategory(byte _index)
		{
			return ((QuestType)_index).ToString();
		}
	}
}
