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
}
