// Instantiate's copy, as Unity makes it: the whole hierarchy with each component's serialized fields,
// references into the original's hierarchy pointing into the copy; fields Unity does not serialize keep their initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (sourceGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
					((ScriptableObject)copy).Init();
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CopyHierarchy(sourceGo, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map, 0);
			clone.name = sourceGo.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null)
			{
				t.parentInternal = parent;
				parent.children.Add(t);
				if (worldSpace)
				{
					t.position = sourceGo.transform.position;
					t.rotation = sourceGo.transform.rotation;
				}
			}
			if (position.HasValue)
				t.position = position.Value;
			if (rotation.HasValue)
				t.rotation = rotation.Value;
			Engine.Adopt(clone);
			if (clone.activeInHierarchy)
				Engine.OnActiveChanged(clone, false);
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			Transform transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
			GameObject copy = new GameObject(source.name, transform, true);
			transform.owner = copy;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.SetActiveSilently(source.activeSelf);
			map[source] = copy;
			foreach (Component c in source.components)
			{
				if (c.destroyed)
					continue;
				Component cc = c == source.transform ? transform : (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyHierarchy(child.gameObject, map);
				childCopy.transform.parentInternal = transform;
				transform.children.Add(childCopy.transform);
			}
			return copy;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			if (f.DeclaringType.Assembly == typeof(Object).Assembly)
				return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		// A new component's serialized fields as Unity's serializer leaves them: a list, array or string that the class
		// leaves null is empty, and a serializable class is an instance of its own, filled the same way.
		internal static void SerializedDefaults(object target, int depth)
		{
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type type = f.FieldType;
					if (!IsSerialized(f) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(type))
						continue;
					if (type == typeof(string))
						f.SetValue(target, "");
					else if (type.IsArray)
						f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(target, Activator.CreateInstance(type));
					else if (depth < 7 && type.IsClass && type.IsSerializable && !type.IsAbstract && !type.IsGenericType && !typeof(Delegate).IsAssignableFrom(type)
						&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						object value = Activator.CreateInstance(type, true);
						SerializedDefaults(value, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f))
						continue;
					object value;
					if (TryCopy(f.GetValue(source), map, depth, out value))
						f.SetValue(target, value);
				}
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return true;
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				if (map.TryGetValue(obj, out mapped))
					copy = mapped;
				return true;
			}
			// Nesting stops after depth 7 here, and SerializedDefaults stops at the same depth,
			// while Unity's serializer goes ten levels deep.
			if (depth > 7)
				return false;
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array target = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item;
					if (TryCopy(source.GetValue(i), map, depth + 1, out item))
						target.SetValue(item, i);
				}
				copy = target;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList target = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object item;
					target.Add(TryCopy(element, map, depth + 1, out item) ? item : null);
				}
				copy = target;
				return true;
			}
			if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
				return true;
			if (!type.IsSerializable || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type))
				return false;
			copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, copy, map, depth + 1);
			return true;
		}
	}
}
