// Stand-ins for UnityEngine's renderer components. Nothing is drawn: they keep what the game sets and reads back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField]
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Here this is a plain flag that stays true unless the game sets it. Unity's isVisible is
		/// read-only and is worked out from the cameras.
		/// </summary>
		public bool isVisible { get; set; } = true;
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new[] { value }; }
		}

		/// <summary>
		/// Unlike Unity, this getter does not copy the shared material. It creates a new Material
		/// only when there is none, so changes made through it also change sharedMaterial.
		/// </summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null)
					m_Materials = new[] { new Material() };
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { return m_Materials; }
			set { m_Materials = value; }
		}

	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		readonly List<Vector3> positions = new List<Vector3>();

		public int positionCount
		{
			get { return positions.Count; }
			set
			{
				while (positions.Count < value)
					positions.Add(Vector3.zero);
				if (positions.Count > value)
					positions.RemoveRange(value, positions.Count - value);
			}
		}

		[System.Obsolete("Use positionCount instead.")]
		public void SetVertexCount(int count)
		{
			positionCount = count;
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return positions[index];
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
