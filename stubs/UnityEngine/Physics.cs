// Stand-ins for UnityEngine's colliders and Physics queries: rays are cast against the boxes of the enabled colliders in the scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public virtual Bounds bounds
		{
			// Only BoxCollider overrides this. Any other collider gets a zero-size box at its
			// transform's position, and the base Raycast below never reports a hit. Unity gives
			// every collider shape its real bounds and lets rays hit it.
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		internal virtual bool Raycast(Ray ray, out float distance)
		{
			distance = 0f;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		// Serialized under Unity's names, so scene data can give them.
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
					min = new Vector3(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y), Mathf.Min(min.z, corner.z));
					max = new Vector3(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y), Mathf.Max(max.z, corner.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		// Slab test in the box's own space; the distance is measured back in world space.
		internal override bool Raycast(Ray ray, out float distance)
		{
			distance = 0f;
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float tMin = float.MinValue, tMax = float.MaxValue;
			for (int axis = 0; axis < 3; axis++)
			{
				float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
				float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
				float half = (axis == 0 ? size.x : axis == 1 ? size.y : size.z) * 0.5f;
				if (Mathf.Abs(da) < 1e-8f)
				{
					if (oa < -half || oa > half)
						return false;
					continue;
				}
				float t1 = (-half - oa) / da, t2 = (half - oa) / da;
				tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
				tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
				if (tMin > tMax)
					return false;
			}
			if (tMax < 0f)
				return false;
			// A ray that starts inside the box hits it at distance 0. Unity's raycasts do not
			// detect a collider that contains the ray's origin.
			distance = Mathf.Max(tMin, 0f);
			return true;
		}
	}

	/// <summary>
	/// This stub only stores the two flags. No physics step moves the body or applies gravity, as
	/// Unity's Rigidbody would.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
		{
			foreach (GameObject go in Engine.AllGameObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					float d;
					if (c.enabled && c.Raycast(ray, out d) && d <= maxDistance)
						yield return new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
				}
			}
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = Hits(ray, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Hits(ray, maxDistance, layerMask).ToArray();
		}
	}
}
