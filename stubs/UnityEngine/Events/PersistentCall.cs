// Stand-in for UnityEngine.Events.PersistentCall: one call the scene stored on an event (its target object, the
// target's type name and a method without arguments), invoked by the event after its runtime listeners are added.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] Object m_Target;
		[SerializeField] string m_TargetAssemblyTypeName;
		[SerializeField] string m_MethodName;

		public void Invoke()
		{
			object target = m_Target;
			string typeName = m_TargetAssemblyTypeName != null ? m_TargetAssemblyTypeName.Split(',')[0].Trim() : null;
			Component component = m_Target as Component;
			if (component != null && typeName != null)
			{
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
				target = type != null ? component.GetComponent(type) : null;
			}
			if (target == null || (target is Object && (Object)target == null))
				return;
			MethodInfo method = target.GetType().GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (method == null)
				throw new MissingMethodException(target.GetType().Name, m_MethodName);
			method.Invoke(target, null);
		}
	}
}
