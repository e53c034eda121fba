namespace Mimenia.SDK.Quests
{
	public enum QuestRewardVisibility : byte
	{
		// Not named by the code: the default of a new QuestReward, which UIMobsInterface shows.
		Visible,
		Hidden
	}
}
