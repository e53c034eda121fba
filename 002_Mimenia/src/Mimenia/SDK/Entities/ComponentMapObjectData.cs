/*
 * Map data for one entity. It binds to the MapObject on the entity's view, which RequireComponent
 * ensures when the view is enabled, and pushes node-availability logic, clickability and
 * draggability to it. Values set while no view exists are only stored, and OnViewEnable applies
 * them. Clickability is resolved from votes keyed by blocker object, each with a priority.
 * Selection moves the camera and highlights the object, then offers the click to OnSelectFirst
 * listeners, falling back to OnSelectSecond if none handled it. Only a custom map size is
 * serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(MapObject))]
	public class ComponentMapObjectData : ComponentDataBase<ComponentMapObject, ComponentMapObjectSettings>
	{
		private class ClickableInfo
		{
			public readonly bool IsClickable;
			public readonly byte Priority;

			public ClickableInfo(bool _isClickable, byte _priorty)
			{
				IsClickable = _isClickable;
				Priority = _priorty;
			}
		}

		public MapObject.Type ObjectType;
		public Vector3? CustomMapSize;
		public MapObject mapObject { get; private set; }
		public Vector3 MapSize
		{
			// When no custom size is set, the size from Settings is used.
			get { return CustomMapSize ?? Settings.Size; }
			set
			{
				// A size equal to Settings.Size is stored as null, so Serialize writes nothing for
				// it.
				CustomMapSize = Settings.Size == value ? (Vector3?) null : value;
			}
		}

		public Func<MapObject, EntityData, Pathfinding.GraphNode, bool> IsNodeAvailable
		{
			get { return isNodeAvailable; }
			set
			{
				isNodeAvailable = value;
				// Without a view this finds null, and the delegate is only stored until
				// OnViewEnable.
				mapObject = this.GetComponent<MapObject>();
				if (mapObject != null)
				{
					mapObject.NodeIsAvailable = value;
				}
			}
		}

		private Func<MapObject, EntityData, Pathfinding.GraphNode, bool> isNodeAvailable;

		public bool IsDynamic;
		public bool IsClickable { get; private set; }
		public bool AllowOtherPlayerClicks;

		Dictionary<UnityEngine.Object, ClickableInfo> clickableMap;

		private void IsClickableUpdate()
		{
			if (clickableMap == null)
			{
				IsClickable = true;
			}
			else
			{
				// The highest priority wins, and ties go to the later entry in enumeration because
				// of >=. For example, blockers (false, 5) and (true, 7) give true. With no
				// blockers the result is true.
				IsClickable = true;
				byte currPriority = 0;
				foreach (var info in clickableMap.Values)
				{
					if (info.Priority >= currPriority)
					{
						currPriority = info.Priority;
						IsClickable = info.IsClickable;
					}
				}
			}

			if (mapObject != null)
				mapObject.IsClickable = IsClickable;
		}

		public void IsClickableSet(UnityEngine.Object _blocker, bool _isClickable, byte _priorty = 5)
		{
			//Lazy allocation
			if (clickableMap == null)
				clickableMap = new Dictionary<UnityEngine.Object, ClickableInfo>();

			// Each blocker object is a key, so IsClickableReset with the same object withdraws its
			// vote.
			clickableMap.Replace(_blocker, new ClickableInfo(_isClickable, _priorty));
			IsClickableUpdate();
		}

		public void IsClickableReset(UnityEngine.Object _blocker)
		{
			if (clickableMap == null)
				return;
			clickableMap.Remove(_blocker);
			if (clickableMap.Count == 0)
				clickableMap = null; //Lazy allocation
			IsClickableUpdate();
		}

		private bool isDraggable = true;
		public bool IsDraggable
		{
			get { return isDraggable; }
			set
			{
				isDraggable = value;
				IsDraggableUpdate();
			}
		}

		private void IsDraggableUpdate()
		{
			if (mapObject != null)
				mapObject.Draggable = IsDraggable;
		}

		public event Func<bool, bool> OnSelectFirst;

		public event Action<bool> OnSelectSecond;


		protected override void OnInit()
		{
			base.OnInit();
			IsClickable = true;
			ObjectType = Settings.ObjectType;
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);

			// base.OnViewEnable has already added MapObject through RequireComponent if it was
			// missing.
			mapObject = this.GetComponent<MapObject>();
			mapObject.data = this;
			// A delegate set earlier through IsNodeAvailable takes precedence over the category
			// drag rule from Settings, which may be null.
			mapObject.NodeIsAvailable = IsNodeAvailable == null ? Settings.GetDragLogic() : IsNodeAvailable;
			mapObject.Init();
			IsDraggableUpdate();
			IsClickableUpdate();
		}

		public void OnObjectSelect()
		{
			if (!IsDynamic)
			{
				GameCamera.instance.Show(mapObject.transform.position);
			}
			else
			{
				GameCamera.instance.Follow(mapObject.transform);
			}

			Pump();

			Map.instance.SelectMapObject(mapObject);

			SelectionHighlight.instance.ShowHighlight(mapObject, IsDynamic);

			bool isMine = Entity.Player.IsCurrent();
			// The camera move and the highlight still happen for another player's objects. Only
			// the listeners are skipped.
			if (!isMine && !AllowOtherPlayerClicks)
				return; //There is no handling for selecting other player objects

			var processed = false;
			//Нас не волнуют результаты с OnSelectSecond, 
			//так как ани никак не влияют на нашу симуляцию
			if (OnSelectFirst != null)
			{
				// Each listener is invoked separately and the results are OR-ed, because a single
				// multicast call would return only the last result. For example, results false and
				// true mean processed is true, and OnSelectSecond is skipped.
				foreach (var eachListener in OnSelectFirst.GetInvocationList())
				{
					processed |= (bool) eachListener.DynamicInvoke(isMine);
				}
			}
			if (!processed)
			{
				if (OnSelectSecond != null)
				{
					OnSelectSecond(isMine);
				}
			}
		}

		public void Pump()
		{
			// Unity's bool conversion is false for both null and destroyed objects.
			if (mapObject)
				mapObject.Pump();
		}

		public void StartDisney(GameObject obj)
		{
			if (mapObject)
				mapObject.StartDisney(obj);
		}

		public void StopDisney(GameObject obj)
		{
			if (mapObject)
				mapObject.StopDisney(obj);
		}

		public void StartDisney()
		{
			if (mapObject)
				mapObject.StartDisney();
		}

		public void StopDisney()
		{
			if (mapObject)
				mapObject.StopDisney();
		}

		public override JsonObject Serialize()
		{
			// With no custom size, null is returned, and Deserialize ignores null, so the default
			// size stays. Missing keys read back as 0.
			if (CustomMapSize == null)
				return null;
			var data = new JsonObject();
			data["x"] = CustomMapSize.Value.x;
			data["y"] = CustomMapSize.Value.y;
			data["z"] = CustomMapSize.Value.z;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			if (_data == null)
				return;
			CustomMapSize = new Vector3(JSONHelper.Get(_data, "x", 0f), JSONHelper.Get(_data, "y", 0f), JSONHelper.Get(_data, "z", 0f));
		}
	}
}
