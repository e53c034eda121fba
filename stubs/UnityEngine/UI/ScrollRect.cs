// Stand-in for UnityEngine.UI.ScrollRect: dragging moves its content inside its own rectangle (the view) along the
// enabled axes, kept within the view's edges; with inertia the content glides on after the drag and slows down.
// Whenever the content's place changes, onValueChanged gets the normalized position (0 to 1 on each axis).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// The content is kept inside the view at every step, as with Unity's Clamped movement type.
	/// Unity's default is Elastic, which lets the content overshoot and spring back. No
	/// IScrollHandler is implemented, so the mouse wheel does not scroll the content, and there are
	/// no scrollbars.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		const float DecelerationRate = 0.135f;

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[NonSerialized] bool dragging;
		[NonSerialized] Vector2 velocity;
		[NonSerialized] Vector2 pointerStart;
		[NonSerialized] Vector2 contentStart;
		[NonSerialized] bool hasPrevious;
		[NonSerialized] Vector2 previousPosition;
		[NonSerialized] Rect previousContent;
		[NonSerialized] Rect previousView;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public bool horizontal
		{
			get { return m_Horizontal; }
			set { m_Horizontal = value; }
		}

		public bool vertical
		{
			get { return m_Vertical; }
			set { m_Vertical = value; }
		}

		public bool inertia
		{
			get { return m_Inertia; }
			set { m_Inertia = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		// 0 when the content's left (bottom) edge is at the view's, 1 when its right (top) edge is.
		public Vector2 normalizedPosition
		{
			// This property is read-only here. Unity's normalizedPosition can also be set to move
			// the content, and Unity adds separate horizontalNormalizedPosition and
			// verticalNormalizedPosition properties.
			get
			{
				RectTransform view = transform as RectTransform;
				if (view == null || m_Content == null)
					return Vector2.zero;
				Rect v = view.rect;
				Rect c = ContentBounds(view);
				return new Vector2(Normalized(v.xMin, v.width, c.xMin, c.width), Normalized(v.yMin, v.height, c.yMin, c.height));
			}
		}

		static float Normalized(float viewMin, float viewSize, float contentMin, float contentSize)
		{
			if (contentSize - viewSize <= 0.0001f)
				return viewMin > contentMin + 0.0001f ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		// The content's rectangle in the view's space, widened to the view's size around the content's pivot when smaller.
		Rect ContentBounds(RectTransform view)
		{
			Rect r = m_Content.rect;
			Vector3 a = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
			Vector3 b = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
			float xMin = Mathf.Min(a.x, b.x), yMin = Mathf.Min(a.y, b.y);
			float width = Mathf.Abs(b.x - a.x), height = Mathf.Abs(b.y - a.y);
			Rect v = view.rect;
			if (v.width > width)
			{
				xMin -= (v.width - width) * m_Content.pivot.x;
				width = v.width;
			}
			if (v.height > height)
			{
				yMin -= (v.height - height) * m_Content.pivot.y;
				height = v.height;
			}
			return new Rect(xMin, yMin, width, height);
		}

		// How far the content, moved by delta, must shift back to keep the view covered.
		Vector2 Offset(Rect view, Rect c, Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_Horizontal)
				offset.x = AxisOffset(view.xMin, view.xMax, c.xMin + delta.x, c.xMax + delta.x);
			if (m_Vertical)
				offset.y = AxisOffset(view.yMin, view.yMax, c.yMin + delta.y, c.yMax + delta.y);
			return offset;
		}

		static float AxisOffset(float viewMin, float viewMax, float contentMin, float contentMax)
		{
			if (viewMin - contentMin < -0.001f)
				return viewMin - contentMin;
			if (viewMax - contentMax > 0.001f)
				return viewMax - contentMax;
			return 0f;
		}

		void SetContentPosition(Vector2 position)
		{
			Vector2 now = m_Content.anchoredPosition;
			if (!m_Horizontal)
				position.x = now.x;
			if (!m_Vertical)
				position.y = now.y;
			if (position != now)
				m_Content.anchoredPosition = position;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			RectTransform view = transform as RectTransform;
			Vector2 local;
			// Any pointer button starts a drag here. Unity's ScrollRect ignores drags that do not
			// use the left button.
			if (!IsActive() || m_Content == null || view == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position, eventData.pressEventCamera, out local))
				return;
			velocity = Vector2.zero;
			pointerStart = local;
			contentStart = m_Content.anchoredPosition;
			dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			RectTransform view = transform as RectTransform;
			Vector2 local;
			if (!dragging || !IsActive() || m_Content == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position, eventData.pressEventCamera, out local))
				return;
			Vector2 position = contentStart + (local - pointerStart);
			position += Offset(view.rect, ContentBounds(view), position - m_Content.anchoredPosition);
			SetContentPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
		}

		void LateUpdate()
		{
			RectTransform view = transform as RectTransform;
			if (m_Content == null || view == null)
				return;
			float dt = Time.unscaledDeltaTime;
			Rect v = view.rect;
			Rect c = ContentBounds(view);
			if (!dragging && (Offset(v, c, Vector2.zero) != Vector2.zero || velocity != Vector2.zero))
			{
				Vector2 position = m_Content.anchoredPosition;
				if (m_Inertia)
				{
					float keep = Mathf.Pow(DecelerationRate, dt);
					velocity = new Vector2(Mathf.Abs(velocity.x * keep) < 1f ? 0f : velocity.x * keep, Mathf.Abs(velocity.y * keep) < 1f ? 0f : velocity.y * keep);
					position += velocity * dt;
				}
				else
					velocity = Vector2.zero;
				position += Offset(v, c, position - m_Content.anchoredPosition);
				SetContentPosition(position);
			}
			if (dragging && m_Inertia && dt > 0f && hasPrevious)
				velocity = Vector3.Lerp(velocity, (m_Content.anchoredPosition - previousPosition) / dt, dt * 10f);
			c = ContentBounds(view);
			if (hasPrevious && m_Content.anchoredPosition == previousPosition && c.Equals(previousContent) && v.Equals(previousView))
				return;
			bool first = !hasPrevious;
			hasPrevious = true;
			previousPosition = m_Content.anchoredPosition;
			previousContent = c;
			previousView = v;
			if (!first)
				m_OnValueChanged.Invoke(normalizedPosition);
		}
	}
}
