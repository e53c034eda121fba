// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI and event-system components, whose
// OnEnable/OnDisable the Engine calls by name and subclasses extend.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
