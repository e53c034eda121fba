// Stand-in for PathologicalGames PrefabPool: the instances of one prefab, made by Instantiate and reused by SetActive.
using System.Collections.Generic;
using UnityEngine;

public class PrefabPool
{
	public Transform prefab;
	public GameObject prefabGO;
	public int preloadAmount = 1;
	public SpawnPool spawnPool;

	readonly List<Transform> spawned = new List<Transform>();
	readonly List<Transform> despawned = new List<Transform>();

	public PrefabPool(Transform prefab)
	{
		this.prefab = prefab;
		prefabGO = prefab.gameObject;
	}

	internal bool Owns(Transform instance)
	{
		return spawned.Contains(instance) || despawned.Contains(instance);
	}

	internal void Preload()
	{
		while (spawned.Count + despawned.Count < preloadAmount)
		{
			Transform instance = NewInstance(Vector3.zero, Quaternion.identity);
			instance.gameObject.SetActive(false);
			despawned.Add(instance);
		}
	}

	Transform NewInstance(Vector3 pos, Quaternion rot)
	{
		Transform instance = (Transform)Object.Instantiate(prefab, pos, rot);
		instance.name = prefab.name + (spawned.Count + despawned.Count + 1).ToString("000");
		if (spawnPool != null && !spawnPool.dontReparent)
			instance.SetParent(spawnPool.transform, true);
		return instance;
	}

	// A despawned instance is reused (one destroyed meanwhile is dropped), else a new one is made; it is placed,
	// activated and told OnSpawned(SpawnPool).
	public Transform SpawnInstance(Vector3 pos, Quaternion rot)
	{
		Transform instance = null;
		while (instance == null && despawned.Count > 0)
		{
			instance = despawned[0];
			despawned.RemoveAt(0);
		}
		if (instance == null)
			instance = NewInstance(pos, rot);
		else if (spawnPool != null && !spawnPool.dontReparent && instance.parent != spawnPool.transform)
			instance.SetParent(spawnPool.transform, true);
		spawned.Add(instance);
		instance.position = pos;
		instance.rotation = rot;
		instance.gameObject.SetActive(true);
		instance.gameObject.BroadcastMessage("OnSpawned", spawnPool, SendMessageOptions.DontRequireReceiver);
		return instance;
	}

	// Told OnDespawned while still active, then deactivated and put under the given parent.
	internal void DespawnInstance(Transform instance, Transform parent)
	{
		if (!spawned.Remove(instance))
			return;
		despawned.Add(instance);
		instance.gameObject.BroadcastMessage("OnDespawned", spawnPool, SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		if (parent != null && instance.parent != parent)
			instance.SetParent(parent, true);
	}
}
