/*
 * Unity PropertyAttribute that stores the QuestType given to its constructor.
 */
using UnityEngine;

public class QuestGiverAttribute : PropertyAttribute {
	public Mimenia.SDK.Quests.QuestType type;
	public QuestGiverAttribute(Mimenia.SDK.Quests.QuestType type) {
		this.type = type;
	}
}
