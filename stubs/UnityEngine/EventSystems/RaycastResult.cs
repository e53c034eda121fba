// Stand-in for UnityEngine.EventSystems.RaycastResult: one object found under the pointer by a raycaster.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module;
		public float distance;
		public int index;
		public int depth;
		public Vector2 screenPosition;
	}
}
