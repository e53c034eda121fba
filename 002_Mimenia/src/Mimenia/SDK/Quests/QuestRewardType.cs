/*
 * Quest reward kinds stored in one byte; only item rewards exist.
 */
namespace Mimenia.SDK.Quests
{
	public enum QuestRewardType : byte
	{
		Items
	}
}
