using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

// A story quest: its title, the customer who gives it, the level it opens at, and its orders,
// played one after another.
public class QuestData : MonoBehaviour
{
	public int ID;
	public StringLocale Title = new StringLocale(string.Empty);
	[Tooltip("Персонаж, который выдаёт квест")]
	public EntityData customer;
	public int Level = 1;
	[Tooltip("Награда выдаётся сразу, без окна квеста")]
	public bool inStack;
	public List<QuestActionsOrder> Orders = new List<QuestActionsOrder>();

	// The order being played for the current player; the first one while the quest has not
	// started, null for a quest with no orders.
	public QuestActionsOrder Order
	{
		get
		{
			var quests = Player.Current != null ? Player.Current.Quests : null;
			if (quests != null)
			{
				foreach (var list in quests.AllQuests)
				{
					int index;
					if (list.Active.TryGetValue(this, out index))
						return Orders.Get(index);
				}
			}
			return Orders.Get(0);
		}
	}
}
