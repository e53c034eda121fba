namespace Mimenia.SDK.Entities
{
	// A dwelling: it "produces" rent with its first recipe, started at once when it is idle
	// (EntityProducer.StartJob()).
	public class EntityHouse : EntityProducer
	{
	}
}
