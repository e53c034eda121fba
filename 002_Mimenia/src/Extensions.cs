using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Mimenia.SDK.Extensions;

// The game's general helpers. Global, so every file reaches the extension methods whatever it
// imports; a few are also called statically (Extensions.MouseRay, Extensions.Execute, ...).
// Global classes are searched before imported namespaces, so where a name matches a System.Linq
// method these are the ones bound; they keep Linq's results but give the default instead of
// throwing on an empty sequence.
public static partial class Extensions
{
	// Delegates: null-safe invoke, for events with no subscribers and callbacks left null.

	public static void Execute(this Action _action)
	{
		if (_action != null) _action();
	}

	public static void Execute<T>(this Action<T> _action, T _arg)
	{
		if (_action != null) _action(_arg);
	}

	public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _arg1, T2 _arg2)
	{
		if (_action != null) _action(_arg1, _arg2);
	}

	// Dictionaries. A null dictionary or key reads as missing.

	public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _default = default(TValue))
	{
		TValue value;
		if (_dictionary == null || _key == null || !_dictionary.TryGetValue(_key, out value)) return _default;
		return value;
	}

	// Adds a new value under the key when there is none, and returns the stored one.
	public static TValue GetOrNew<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key) where TValue : new()
	{
		TValue value;
		if (!_dictionary.TryGetValue(_key, out value))
		{
			value = new TValue();
			_dictionary.Add(_key, value);
		}
		return value;
	}

	// Sets the value, adding the key if it is missing.
	public static void Replace<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _value)
	{
		_dictionary[_key] = _value;
	}

	// Conversions: the value itself when it is a T, else a JSON-style conversion (numbers, enums,
	// numeric strings), else the default.
	public static T Cast<T>(this object _value, T _default = default(T))
	{
		return Mimenia.SDK.JSONHelper.ConvertTo(_value, _default);
	}

	public static T GetStaticFieldValue<T>(this Type _type, string _name, BindingFlags _flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
	{
		if (_type == null || _name == null) return default(T);
		FieldInfo field = _type.GetField(_name, _flags | BindingFlags.Static);
		if (field == null) return default(T);
		object value = field.GetValue(null);
		return value is T ? (T)value : default(T);
	}

	public static bool CheckFlag<T>(this T _value, T _flag) where T : struct, Enum
	{
		return _value.HasFlag(_flag);
	}

	// Text.

	public static string Localize(this string _key)
	{
		return Language.Get(_key);
	}

	// The text with its first letter in upper case.
	public static string CapitalLocalize(this string _key)
	{
		string text = Language.Get(_key);
		if (string.IsNullOrEmpty(text) || char.IsUpper(text[0])) return text;
		return char.ToUpperInvariant(text[0]) + text.Substring(1);
	}

	// Lists and arrays. A null collection counts as empty.

	public static bool IsInRange(this ICollection _collection, int _index)
	{
		return _collection != null && _index >= 0 && _index < _collection.Count;
	}

	public static int CountSafe(this ICollection _collection)
	{
		return _collection != null ? _collection.Count : 0;
	}

	public static T Get<T>(this IList<T> _list, int _index, T _default = default(T))
	{
		return _list != null && _index >= 0 && _index < _list.Count ? _list[_index] : _default;
	}

	public static T GetRandom<T>(this IList<T> _list, T _default = default(T))
	{
		if (_list == null || _list.Count == 0) return _default;
		return _list[UnityEngine.Random.Range(0, _list.Count)];
	}

	// Adds the item unless the list already holds it; true when added.
	public static bool AddOnce<T>(this List<T> _list, T _item)
	{
		if (_list.Contains(_item)) return false;
		_list.Add(_item);
		return true;
	}

	public static T First<T>(this IEnumerable<T> _source, T _default = default(T))
	{
		if (_source == null) return _default;
		foreach (T item in _source) return item;
		return _default;
	}

	// The element no other beats: _better(a, b) is true when a is to be taken over b.
	public static T First<T>(this IEnumerable<T> _source, Func<T, T, bool> _better, T _default = default(T))
	{
		if (_source == null) return _default;
		bool found = false;
		T best = _default;
		foreach (T item in _source)
		{
			if (!found || _better(item, best))
			{
				best = item;
				found = true;
			}
		}
		return best;
	}

	public static T Last<T>(this IEnumerable<T> _source, T _default = default(T))
	{
		if (_source == null) return _default;
		IList<T> list = _source as IList<T>;
		if (list != null) return list.Count > 0 ? list[list.Count - 1] : _default;
		T last = _default;
		foreach (T item in _source) last = item;
		return last;
	}

	public static int IndexOf<T>(this T[] _array, T _item)
	{
		return _array != null ? Array.IndexOf(_array, _item) : -1;
	}

	public static bool Contains<T>(this IEnumerable<T> _source, T _item)
	{
		if (_source == null) return false;
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		foreach (T item in _source)
			if (comparer.Equals(item, _item)) return true;
		return false;
	}

	public static bool Contains<T>(this IEnumerable<T> _source, Func<T, bool> _match)
	{
		if (_source == null) return false;
		foreach (T item in _source)
			if (_match(item)) return true;
		return false;
	}

	public static T[] ToArray<T>(this IEnumerable<T> _source)
	{
		return new List<T>(_source).ToArray();
	}

	public static List<T> ToList<T>(this IEnumerable<T> _source)
	{
		return new List<T>(_source);
	}

	// Vectors.

	public static Vector3 SetY(this Vector3 _vector, float _y)
	{
		_vector.y = _y;
		return _vector;
	}

	public static Vector2 xz(this Vector3 _vector)
	{
		return new Vector2(_vector.x, _vector.z);
	}

	public static Vector3 Abs(this Vector3 _vector)
	{
		return new Vector3(Mathf.Abs(_vector.x), Mathf.Abs(_vector.y), Mathf.Abs(_vector.z));
	}

	// Unity's sign: 1 for zero, so a zero scale component keeps its factor.
	public static Vector3 Sign(this Vector3 _vector)
	{
		return new Vector3(Mathf.Sign(_vector.x), Mathf.Sign(_vector.y), Mathf.Sign(_vector.z));
	}

	public static Vector3 CeilXZ(this Vector3 _vector)
	{
		return new Vector3((float)Math.Ceiling(_vector.x), _vector.y, (float)Math.Ceiling(_vector.z));
	}

	public static bool IsInside(this Vector3 _point, Bounds _bounds)
	{
		return _bounds.Contains(_point);
	}

	// A point on the XZ plane, each axis a random fraction in [_min, _max] of the size.
	public static Vector3 RandomXZ(Vector3 _size, float _min, float _max)
	{
		return new Vector3(_size.x * UnityEngine.Random.Range(_min, _max), 0f, _size.z * UnityEngine.Random.Range(_min, _max));
	}

	// A random point inside the bounds; _flat keeps it at the centre's height.
	public static Vector3 GetRandomPoint(this Bounds _bounds, bool _flat = false)
	{
		Vector3 min = _bounds.min;
		Vector3 max = _bounds.max;
		return new Vector3(
			UnityEngine.Random.Range(min.x, max.x),
			_flat ? _bounds.center.y : UnityEngine.Random.Range(min.y, max.y),
			UnityEngine.Random.Range(min.z, max.z));
	}

	// A random point inside the box, in world space, or in _space's local space when _local is
	// set and _space given. _flat keeps it at the box centre's height.
	public static Vector3 GetRandomPoint(this BoxCollider _box, bool _flat, bool _local, Transform _space)
	{
		Vector3 half = _box.size * 0.5f;
		Vector3 center = _box.center;
		Vector3 point = new Vector3(
			UnityEngine.Random.Range(center.x - half.x, center.x + half.x),
			_flat ? center.y : UnityEngine.Random.Range(center.y - half.y, center.y + half.y),
			UnityEngine.Random.Range(center.z - half.z, center.z + half.z));
		Vector3 world = _box.transform.TransformPoint(point);
		return _local && _space != null ? _space.InverseTransformPoint(world) : world;
	}

	// Camera and mouse.

	public static Ray MouseRay(this Camera _camera)
	{
		return _camera.ScreenPointToRay(Mimenia.SDK.Input.mousePosition);
	}

	public static Vector3 MouseViewport(this Camera _camera)
	{
		return _camera.ScreenToViewportPoint(Input.mousePosition);
	}

	// Objects and timing.

	// Depth-first search of the descendants (inactive ones included) by name.
	public static GameObject FindChildGameObject(this GameObject _gameObject, string _name)
	{
		if (_gameObject == null) return null;
		Transform root = _gameObject.transform;
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name == _name) return child.gameObject;
			GameObject found = child.gameObject.FindChildGameObject(_name);
			if (found != null) return found;
		}
		return null;
	}

	// Icons: the sprite of the icon, from Resources "Icons/<name>" (a blank sprite when the art is
	// missing).
	public static Sprite GetSprite(this Icons _icon)
	{
		return Resources.Load<Sprite>("Icons/" + _icon.ToString());
	}

	// Destroys the list's entries and anything else under it, and forgets them.
	public static void DestroyChildren(this GUIList _list)
	{
		Transform root = _list.transform;
		for (int i = root.childCount - 1; i >= 0; i--)
			UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
		_list.entries.Clear();
	}

	// Runs the action after _delay seconds of game time, or on the next frame for no delay; the
	// returned coroutine can be stopped to cancel it.
	public static Coroutine CallTimeout(this MonoBehaviour _owner, Action _action, float _delay = 0f)
	{
		return _owner.StartCoroutine(Coroutines.Timeout(_action, _delay));
	}

	public static Coroutine SetAfter(this MonoBehaviour _owner, float _delay, Action _action)
	{
		return _owner.StartCoroutine(Coroutines.Timeout(_action, _delay));
	}
}
