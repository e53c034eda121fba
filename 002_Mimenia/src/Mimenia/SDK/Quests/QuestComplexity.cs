namespace Mimenia.SDK.Quests
{
	public enum QuestComplexity
	{
		// Not named by the code: the default, a generated quest, which does not count as Premade.
		None,
		Premade
	}
}
