// Stand-in for PathologicalGames SpawnPool: a scene component that keeps one PrefabPool per prefab, spawns instances
// from them and takes them back (deactivated, under the pool) on despawn.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnPool : MonoBehaviour
{
	public string poolName = "";
	public bool dontReparent;

	readonly Dictionary<string, PrefabPool> pools = new Dictionary<string, PrefabPool>();
	readonly List<PrefabPool> all = new List<PrefabPool>();

	public Dictionary<string, PrefabPool> prefabPools
	{
		get { return pools; }
	}

	// The name defaults to the GameObject's name without its "Pool" ending, as PoolManager.Pools.Create names it.
	void Awake()
	{
		if (string.IsNullOrEmpty(poolName))
		{
			poolName = name.Replace("(Clone)", "");
			if (poolName.EndsWith("Pool") && poolName.Length > 4)
				poolName = poolName.Substring(0, poolName.Length - 4);
		}
		PoolManager.Pools.Add(this);
	}

	void OnDestroy()
	{
		PoolManager.Pools.Remove(this);
	}

	public void CreatePrefabPool(PrefabPool prefabPool)
	{
		if (GetPrefabPool(prefabPool.prefabGO) != null)
		{
			Debug.LogWarning("SpawnPool " + poolName + ": a PrefabPool for " + prefabPool.prefab.name + " already exists.");
			return;
		}
		prefabPool.spawnPool = this;
		all.Add(prefabPool);
		// By name the first prefab of a name is found; another prefab of the same name is still pooled by object.
		if (pools.ContainsKey(prefabPool.prefab.name))
			Debug.LogWarning("SpawnPool " + poolName + ": another prefab is already pooled under the name " + prefabPool.prefab.name + ".");
		else
			pools[prefabPool.prefab.name] = prefabPool;
		prefabPool.Preload();
	}

	public PrefabPool GetPrefabPool(GameObject prefab)
	{
		foreach (PrefabPool pool in all)
			if (pool.prefabGO == prefab)
				return pool;
		return null;
	}

	// A prefab this pool was not given is loaded by name from Resources (a blank placeholder when the prefab is not in the project).
	public Transform Spawn(string prefabName)
	{
		PrefabPool pool;
		if (!pools.TryGetValue(prefabName, out pool))
		{
			GameObject prefab = Resources.Load<GameObject>(prefabName);
			pool = new PrefabPool(prefab.transform);
			CreatePrefabPool(pool);
		}
		return pool.SpawnInstance(Vector3.zero, Quaternion.identity);
	}

	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
	{
		PrefabPool pool = GetPrefabPool(prefab.gameObject);
		if (pool == null)
		{
			pool = new PrefabPool(prefab);
			CreatePrefabPool(pool);
		}
		return pool.SpawnInstance(pos, rot);
	}

	public void Despawn(Transform instance)
	{
		Despawn(instance, dontReparent ? null : transform);
	}

	public void Despawn(Transform instance, Transform parent)
	{
		foreach (PrefabPool pool in all)
			if (pool.Owns(instance))
			{
				pool.DespawnInstance(instance, parent);
				return;
			}
		Debug.LogError("SpawnPool " + poolName + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool.");
	}

	public void Despawn(Transform instance, float seconds)
	{
		StartCoroutine(DespawnAfter(instance, seconds));
	}

	IEnumerator DespawnAfter(Transform instance, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (instance != null && instance.gameObject.activeSelf)
			Despawn(instance);
	}
}
