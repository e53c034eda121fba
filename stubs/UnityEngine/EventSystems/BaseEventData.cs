// Stand-in for UnityEngine.EventSystems.BaseEventData: the data an event carries, which a handler may mark as used.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}

		public virtual void Reset()
		{
			used = false;
		}
	}
}
