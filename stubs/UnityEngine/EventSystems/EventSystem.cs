// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's pointer hub. RaycastAll asks the enabled raycasters
// for what is under a point, front first; Update turns Input's mouse into pointer events as Unity's StandaloneInputModule does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		[NonSerialized] PointerInput pointerInput;

		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!systems.Contains(this))
				systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (current != this)
				return;
			if (pointerInput == null)
				pointerInput = new PointerInput(this);
			pointerInput.Process();
		}

		// Results of a raycaster drawn later (further down the hierarchy) come first; within one raycaster the
		// nearer and later-drawn object comes first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			List<BaseRaycaster> order = BaseRaycaster.Active().OrderBy(m => HierarchyPath(m.transform), Comparer<int[]>.Create(ComparePaths)).ToList();
			foreach (BaseRaycaster module in order)
				module.Raycast(eventData, raycastResults);
			raycastResults.Sort((a, b) =>
			{
				if (a.module != b.module)
					return order.IndexOf(b.module).CompareTo(order.IndexOf(a.module));
				if (a.depth != b.depth)
					return b.depth.CompareTo(a.depth);
				if (a.distance != b.distance)
					return a.distance.CompareTo(b.distance);
				return a.index.CompareTo(b.index);
			});
		}

		// The place of an object in the scene's order: its root's index, then the sibling index at each level.
		static int[] HierarchyPath(Transform t)
		{
			List<int> path = new List<int>();
			for (; t.parent != null; t = t.parent)
				path.Insert(0, t.GetSiblingIndex());
			path.Insert(0, Array.IndexOf(Engine.Roots().ToArray(), t.gameObject));
			return path.ToArray();
		}

		static int ComparePaths(int[] a, int[] b)
		{
			for (int i = 0; i < a.Length && i < b.Length; i++)
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			return a.Length.CompareTo(b.Length);
		}
	}
}
