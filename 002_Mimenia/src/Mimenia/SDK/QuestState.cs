/*
 * A quest's stage; OtherQuestTask saves it as a byte under "st".
 */
namespace Mimenia.SDK
{
	public enum QuestState
	{
		Active,
		Complete,
		Done
	}
}
