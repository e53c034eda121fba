using System;
using System.Collections.Generic;
using UnityEngine;

// A zone of the map where the clicker objects of a ClickerManager prefab group appear: at most
// MaxCount at a time, at random points of Zone, while the group has collections available.
// Activate(true) adds one object, Activate(false) fills the zone.
[Serializable]
public class ClickerArea
{
	public int Index;

	public string Name = "Area";

	public Bounds Zone = new Bounds(Vector3.zero, new Vector3(4f, 0f, 4f));

	public int MaxCount = 1;

	[NonSerialized]
	private List<ClickerObject> objects;

	private List<ClickerObject> Objects
	{
		get { return objects ?? (objects = new List<ClickerObject>()); }
	}

	public void Activate(bool _one)
	{
		ClickerManager manager = ClickerManager.Instance;
		if (manager == null) return;
		ClickerManager.PrefabGroup group = FindGroup(manager);
		if (group == null || group.Clickers.Count == 0) return;

		int count = _one ? 1 : MaxCount;
		while (count-- > 0 && Objects.Count < MaxCount && group.AvailableCount > 0)
		{
			if (!Spawn(manager, group)) break;
		}
	}

	public void Deactivate(ClickerObject _object)
	{
		if (_object == null) return;
		Objects.Remove(_object);
		Despawn(_object);
	}

	public void Clear()
	{
		foreach (ClickerObject o in Objects)
			Despawn(o);
		Objects.Clear();
	}

	private ClickerManager.PrefabGroup FindGroup(ClickerManager _manager)
	{
		foreach (ClickerManager.PrefabGroup group in _manager.temps)
		{
			ClickerArea[] areas = _manager.GetSpawner(group.Index);
			if (areas != null && Array.IndexOf(areas, this) >= 0) return group;
		}
		return null;
	}

	// One object for a random entry of the group, taking one of the group's usages until it is
	// clicked.
	private bool Spawn(ClickerManager _manager, ClickerManager.PrefabGroup _group)
	{
		ClickerManager.ClickerObjectInfo info = _group.Clickers[UnityEngine.Random.Range(0, _group.Clickers.Count)];
		if (info == null) return false;

		MonoBehaviour source = info.Object as MonoBehaviour;
		GameObject prefab = source != null ? source.gameObject : _manager.DefaultObject != null ? _manager.DefaultObject.gameObject : null;
		if (prefab == null) return false;

		Vector3 position = Zone.GetRandomPoint(true);
		Transform instance = Pool().Spawn(prefab.transform, position, Quaternion.identity);
		ClickerObject clicker = instance.GetComponent<ClickerObject>();
		if (clicker == null) clicker = instance.gameObject.AddComponent<ClickerObject>();
		clicker.Init(_group, info, this);
		Objects.Add(clicker);
		_group.Usages++;
		return true;
	}

	private static void Despawn(ClickerObject _object)
	{
		if (_object == null) return;
		SpawnPool pool = Pool();
		if (_object.gameObject.activeSelf) pool.Despawn(_object.transform);
	}

	// The pool ClickerManager prepares in Start.
	private static SpawnPool Pool()
	{
		if (PoolManager.Pools.ContainsKey("clickers")) return PoolManager.Pools["clickers"];
		if (PoolManager.Pools.ContainsKey("clicker")) return PoolManager.Pools["clicker"];
		return PoolManager.Pools.Create("clickers");
	}
}
