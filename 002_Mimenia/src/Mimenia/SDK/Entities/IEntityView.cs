/*
 * A view that Init binds to its entity and that entity's data.
 */
namespace Mimenia.SDK.Entities
{
	public interface IEntityView
	{
		void Init(EntityBase _base, EntityData _data);
	}
}
