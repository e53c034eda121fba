using System.Collections.Generic;
using UnityEngine;

// The asset helpers of the editor. There is no asset database here: an object added to an asset
// is kept in that asset's group (the asset and the objects added to it), which FindOfType and
// FindOfTypeAll search; marking an object dirty has nothing to save.
public static class EditorTools
{
	// Each added object -> the main asset it was added to.
	private static readonly Dictionary<Object, Object> mainAssets = new Dictionary<Object, Object>();

	public static void SetDirtySafe(Object _object)
	{
	}

	public static void AddObjectToAsset(Object _object, Object _asset)
	{
		if (_object == null || _asset == null)
			return;
		mainAssets[_object] = MainAsset(_asset);
	}

	// The first object of type T in _object's group, or null.
	public static T FindOfType<T>(Object _object) where T : class
	{
		foreach (var found in FindOfTypeAll<T>(_object))
			return found;
		return null;
	}

	// Every object of type T in _object's group, the main asset first.
	public static List<T> FindOfTypeAll<T>(Object _object) where T : class
	{
		var result = new List<T>();
		if (_object == null)
			return result;

		var main = MainAsset(_object);
		var mainFound = main as T;
		if (mainFound != null)
			result.Add(mainFound);

		foreach (var pair in mainAssets)
		{
			if (pair.Key == null || pair.Value != main)
				continue;
			var found = pair.Key as T;
			if (found != null && !result.Contains(found))
				result.Add(found);
		}
		return result;
	}

	private static Object MainAsset(Object _object)
	{
		Object main;
		while (mainAssets.TryGetValue(_object, out main) && main != null && main != _object)
			_object = main;
		return _object;
	}
}
