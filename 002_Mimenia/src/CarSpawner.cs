/*
 * Keeps a few pooled cars driving through town, each starting at a random road point or InPoint,
 * heading to the road point nearest a randomly picked visible target, then on to OutPoint.
 * Visibility events fill the target list. A delayed startup burst and a looping respawn coroutine
 * add cars up to a cap set by player level. A car's OnStop returns it to the pool and restarts the
 * loop, and loading a save clears every car and starts over.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using UnityEngine;
using Pathfinding;
using Pathfinding.RVO;
using Random = UnityEngine.Random;
using Object = System.Object;

#endregion

public class CarSpawner : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Level thresholds read by CurrentCount; they need ascending Level order, since the scan takes
	/// the first match from the end.
	/// </summary>
	[SerializeField] CarLevelSettings[] Settings;
	public int UnitsOnStart = 2;
	public TownUnit[] Cars = new TownUnit[0];
	public EntityCategory[] PossibleTargets = new EntityCategory[0];
	[NonSerialized] public List<Unit> Existing;
	[NonSerialized] public List<EntityView> Targets = new List<EntityView>();
	[VectorPositioner] public Vector3 InPoint;
	[VectorPositioner] public Vector3 OutPoint;
	bool isEnabled = true;
	public static CarSpawner Instance;
	Coroutine routine;

	#endregion

	#region Properties

	public int CommonCount
	{
		get { return Existing.Count; }
	}

	public int CurrentCount
	{
		get
		{
			// Picks the last entry whose Level the player has reached: with entries {1→2, 5→4},
			// level 6 gets 4, level 3 gets 2, and level 0 falls back to 1.
			for (int i = Settings.Length - 1; i >= 0; i--)
			{
				if (Player.Current.level >= Settings[i].Level)
				{
					return Settings[i].MaxUnits;
				}
			}
			return 1;
		}
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			if(isEnabled == value)
			{
				return;
			}
			isEnabled = value;
			if(!isEnabled)
			{
				Clear();
			}
			else
			{
				StartCoroutine(InitCarSpawn());
				Respawn();
			}
		}
	}
	#endregion

	#region Mono

	void Awake()
	{
		Instance = this;
		Existing = new List<Unit>(CurrentCount);
		EntityBase.OnEntityVisibility += OnVisible;
		Player.OnBeforeLoad += ClearTargets;
		Player.OnAfterLoaded += OnLoad;
	}

	void ClearTargets(Player _player, bool _b)
	{
		Targets.Clear();
	}

	void OnDestroy()
	{
		EntityBase.OnEntityVisibility -= OnVisible;
		Player.OnBeforeLoad -= ClearTargets;
		Player.OnAfterLoaded -= OnLoad;
	}

	/// <summary>
	/// Only categories listed in PossibleTargets become destinations; a shown view is added and a
	/// hidden one removed.
	/// </summary>
	void OnVisible(EntityView _entityView, bool _b)
	{
		if(PossibleTargets.IndexOf(_entityView.Entity.EntityData.Category) < 0)
		{
			return;
		}
		if (_b)
		{
			Targets.Add(_entityView);
		}
		else
		{
			Targets.Remove(_entityView);
		}
	}

	void Clear()
	{
		// StopAllCoroutines also ends the respawn loop, so routine must be reset or Respawn would
		// never start another.
		StopAllCoroutines();
		routine = null;
		for (int i = Existing.Count - 1; i >= 0; i--)
		{
			Despawn(Existing[i]);
		}
		Existing.Clear();
	}

	void OnLoad(Player _player, bool _b)
	{
		Clear();
		Existing = new List<Unit>(CurrentCount + 5);
		StartCoroutine(InitCarSpawn());
		Respawn();
	}

	#endregion

	IEnumerator InitCarSpawn()
	{
		// Road points are captured before the delay; each start car still passes SpawnUnit's cap
		// and target checks, so fewer may appear.
		RoadPoint[] points = TheRoad.Instance.Points.Values.ToArray();
		yield return new WaitForSeconds(1f);
		for (int i = UnitsOnStart - 1; i>=0; i--)
		{
			SpawnUnit(points.GetRandom().PointToWorld3D);
			yield return new WaitForSeconds(2f);
		}
	}

	TownUnit GetRandomPrefab()
	{
		return Cars.GetRandom();
	}

	void Respawn()
	{
		// The routine check keeps at most one respawn loop alive, and Unity cannot start a
		// coroutine on an inactive object.
		if (routine == null && gameObject != null && gameObject.activeInHierarchy)
		{
			routine = StartCoroutine(Respanwer());
		}
	}

	void SpawnUnit(Vector3? _position = null)
	{
		if (CommonCount >= CurrentCount)
		{
			return;
		}
		EntityView target = Targets.GetRandom();
		if (target == null)
		{
			return;
		}

		TownUnit prefab = GetRandomPrefab();
		if (prefab != null)
		{
			TownUnit instance = Spawn(prefab);
			Existing.Add(instance);
			instance.OnStop += OnStop;
			instance.transform.position = _position ?? InPoint;
			GridGraph grid = AstarPath.active.astarData.gridGraph;
			// The route runs from the grid node nearest the target to that node's nearest road
			// point, then to OutPoint.
			Vector3 roadPoint = TheRoad.GetNearestRoadPoint(grid.GetNearest(target.Transform.position).node);
			instance.Move(new[] {roadPoint, OutPoint});
		}
	}

	IEnumerator Respanwer()
	{
		yield return new WaitForSeconds(1f);
		while (true)
		{
			if (CommonCount >= CurrentCount)
			{
				// At the cap the loop ends and clears routine; OnStop starts it again after a car
				// leaves.
				routine = null;
				yield break;
			}
			SpawnUnit();
			// Float overload, so the pause is any time from 20 to 50 seconds.
			yield return new WaitForSeconds(Random.Range(20, 50f));
		}
	}

	void OnStop(Unit _townUnit)
	{
		// Unity's overloaded null check is true once this spawner is destroyed, so late car events
		// are ignored.
		if(this == null)
		{
			return;
		}
		Despawn(_townUnit);
		Existing.Remove(_townUnit);
		if(_townUnit != null)
		{
			Respawn();
		}
	}

	#region Pools

	TownUnit Spawn(TownUnit _prefab)
	{
		const string group = "Mobs";
		SpawnPool sp;
		if (!PoolManager.Pools.TryGetValue(group, out sp))
		{
			sp = PoolManager.Pools.Create(group);
		}

		PrefabPool pool;
		// Pools are keyed by prefab name inside the shared Mobs group, which is created on first
		// use.
		if (!sp.prefabPools.TryGetValue(_prefab.name, out pool))
		{
			pool = new PrefabPool(_prefab.transform) {preloadAmount = 1};
			sp.CreatePrefabPool(pool);
		}
		Transform instance = pool.SpawnInstance(Vector3.zero, Quaternion.identity);
		TownUnit townUnit = instance.GetComponent<TownUnit>();
		townUnit.InitManual();
		return townUnit;
	}

	void Despawn(Unit _instance)
	{
		// Unsubscribing first keeps a reused pooled car from calling OnStop twice.
		_instance.OnStop -= OnStop;
		const string group = "Mobs";
		if (PoolManager.Pools.ContainsKey(group))
		{
			PoolManager.Pools[group].Despawn(_instance.transform);
		}
		else
		{
			Destroy(_instance.gameObject);
		}
	}

	#endregion

	[Serializable]
	class CarLevelSettings
	{
		public int Level;
		public int MaxUnits;

		public CarLevelSettings(int _level, int _maxUnits)
		{
			Level = _level;
			MaxUnits = _maxUnits;
		}
	}
}
