// Stand-in for UnityEngine.Rect: 2D axis-aligned rectangle given by position and size.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		private float m_X;
		private float m_Y;
		private float m_Width;
		private float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			m_X = x;
			m_Y = y;
			m_Width = width;
			m_Height = height;
		}

		public Rect(Rect source)
		{
			m_X = source.m_X;
			m_Y = source.m_Y;
			m_Width = source.m_Width;
			m_Height = source.m_Height;
		}

		public float x { get => m_X; set => m_X = value; }
		public float y { get => m_Y; set => m_Y = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }

		public float xMin
		{
			get => m_X;
			set
			{
				float oldMax = xMax;
				m_X = value;
				m_Width = oldMax - m_X;
			}
		}

		public float yMin
		{
			get => m_Y;
			set
			{
				float oldMax = yMax;
				m_Y = value;
				m_Height = oldMax - m_Y;
			}
		}

		public float xMax { get => m_X + m_Width; set => m_Width = value - m_X; }
		public float yMax { get => m_Y + m_Height; set => m_Height = value - m_Y; }

		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 size => new Vector2(m_Width, m_Height);

		public Vector2 center
		{
			get => new Vector2(m_X + m_Width * 0.5f, m_Y + m_Height * 0.5f);
			set
			{
				m_X = value.x - m_Width * 0.5f;
				m_Y = value.y - m_Height * 0.5f;
			}
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		/// <summary>
		/// Unlike Unity's Rect, this stub defines no == or != operator, so two rects are compared
		/// with Equals, which needs all four fields to match exactly.
		/// </summary>
		public bool Equals(Rect other) => m_X.Equals(other.m_X) && m_Y.Equals(other.m_Y) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
		public override bool Equals(object other) => other is Rect && Equals((Rect)other);
		public override int GetHashCode() => HashCode.Combine(m_X, m_Y, m_Width, m_Height);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_Width, m_Height);
		}
	}
}
