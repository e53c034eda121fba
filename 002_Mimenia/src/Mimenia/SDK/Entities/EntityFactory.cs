namespace Mimenia.SDK.Entities
{
	// A workshop that crafts goods from its recipe list (EntityProducer).
	public class EntityFactory : EntityProducer
	{
	}
}
