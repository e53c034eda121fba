// Blank placeholders for the art, prefabs and scene links that the project does not have: an asset of the asked type
// that is empty, or a prefab (a GameObject outside the scene) carrying the asked component, its serialized
// component and GameObject fields filled with blank placeholders in turn.
using System;
using System.Reflection;

namespace UnityEngine
{
	public static class Placeholder
	{
		const int MaxDepth = 3;

		public static Object Asset(Type type)
		{
			return Asset(type, 0);
		}

		static Object Asset(Type type, int depth)
		{
			if (type == typeof(GameObject))
				return new GameObject("Placeholder", true, typeof(Transform));
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(type.Name, true, typeof(RectTransform).IsAssignableFrom(type) ? type : typeof(Transform));
				Component c = go.GetComponent(type) ?? go.AddComponent(type);
				Fill(c, depth + 1);
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return ScriptableObject.CreateInstance(type);
			if (type == typeof(Texture2D))
				return new Texture2D(1, 1);
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
				return null;
			return (Object)Activator.CreateInstance(type);
		}

		// Fills the empty serialized component, GameObject and asset fields of a component with placeholders.
		public static void Fill(Component component)
		{
			Fill(component, 0);
		}

		static void Fill(Component component, int depth)
		{
			if (depth > MaxDepth)
				return;
			for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						continue;
					if (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(component) != null)
						continue;
					Object value = Asset(f.FieldType, depth);
					if (value != null)
						f.SetValue(component, value);
				}
		}
	}
}
