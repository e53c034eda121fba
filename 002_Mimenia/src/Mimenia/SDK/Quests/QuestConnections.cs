using System.Collections.Generic;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Ties quest tasks to the game state they count. A task whose progress is read live (the items
	/// the player holds, for Items_Get) keeps no counter of its own and saves none; other task types
	/// keep and save their progress. The quests that are running are kept here between SetActive and
	/// SetDone.
	/// </summary>
	public static class QuestConnections
	{
		private static readonly List<QuestInfo> active = new List<QuestInfo>();

		public static void SetActive(QuestInfo _quest)
		{
			if (_quest != null && !active.Contains(_quest))
				active.Add(_quest);
		}

		public static void SetDone(QuestInfo _quest)
		{
			if (_quest != null)
				active.Remove(_quest);
		}

		public static bool NeedSaveProgress(QuestTaskType _type)
		{
			switch (_type)
			{
				case QuestTaskType.Items_Get:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// The live progress of a task: for Items_Get the count of the item the current player
		/// holds; 0 with no player.
		/// </summary>
		public static int GetTaskProgress(QuestTask _task)
		{
			if (_task == null)
				return 0;

			var player = Player.Current;
			if (player == null || player.Items == null)
				return 0;

			switch (_task.type)
			{
				case QuestTaskType.Items_Get:
					return player.Items.ItemCount(_task.itemID);
				default:
					return 0;
			}
		}
	}
}
