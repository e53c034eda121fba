// The girl who walks the town with her cat (GirlSpawner). While her cat has run away she is
// BROKEN, and she neither greets nor takes quests.
public class EntityGirl : EntityCitizen
{
	protected override bool CanTakeQuest()
	{
		return CurrentEntityState != Mimenia.SDK.Entities.EntityState.BROKEN && base.CanTakeQuest();
	}
}
