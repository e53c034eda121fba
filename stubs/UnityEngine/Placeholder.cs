// Blank placeholders for the art, prefabs and scene links that the project does not have. An asset (sprite, texture,
// material...) is an empty one of its type. A prefab is a GameObject outside the scene carrying the asked component,
// whose serialized links to parts are filled as a saved prefab holds them: each part is a child object of its own,
// in a holder of its own, filled in turn; a linked prefab is an asset of its own. FillScene does the same for an
// object the host puts in the scene, where a link to a scene manager points at the scene's root object of that type.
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
				Fill(c, depth + 1, false);
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return ScriptableObject.CreateInstance(type);
			if (type == typeof(Texture2D))
				return new Texture2D(1, 1);
			if (type == typeof(Sprite))
				return new Sprite { texture = new Texture2D(1, 1), rect = new Rect(0f, 0f, 1f, 1f), textureRect = new Rect(0f, 0f, 1f, 1f) };
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
				return null;
			return (Object)Activator.CreateInstance(type);
		}

		// Fills the empty serialized links of a prefab's component with placeholder parts.
		public static void Fill(Component component)
		{
			Fill(component, 0, false);
		}

		// Fills the empty serialized links of a scene object's component with placeholder parts.
		public static void FillScene(Component component)
		{
			Fill(component, 0, true);
		}

		static void Fill(Component component, int depth, bool inScene)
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
					Object value = Part(f.FieldType, f.Name, component.transform, depth, inScene);
					if (value != null)
						f.SetValue(component, value);
				}
		}

		static Object Part(Type type, string name, Transform owner, int depth, bool inScene)
		{
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
				return Asset(type, depth);
			bool generic = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour);
			if (inScene && !generic)
				foreach (GameObject root in Engine.Roots())
				{
					Component existing = root.GetComponent(type);
					if (existing != null && existing.transform != owner.root)
						return existing;
				}
			if (type.IsAbstract || type.IsInterface)
				return null;
			// A prefab (a link so named, such as a list's row) is an asset, as in Unity: made outside the scene, not
			// a child of its owner, which may clear its children.
			bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			GameObject child = NewChild(name, owner, inScene && !prefab, !prefab);
			child.SetActive(false);
			Object result = child;
			if (type != typeof(GameObject))
			{
				// A part sits in a holder of its own (a badge, a panel), as the game may switch the part's parent.
				if (!prefab)
					child.transform.SetParent(NewChild(name, owner, inScene, true).transform, false);
				Component c = child.GetComponent(type) ?? child.AddComponent(type);
				// The layout that would give it a place and a size is not here: it takes up no room on the screen.
				if (c.transform is RectTransform)
					((RectTransform)c.transform).sizeDelta = Vector2.zero;
				Fill(c, depth + 1, inScene && !prefab);
				result = c;
			}
			child.SetActive(true);
			return result;
		}

		// A child of a UI object is a UI object too, with a RectTransform (and so is a prefab it links, left unparented).
		static GameObject NewChild(string name, Transform parent, bool inScene, bool parented)
		{
			Type transform = parent is RectTransform ? typeof(RectTransform) : typeof(Transform);
			GameObject child = inScene ? new GameObject(name, transform) : new GameObject(name, true, transform);
			if (parented)
				child.transform.SetParent(parent, false);
			return child;
		}
	}
}
