/*
 * Keeps citizens on the map. After a load, on each level-up, or on re-enabling, one coroutine
 * keeps the mob kinds the player qualifies for. It then creates mobs one at a time every 1–4
 * seconds until a level-scaled cap is met. Forced kinds are used while any remain, then the
 * regular ones. Each mob is placed on a path point or near an unlocked area border, moved onto a
 * sidewalk node when one is found. It is tracked both overall and per kind, so CleanupMobs can
 * destroy them all before a load or when disabled.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

#endregion

public class CitizenSpawner : MonoBehaviour
{
	#region Fields
	
	const uint SidewalkTag = 2;

	[SerializeField] MobKind[] forcedMobs = new MobKind[0];
	[SerializeField] MobKind[] mobs = new MobKind[0];
	List<EntityBase> existing;
	Coroutine loading;

	public static CitizenSpawner Instance;
	[Tooltip("Максимальное число мобов на карте")] public int MaxMobs = 10;
	[Tooltip("Через каждые N уровней увеличивать макс число мобов на один.")] public int IncreaseByOnePerLevels = 7;
	bool isEnabled = true;

	#endregion

	#region Properties

	public int MaxMobsFinal(Player _player)
	{
		// Integer division: with MaxMobs 10 and a step of 7, a level-15 player gets 10 + 15/7 =
		// 12; a step of 0 throws DivideByZeroException.
		return MaxMobs + _player.level / IncreaseByOnePerLevels;
	}

	public bool IsEnabled
	{
		get { return isEnabled;}
		set
		{
			if(isEnabled == value)
			{
				return;
			}
			isEnabled = value;
			if(!isEnabled)
			{
				StopAllCoroutines();
				CleanupMobs();
			}
			else
			{
				DoSpawn(Player.Active);
			}
		}
	}
	#endregion
	#region Mono

	void Awake()
	{
		Instance = this;
		Player.OnAfterLoaded += OnAfterLoaded;
		// Level-up reruns spawning so newly unlocked kinds and the raised cap apply.
		Player.OnLevelUp += DoSpawn;
		Player.OnBeforeLoad += OnBeforeLoad;
	}

	void OnAfterLoaded(Player _player, bool _b)
	{
		// existing is created here, so spawning is only sound after a load.
		existing = new List<EntityBase>(MaxMobsFinal(_player) + 1);	
		DoSpawn(_player);
	}

	void OnBeforeLoad(Player _player, bool _b)
	{
		CleanupMobs();
	}

	void OnDestroy()
	{
		Player.OnAfterLoaded -= OnAfterLoaded;
		Player.OnLevelUp -= DoSpawn;
		Player.OnBeforeLoad -= OnBeforeLoad;
	}

	#endregion

	#region Private

	void CleanupMobs()
	{
		if (loading != null)
		{
			StopCoroutine(loading);
			loading = null;
		}
		// Per-kind lists live on the serialized entries and would carry over between loads unless
		// cleared.
		foreach (MobKind f in forcedMobs)
		{
			if (f.Existing != null)
			{
				f.Existing.Clear();
			}
		}
		foreach (MobKind s in mobs)
		{
			if (s.Existing != null)
			{
				s.Existing.Clear();
			}
		}
		if (existing != null)
		{
			foreach (EntityBase st in existing)
			{
				st.Destroy();
			}
			existing.Clear();
		}
	}

	void CreateMob(IList<MobKind> _kinds, Player _player)
	{
		MobKind kind = _kinds.GetRandom();
		if (kind == null || _player == null)
		{
			return;
		}
		// Skips the attempt when the player already holds kind.MaxCount of this entity.
		bool bl = Player.Current.Entities.GetEntities(kind.Entity).Count >= kind.MaxCount;
		if (bl)
		{
			return;
		}
		Vector3 position;
		int totalCount = Path.Instance.Points.Count + TheRoad.Instance.Points.Count;
		if (totalCount > 0)
		{
			// Path points weigh double against road points: 30 path and 40 road points give
			// 30/(30+20) = 0.6; with no path points it is 0, so positions always come from area
			// borders.
			float roadChance = Path.Instance.Points.Count / (Path.Instance.Points.Count + TheRoad.Instance.Points.Count * 0.5f);
			if (Random.value < roadChance)
			{
				position = Path.Instance.Points.Values.ToArray().GetRandom().PointToWorld3D;
			}
			else
			{
				position = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint(true);
				RoadPoint nearest = TheRoad.GetNearestRoad(position);
				if (nearest != null)
				{
					Pathfinding.GraphNode node = nearest.GetPointNodes().FindAll(t => t.Tag == SidewalkTag).GetRandom();
					position = node != null ? (Vector3) node.position : position;
				}
			}
		}
		else
		{
			// With no points at all the ratio would be 0/0, so a border point is used directly.
			position = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint(true);
		}
		EntityBase entityBase = EntityBase.Create(kind.Entity, position, _controller: _player.Entities);
		if (kind.Existing == null)
		{
			kind.Existing = new List<EntityBase>(kind.MaxCount);
		}
		kind.Existing.Add(entityBase);
		existing.Add(entityBase);
		if (kind.Existing.Count >= kind.MaxCount)
		{
			// The list comes from FilterMobs, so removing a full kind affects only this run, not
			// the serialized arrays.
			_kinds.Remove(kind);
		}
	}

	void DoSpawn(Player _player)
	{
		if (loading != null)
		{
			// Stopping the old run keeps only one spawn routine going.
			StopCoroutine(loading);
		}
		loading = StartCoroutine(MobSpawnRoutine(_player));
	}

	IEnumerator MobSpawnRoutine(Player _player)
	{
		List<MobKind> kndForced = FilterMobs(_player, forcedMobs);
		yield return new WaitForSeconds(1f);
		List<MobKind> kndRandom = FilterMobs(_player, mobs);
		yield return new WaitForSeconds(1f);
		// The loop runs count+1 times, i.e. cap minus current citizens: cap 12 with 9 citizens
		// gives count 2 and three attempts; at or above the cap there are none.
		int count = MaxMobsFinal(_player) - 1 - _player.Entities.GetEntities<EntityCitizen>(EntityCategory.Citizen).Count;
		while (count >= 0)
		{
			// Forced kinds drop out as each reaches its MaxCount, and once that list is empty the
			// regular kinds are used.
			CreateMob(kndForced.Count > 0 ? kndForced : kndRandom, _player);
			yield return new WaitForSeconds(Random.Range(1f, 4f));
			count--;
		}
		loading = null;
	}

	static List<MobKind> FilterMobs(Player _player, MobKind[] _list)
	{
		var kinds = new List<MobKind>(_list.Length);
		foreach (MobKind s in _list)
		{
			// A kind is kept only if the level is reached, every listed quest is complete, and at
			// least one of each PlayerGot entity is owned; empty arrays pass.
			if (_player.level < s.Level) continue;
			bool completed = true;
			foreach (QuestData t in s.NeededCompletedQuests)
			{
				if (!_player.Quests.IsComplete(t))
				{
					completed = false;
					break;
				}
			}
			if (!completed)
			{
				continue;
			}
			bool hasEntities = true;
			foreach (EntityData t in s.PlayerGot)
			{
				if (_player.Entities.GetEntities(t).Count == 0)
				{
					hasEntities = false;
					break;
				}
			}
			if (hasEntities)
			{
				kinds.Add(s);
			}
		}
		return kinds;
	}

	#endregion

	#region Nested type: MobKind
	
	[Serializable]
	class MobKind
	{
		[Tooltip("Тип моба"), DatabaseEntryFilter("Customer")] public EntityData Entity;
		[Tooltip("Уровень игрока, необходимый чтобы данный тип мобов начал появляться")] public int Level = 1;
		[Tooltip("Максимальное число мобов данного типа на карте.")] public int MaxCount = 3;
		[Tooltip("Квесты, которые необходимо завершить, чтобы данный тип мобов начал появляться")] public QuestData[] NeededCompletedQuests;
		[Tooltip("Здания, которые игрок должен иметь на карте прежде чем данный тип мобов появится. Должны быть ВСЕ хотя бы по одному.")] public EntityData[] PlayerGot = new EntityData[0];
		/// <summary>
		/// Created lazily by CreateMob and emptied by CleanupMobs.
		/// </summary>
		[NonSerialized] public List<EntityBase> Existing;
	}

	#endregion
}
