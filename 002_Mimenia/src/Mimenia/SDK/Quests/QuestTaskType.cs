/*
 * Quest task kinds stored in one byte; only getting items exists.
 */
namespace Mimenia.SDK.Quests
{
	public enum QuestTaskType : byte
	{
		Items_Get
	}
}
