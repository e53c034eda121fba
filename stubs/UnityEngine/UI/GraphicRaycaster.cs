// Stand-in for UnityEngine.UI.GraphicRaycaster: on a Canvas, finds the Graphics under a screen point. A Graphic is hit
// when it is active and enabled, a raycast target, faces the viewer, no CanvasGroup above it stops the pointer, and its
// rectangle contains the point (on an overlay canvas one screen pixel is one world unit; otherwise seen through the
// canvas's camera). Later in the hierarchy is drawn on top and comes first. A nested Canvas with a raycaster of its own
// is left to that raycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		Canvas canvas
		{
			get { return GetComponent<Canvas>(); }
		}

		public override Camera eventCamera
		{
			get
			{
				Canvas c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
					return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas c = canvas;
			if (c == null || !c.isActiveAndEnabled)
				return;
			Camera cam = eventCamera;
			Vector3 viewDirection = cam == null ? Vector3.forward : cam.transform.forward;
			List<Graphic> drawn = new List<Graphic>();
			Collect(transform, drawn);
			for (int depth = drawn.Count - 1; depth >= 0; depth--)
			{
				Graphic g = drawn[depth];
				if (!g.raycastTarget || !g.isActiveAndEnabled || !Contains(g.rectTransform, eventData.position, cam) || !ReachesPointer(g.transform))
					continue;
				Vector3 facing = g.transform.forward;
				if (Vector3.Dot(viewDirection, facing) <= 0f)
					continue;
				float distance = 0f;
				if (cam != null)
				{
					Ray ray = cam.ScreenPointToRay(eventData.position);
					distance = Vector3.Dot(facing, g.transform.position - ray.origin) / Vector3.Dot(facing, ray.direction);
					if (distance < 0f)
						continue;
				}
				resultAppendList.Add(new RaycastResult
				{
					gameObject = g.gameObject,
					module = this,
					distance = distance,
					screenPosition = eventData.position,
					index = resultAppendList.Count,
					depth = depth
				});
			}
		}

		// The Graphics below t in drawing order (the hierarchy's depth-first order); the canvas itself is active here.
		void Collect(Transform t, List<Graphic> drawn)
		{
			if (t != transform)
			{
				if (!t.gameObject.activeSelf)
					return;
				GraphicRaycaster own = t.GetComponent<GraphicRaycaster>();
				if (own != null && own.IsActive())
					return;
			}
			Graphic g = t.GetComponent<Graphic>();
			if (g != null)
				drawn.Add(g);
			for (int i = 0; i < t.childCount; i++)
				Collect(t.GetChild(i), drawn);
		}

		static bool Contains(RectTransform rt, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return rt != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPoint, cam, out local) && rt.rect.Contains(local);
		}

		static bool ReachesPointer(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
					if (!group.blocksRaycasts)
						return false;
			return true;
		}
	}
}
