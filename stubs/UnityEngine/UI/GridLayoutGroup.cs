// Stand-in for UnityEngine.UI.GridLayoutGroup: before the frame is drawn (LateUpdate) it places its active children
// in cells of cellSize, from the upper left, filling rows (startAxis Horizontal) or columns (Vertical) as far as its
// own rectangle allows, and sizes each child to the cell. No padding, upper-left alignment, flexible cell count.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class GridLayoutGroup : UIBehaviour
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] Axis m_StartAxis = Axis.Horizontal;

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { m_CellSize = value; }
		}

		public Vector2 spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; }
		}

		public Axis startAxis
		{
			get { return m_StartAxis; }
			set { m_StartAxis = value; }
		}

		void LateUpdate()
		{
			RectTransform self = transform as RectTransform;
			if (self == null)
				return;
			List<RectTransform> cells = new List<RectTransform>();
			for (int i = 0; i < transform.childCount; i++)
			{
				RectTransform child = transform.GetChild(i) as RectTransform;
				if (child != null && child.gameObject.activeSelf)
					cells.Add(child);
			}
			if (cells.Count == 0)
				return;
			Rect area = self.rect;
			int across = Fit(area.width, m_CellSize.x, m_Spacing.x);
			int down = Fit(area.height, m_CellSize.y, m_Spacing.y);
			int perLine = m_StartAxis == Axis.Horizontal ? across : down;
			for (int i = 0; i < cells.Count; i++)
			{
				int column = m_StartAxis == Axis.Horizontal ? i % perLine : i / perLine;
				int row = m_StartAxis == Axis.Horizontal ? i / perLine : i % perLine;
				RectTransform cell = cells[i];
				Vector3 place = new Vector3(
					area.xMin + column * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * cell.pivot.x,
					area.yMax - row * (m_CellSize.y + m_Spacing.y) - m_CellSize.y * (1f - cell.pivot.y),
					cell.localPosition.z);
				if (cell.localPosition != place)
					cell.localPosition = place;
				if (cell.sizeDelta != m_CellSize)
					cell.sizeDelta = m_CellSize;
			}
		}

		static int Fit(float length, float cell, float gap)
		{
			if (cell + gap <= 0f)
				return int.MaxValue;
			return Mathf.Max(1, Mathf.FloorToInt((length + gap + 0.001f) / (cell + gap)));
		}
	}
}
