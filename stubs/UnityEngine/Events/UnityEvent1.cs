// Stand-in for UnityEngine.Events.UnityEvent<T0>: an event with one argument (ScrollRect.onValueChanged).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0)
		{
			// Persistent calls stored on the event run here without arguments, so arg0 never
			// reaches them, unlike Unity's dynamic persistent listeners, which receive it.
			foreach (Delegate d in PrepareInvoke())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
