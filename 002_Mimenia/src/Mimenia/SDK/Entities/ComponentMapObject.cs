/*
 * Gives a map entity a configured box size and derives world bounds centred on a position. Every
 * lookup returns null when the entity or its map settings are absent. Unity requires a MapObject
 * and a BoxCollider on the same object.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities {
	[RequireComponent(typeof(MapObject)), RequireComponent(typeof(BoxCollider))]
	public class ComponentMapObject : ComponentBase<ComponentMapObjectSettings, ComponentMapObjectData> {
		public override string NameShort() {
			return "MAP";
		}

		public override string NameFull() {
			return "Map Object";
		}

		public static Vector3? GetSize(EntityData _entity) {
			ComponentMapObjectSettings settings = _entity.GetSettings<ComponentMapObjectSettings>();
			if (settings == null)
				return null;
			return settings.Size;
		}

		public static Vector3? GetSize(EntityBase _entity) {
			if (_entity == null)
				return null;
			return GetSize(_entity.EntityData);
		}

		public static Bounds? GetBounds(EntityData _entity, Vector3 _position) {
			var size = GetSize(_entity);
			if (size != null)
				return new Bounds(_position, size.Value);
			return null;
		}

		public static Bounds? GetBounds(EntityBase _entity) {
			// Centres the box on the entity's current view position.
			return GetBounds(_entity.EntityData, _entity.ViewObjectPosition);
		}
	}
}
