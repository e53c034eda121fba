// Stand-in for UnityEngine.EventSystems.ExecuteEvents: delivers an event to the components of a GameObject that
// implement the handler interface (active and enabled ones), or to the first such object up the hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		static readonly EventFunction<IPointerEnterHandler> s_PointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		static readonly EventFunction<IPointerExitHandler> s_PointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		static readonly EventFunction<IDragHandler> s_DragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		static readonly EventFunction<IEndDragHandler> s_EndDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler
		{
			get { return s_PointerEnterHandler; }
		}

		public static EventFunction<IPointerExitHandler> pointerExitHandler
		{
			get { return s_PointerExitHandler; }
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler
		{
			get { return s_PointerDownHandler; }
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler
		{
			get { return s_PointerUpHandler; }
		}

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return s_PointerClickHandler; }
		}

		public static EventFunction<IBeginDragHandler> beginDragHandler
		{
			get { return s_BeginDragHandler; }
		}

		public static EventFunction<IDragHandler> dragHandler
		{
			get { return s_DragHandler; }
		}

		public static EventFunction<IEndDragHandler> endDragHandler
		{
			get { return s_EndDragHandler; }
		}

		// The handlers on the object itself: components implementing T, Behaviours only when active and enabled.
		static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			List<T> found = new List<T>();
			if (target == null || !target.activeInHierarchy)
				return found;
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T))
					continue;
				Behaviour b = c as Behaviour;
				if (b == null || b.isActiveAndEnabled)
					found.Add((T)(object)c);
			}
			return found;
		}

		// Calls the function on every handler of the target; an exception in one is logged and the others still run.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		// Executes on the first object from root upwards that has a handler, and returns it.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction))
					return t.gameObject;
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return Handlers<T>(go).Count > 0;
		}

		// The first object from root upwards that can handle the event.
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			return null;
		}
	}
}
