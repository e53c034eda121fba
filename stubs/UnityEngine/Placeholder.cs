// Blank placeholders for the art, prefabs and scene links that the project does not have: an asset of the asked type
// that is empty, or a prefab (a GameObject outside the scene) carrying the asked component, its serialized
// component and GameObject fields filled with blank placeholders in turn. For an object the host puts in the scene,
// FillScene does what the saved scene did: each empty link to a scene part points at the scene's root object of that
// type, or else at a new child object carrying it; each asset a blank one.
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

		public static void FillScene(Component component)
		{
			FillScene(component, 0);
		}

		static void FillScene(Component component, int depth)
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
					Object value = SceneLink(f.FieldType, f.Name, component.transform, depth);
					if (value != null)
						f.SetValue(component, value);
				}
		}

		static Object SceneLink(Type type, string name, Transform owner, int depth)
		{
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
				return Asset(type, depth);
			bool generic = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour);
			foreach (GameObject root in Engine.Roots())
			{
				Component existing = generic ? null : root.GetComponent(type);
				if (existing != null && existing.transform != owner.root)
					return existing;
			}
			if (type.IsAbstract || type.IsInterface)
				return null;
			GameObject child = new GameObject(name);
			child.SetActive(false);
			child.transform.SetParent(owner, false);
			Object result = child;
			if (type != typeof(GameObject))
			{
				// A part sits in a holder of its own (a badge, a panel), as the game may switch the part's parent.
				GameObject holder = new GameObject(name);
				holder.transform.SetParent(owner, false);
				child.transform.SetParent(holder.transform, false);
				Component c = child.GetComponent(type) ?? child.AddComponent(type);
				FillScene(c, depth + 1);
				result = c;
			}
			child.SetActive(true);
			return result;
		}
	}
}
