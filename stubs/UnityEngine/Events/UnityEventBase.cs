// Stand-in for UnityEngine.Events.UnityEventBase: the calls the scene stored (m_PersistentCalls), then the runtime
// listeners of an event, called in the order they were added.
// As in Unity they are not serialized (an Instantiate copy starts without them), a listener whose target is a destroyed
// Object is skipped, and a null listener throws when the event is invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] readonly List<Delegate> calls = new List<Delegate>();
		[SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

		protected void AddCall(Delegate call)
		{
			calls.Add(call);
		}

		protected void RemoveCall(Delegate call)
		{
			calls.RemoveAll(d => d != null && d.Target == call.Target && d.Method == call.Method);
		}

		public void RemoveAllListeners()
		{
			calls.Clear();
		}

		// The listeners to call now: a listener added or removed while the event runs takes effect from the next Invoke.
		// The calls the scene stored come first, as Unity invokes them.
		protected IEnumerable<Delegate> PrepareInvoke()
		{
			m_PersistentCalls.Invoke();
			foreach (Delegate d in calls.ToArray())
			{
				if (d == null)
					throw new NullReferenceException("A null listener was added to this UnityEvent.");
				Object target = d.Target as Object;
				if (ReferenceEquals(target, null) || target != null)
					yield return d;
			}
		}
	}
}
