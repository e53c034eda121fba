using UnityEngine;

namespace Miscellaneous
{
	// Small lookups shared by the windows.
	public static class Utilities
	{
		// The prefab of an entity's model (a quest's customer shown in the quest window), or null.
		public static GameObject EntityPrefab(EntityData _entity)
		{
			return _entity != null ? _entity.prefab : null;
		}
	}
}
