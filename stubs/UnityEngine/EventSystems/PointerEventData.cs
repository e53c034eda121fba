// Stand-in for UnityEngine.EventSystems.PointerEventData: where the pointer is and what it entered, pressed and drags.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Unlike Unity's class, this one lacks button, clickCount and scrollDelta, and hovered is
	/// internal rather than public.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		internal readonly List<GameObject> hovered = new List<GameObject>();

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool eligibleForClick { get; set; }
		public bool dragging { get; set; }

		public Camera pressEventCamera
		{
			get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
		}
	}
}
