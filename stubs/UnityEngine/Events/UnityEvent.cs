// Stand-in for UnityEngine.Events.UnityEvent: an event without arguments (Button.onClick).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveCall(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in PrepareInvoke())
				((UnityAction)d)();
		}
	}
}
