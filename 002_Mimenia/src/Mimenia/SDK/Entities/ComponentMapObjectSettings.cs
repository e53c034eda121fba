/*
 * Settings for the map-object component: object type, footprint size, an optional separate tent
 * height, entrance points and a drag rule chosen by entity category.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentMapObjectSettings : ComponentSettingsBase
	{
		[SettingCategoryGlobal]
		public MapObject.Type ObjectType;

		//Config
		public Vector3 Size;

		[SerializeField]
		private float tentHeight;

		[SerializeField]
		private bool IsUsedTentHeight;

		[SettingCategoryGlobal]
		public bool SpecifyEntrance;

		public Vector3 EntrancePosition = Vector3.zero;
		public Vector3 PreEntrancePosition = Vector3.zero;

		public Vector3 WorldSize
		{
			get
			{
				// For example, Size (2,3,4) with the tent-height flag set and tentHeight 5 gives
				// (2,5,4). With the flag clear it gives (2,3,4).
				return new Vector3(
					Size.x,
					TentHeight,
					Size.z);
			}
		}

		public float TentHeight
		{
			get
			{
				return IsUsedTentHeight ? tentHeight : Size.y;
			}
		}

		public Func<MapObject, EntityData, Pathfinding.GraphNode, bool> GetDragLogic()
		{
			// Data must be an EntityData. Decoration gets IgnoreSafety, and every other category
			// gets null.
			switch (((EntityData)Data).Category)
			{
				case EntityCategory.Decoration:
					return IgnoreSafety;
			}
			return null;
		}

		private static bool IgnoreSafety(MapObject _objectDragging, EntityData _entityDragging, Pathfinding.GraphNode _nodeUnder)
		{
			// Accepts a node that is empty or taken by the dragged object itself.
			return _nodeUnder.mapObject == _objectDragging || _nodeUnder.mapObject == null;
		}
	}
}
