// Stand-in for UnityEngine.Camera: perspective and orthographic conversions between screen, viewport and world, and rays.
using System.Linq;

namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Default = 0,
		Perspective = 1,
		Orthographic = 2
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		/// <summary>
		/// Read-only here and always computed from the pixel size, while Unity's Camera.aspect can
		/// also be set.
		/// </summary>
		public float aspect
		{
			get { return (float)pixelWidth / pixelHeight; }
		}

		// Half the view's height at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight(float depth)
		{
			return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
		}

		public Ray ViewportPointToRay(Vector3 p)
		{
			float x = p.x * 2f - 1f, y = p.y * 2f - 1f;
			Transform t = transform;
			if (orthographic)
			{
				Vector3 origin = t.position + t.right * (x * orthographicSize * aspect) + t.up * (y * orthographicSize) + t.forward * nearClipPlane;
				return new Ray(origin, t.forward);
			}
			Vector3 dir = t.rotation * new Vector3(x * HalfHeight(1f) * aspect, y * HalfHeight(1f), 1f);
			return new Ray(t.position + dir * nearClipPlane, dir);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			return ViewportPointToRay(ScreenToViewportPoint(p));
		}

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			float half = HalfHeight(local.z);
			if (half == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (half * aspect) * 0.5f + 0.5f, local.y / half * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 v = WorldToViewportPoint(world);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float x = p.x * 2f - 1f, y = p.y * 2f - 1f, half = HalfHeight(p.z);
			return transform.position + transform.rotation * new Vector3(x * half * aspect, y * half, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(p));
		}

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
		}
	}
}
