// Stand-in for UnityEngine.Events.PersistentCallGroup: the calls the scene stored on an event, in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class PersistentCallGroup
	{
		[SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

		public void Invoke()
		{
			foreach (PersistentCall call in m_Calls)
				call.Invoke();
		}
	}
}
