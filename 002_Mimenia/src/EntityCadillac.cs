// The car that brings Elvis to town. Tapping it opens Elvis's quest window: the car holds no
// quest of its own, so the window reads its Driver, the Elvis of the city.
public class EntityCadillac : EntityCitizen
{
	public EntityCitizen Driver
	{
		get { return Controller != null ? Controller.GetEntity<EntityElvis>() : null; }
	}

	protected override bool CanTakeQuest()
	{
		return false;
	}
}
