/*
 * Order states; only active, the zero default, is declared.
 */
namespace Mimenia.SDK.Quests
{
	public enum OtherQuestState
	{
		active
	}
}
