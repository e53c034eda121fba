/*
 * Entity that only fetches its map object data into Map on Init.
 */
namespace Mimenia.SDK.Entities
{
	public class EntityStatic : EntityBase
	{
		public ComponentMapObjectData Map { get; protected set; }

		protected override void Init()
		{
			base.Init();
			Map = GetData<ComponentMapObjectData>();
		}
	}
}
