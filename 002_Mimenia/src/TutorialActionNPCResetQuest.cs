/*
 * Clears the quest of every citizen among the owner's targets by giving it a null quest, skipping
 * other entities, then completes.
 */
using Mimenia.SDK;

/// <summary>
/// Сбрасывает любое задание у жителя.
/// </summary>
public class TutorialActionNPCResetQuest : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/NPCResetQuest";

	protected override void Begin()
	{
		foreach (var target in Owner.Targets)
		{
			EntityCitizen entityCitizen = target as EntityCitizen;
			if (entityCitizen == null) continue;
			entityCitizen.GiveQuest(null);
		}
		Complete();
	}
}
