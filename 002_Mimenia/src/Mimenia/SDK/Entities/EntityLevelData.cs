/*
 * Serializable holder for the prefab of one entity level.
 */
using System;

namespace Mimenia.SDK.Entities {

	[Serializable]
	public class EntityLevelData {
		public EntityBase entityLevelPrefab;
	}
}
