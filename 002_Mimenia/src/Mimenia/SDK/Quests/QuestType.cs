/*
 * Quest kinds stored in one byte; Board is the zero default.
 */
namespace Mimenia.SDK.Quests
{
	public enum QuestType : byte
	{
		Board,
		Boat,
		Citizen,
		Railway,
		BUILD,
		CLICKER,
		RemindBee
	}
}
