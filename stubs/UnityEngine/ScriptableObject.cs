// Stand-in for UnityEngine.ScriptableObject: a data object that gets Awake and OnEnable when made.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Makes data objects and calls Awake, then OnEnable; an abstract type throws here, while Unity
	/// returns null.
	/// </summary>
	public class ScriptableObject : Object
	{
		internal void Init()
		{
			Engine.RegisterScriptable(this);
			Engine.Call(this, "Awake");
			Engine.Call(this, "OnEnable");
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Init();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
