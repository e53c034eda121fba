using System;

namespace Mimenia.SDK.Entities
{
	// Litter or a lost thing lying on the map. Collecting it takes it off the map and lets the
	// ToolsDropper drop its garbage loot (OnCollect; the flag forces the drop).
	public class EntityCollectable : EntityBase
	{
		public static event Action<EntityCollectable, bool> OnCollect;

		public void Collect(bool _forced = false)
		{
			OnCollect.Execute(this, _forced);
			Destroy();
		}
	}
}
