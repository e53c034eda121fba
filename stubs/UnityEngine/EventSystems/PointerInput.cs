// The event system's mouse handling (what Unity's StandaloneInputModule does, which the game never sees): each frame
// the object under Input.mousePosition gets enter/exit; a press goes to the first pointer-down handler up its
// hierarchy, the release to the same object with a click when released over it; a move past the drag threshold
// while held begins a drag.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	sealed class PointerInput
	{
		const float DragThreshold = 10f;

		readonly EventSystem eventSystem;
		readonly PointerEventData data;
		readonly List<RaycastResult> results = new List<RaycastResult>();
		bool started;

		internal PointerInput(EventSystem eventSystem)
		{
			this.eventSystem = eventSystem;
			data = new PointerEventData(eventSystem);
		}

		internal void Process()
		{
			Vector2 position = Input.mousePosition;
			data.Reset();
			data.delta = started ? position - data.position : Vector2.zero;
			data.position = position;
			started = true;
			eventSystem.RaycastAll(data, results);
			data.pointerCurrentRaycast = FirstHit(results);
			results.Clear();
			GameObject over = data.pointerCurrentRaycast.gameObject;
			if (Input.GetMouseButtonDown(0))
				Press(over);
			if (Input.GetMouseButtonUp(0))
				Release(over);
			ExitAndEnter(over);
			Drag();
		}

		static RaycastResult FirstHit(List<RaycastResult> hits)
		{
			foreach (RaycastResult r in hits)
				if (r.gameObject != null)
					return r;
			return new RaycastResult();
		}

		void Press(GameObject over)
		{
			data.eligibleForClick = true;
			data.delta = Vector2.zero;
			data.dragging = false;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;
			GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
			if (pressed == null)
				pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			data.pointerPress = pressed;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
		}

		void Release(GameObject over)
		{
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			data.eligibleForClick = false;
			data.pointerPress = null;
			if (data.pointerDrag != null && data.dragging)
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
			data.pointerDrag = null;
		}

		// Exit goes to the objects the pointer left, up to the root shared with the new one; enter to the new ones.
		void ExitAndEnter(GameObject target)
		{
			if (target == null || data.pointerEnter == null)
			{
				foreach (GameObject go in data.hovered.ToArray())
					ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Clear();
				if (target == null)
				{
					data.pointerEnter = null;
					return;
				}
			}
			if (data.pointerEnter == target)
				return;
			Transform common = CommonRoot(data.pointerEnter, target);
			if (data.pointerEnter != null)
				for (Transform t = data.pointerEnter.transform; t != null && t != common; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
					data.hovered.Remove(t.gameObject);
				}
			data.pointerEnter = target;
			for (Transform t = target.transform; t != null && t != common; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				data.hovered.Add(t.gameObject);
			}
		}

		static Transform CommonRoot(GameObject a, GameObject b)
		{
			if (a == null || b == null)
				return null;
			for (Transform t = a.transform; t != null; t = t.parent)
				if (b.transform.IsChildOf(t))
					return t;
			return null;
		}

		// A drag begins once the held pointer is DragThreshold pixels from where it was pressed; from then on the
		// press no longer ends in a click unless the dragged object is the pressed one.
		void Drag()
		{
			if (data.pointerDrag == null || data.delta.sqrMagnitude <= 0f)
				return;
			if (!data.dragging && (data.pressPosition - data.position).sqrMagnitude >= DragThreshold * DragThreshold)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (!data.dragging)
				return;
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}
	}
}
