// Stand-in for PathologicalGames PoolManager: the scene's spawn pools by name (PoolManager.Pools).
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public sealed class SpawnPoolsDict
{
	readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string key]
	{
		get
		{
			SpawnPool pool;
			if (!TryGetValue(key, out pool))
			{
				string message = "A SpawnPool with the name '" + key + "' not found.";
				Debug.LogError(message);
				throw new KeyNotFoundException(message);
			}
			return pool;
		}
	}

	public bool ContainsKey(string poolName)
	{
		SpawnPool pool;
		return TryGetValue(poolName, out pool);
	}

	// A pool whose GameObject was destroyed is gone from the list.
	public bool TryGetValue(string poolName, out SpawnPool spawnPool)
	{
		if (pools.TryGetValue(poolName, out spawnPool) && spawnPool != null)
			return true;
		pools.Remove(poolName);
		spawnPool = null;
		return false;
	}

	// A new GameObject "<name>Pool" in the scene carrying the pool; it registers itself when it wakes.
	public SpawnPool Create(string poolName)
	{
		SpawnPool existing;
		if (TryGetValue(poolName, out existing))
		{
			Debug.LogError("A SpawnPool with the name '" + poolName + "' already exists.");
			return existing;
		}
		GameObject owner = new GameObject(poolName + "Pool");
		return owner.AddComponent<SpawnPool>();
	}

	internal void Add(SpawnPool pool)
	{
		SpawnPool existing;
		if (TryGetValue(pool.poolName, out existing) && !ReferenceEquals(existing, pool))
		{
			Debug.LogError("A SpawnPool with the name '" + pool.poolName + "' already exists.");
			return;
		}
		pools[pool.poolName] = pool;
	}

	internal void Remove(SpawnPool pool)
	{
		SpawnPool existing;
		if (pool.poolName != null && pools.TryGetValue(pool.poolName, out existing) && ReferenceEquals(existing, pool))
			pools.Remove(pool.poolName);
	}
}
