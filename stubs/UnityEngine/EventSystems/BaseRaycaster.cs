// Stand-in for UnityEngine.EventSystems.BaseRaycaster: a component that finds objects under the pointer for the
// EventSystem; enabled raycasters are the ones EventSystem.RaycastAll asks.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

		public abstract Camera eventCamera { get; }

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		internal static List<BaseRaycaster> Active()
		{
			raycasters.RemoveAll(r => r == null);
			return raycasters.FindAll(r => r.IsActive());
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!raycasters.Contains(this))
				raycasters.Add(this);
		}

		protected override void OnDisable()
		{
			raycasters.Remove(this);
			base.OnDisable();
		}
	}
}
