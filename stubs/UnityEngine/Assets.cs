// Stand-ins for UnityEngine's asset types. The art is not here: each is an empty object of its type that keeps what is set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// In this stub GetPixels returns width × height default colours, all zero, unlike Unity,
		/// which returns the texture's actual pixels.
		/// </summary>
		public Color[] GetPixels()
		{
			return new Color[width * height];
		}
	}

	public class RenderTexture : Texture
	{
	}

	public enum SpritePackingMode
	{
		Tight = 0,
		Rectangle = 1
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		public Rect textureRect { get; set; }
		public Vector2 textureRectOffset { get; set; }
		public Vector2 pivot { get; set; }
		public bool packed { get; set; }
		public SpritePackingMode packingMode { get; set; }
		public Vector2[] uv { get; set; } = new Vector2[0];
	}

	public class Material : Object
	{
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}

		public Material()
		{
		}

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			if (propertyName == "_MainTex")
				mainTextureOffset = offset;
			else
				offsets[propertyName] = offset;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
		}

		/// <summary>
		/// Empty in this stub, unlike Unity, which recomputes the normals from the triangles.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		/// <summary>
		/// Also empty here; Unity recomputes the bounds from the vertices.
		/// </summary>
		public void RecalculateBounds()
		{
		}

		public void Optimize()
		{
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			List<Vector2> uvs = new List<Vector2>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
					continue;
				int start = verts.Count;
				foreach (Vector3 v in ci.mesh.vertices)
					verts.Add(ci.transform.MultiplyPoint3x4(v));
				foreach (int t in ci.mesh.triangles)
					tris.Add(start + t);
				uvs.AddRange(ci.mesh.uv);
			}
			vertices = verts.ToArray();
			triangles = tris.ToArray();
			uv = uvs.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
	}

	public class RuntimeAnimatorController : Object
	{
	}
}
