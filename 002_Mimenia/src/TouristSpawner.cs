/*
 * Spawns tourist mobs at the wharf each time the steamship returns, and calls them back when the
 * boat is fully loaded. Each MobKind caps how many entities of its type may be on the map. Spawned
 * entities are kept both in their kind's list and in one combined list, which is used for cleanup,
 * return checks and saving. serializedTourists says how many tourists of each entity id come
 * ashore: Deserialize fills it from saved tourists that still had items, and SpawnTourist fills
 * each kind to its maximum when it is empty. When no tourist has a view object left, the spawner
 * clears its mobs and raises AllOnTheBoat, which sends the player's ship.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Pathfinding;
using Path = Mimenia.SDK.Road.Path;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TouristSpawner : MonoBehaviour
{
    public static TouristSpawner Instance;
    /// <summary>
    /// Holds the running spawn coroutine so that a new spawn or a cleanup can stop it.
    /// </summary>
    Coroutine loading = null;

    public event Action AllOnTheBoat;

    [Serializable]
    class MobKind
    {
        [DatabaseEntryFilter("Customer")]
        [Tooltip("Тип моба")]
        public EntityData Entity;

        /// <summary>
        /// Not serialized; created on the kind's first spawn.
        /// </summary>
        [NonSerialized]
        public List<EntityBase> Existing;

        [Tooltip("Максимальное число мобов данного типа на карте.")]
        public int MaxCount = 1;
    }

    [SerializeField]
    MobKind[] mobs = new MobKind[0];

    List<EntityBase> existing = new List<EntityBase>();
    bool isEnabled = true;
    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            // Only disabling does anything here: coroutines stop and all mobs are destroyed, while
            // enabling just sets the flag.
            if (isEnabled == value)
                return;

            isEnabled = value;

            if (!isEnabled)
            {
                StopAllCoroutines();
                CleanupMobs();
            }
        }
    }

    /// <summary>
    /// Maps entity id to the number of tourists of that id to bring ashore on the next arrival.
    /// </summary>
    Dictionary<int, int> serializedTourists = new Dictionary<int, int>();

    void Awake()
    {
        Instance = this;

        Player.OnBeforeLoad += OnBeforeLoad;

        // Player.Current and Steamship.instance are dereferenced here, so both must exist before
        // this component wakes.
        AllOnTheBoat += Player.Current.Quests.SendShip;
        // Each arrival of the steamship brings tourists ashore; a full load of the ship calls them aboard.
        Steamship.instance.onReturn += SpawnTourist;
        Player.Current.GetComponent<QuestManagerBoat>().onFullLoad += SendAllToShip;
    }

    void OnBeforeLoad(Player _player, bool _b)
    {
        CleanupMobs();
    }

    void OnDestroy()
    {
        Player.OnBeforeLoad -= OnBeforeLoad;
    }

    void CleanupMobs()
    {
        if (loading != null)
        {
            StopCoroutine(loading);
            loading = null;
        }

        // Per-kind lists are emptied so that MaxCount checks start from zero on the next spawn.
        foreach (MobKind m in mobs)
        {
            if (m.Existing != null)
                m.Existing.Clear();
        }

        if (existing != null)
        {
            // Every spawned entity is destroyed before the combined list is cleared.
            foreach (EntityBase e in existing)
                e.Destroy(false, true);

            existing.Clear();
        }
    }

    EntityBase CreateMob(MobKind mobType, Player _player, Vector3 point)
    {
        // Returns null for an unknown kind or for one already at MaxCount.
        if (mobType == null
            || (mobType.Existing != null && mobType.Existing.Count >= mobType.MaxCount))
            return null;

        EntityBase entity = EntityBase.Create(mobType.Entity, point, null, _player.Entities);
        if (mobType.Existing == null)
            mobType.Existing = new List<EntityBase>(mobType.MaxCount);

        mobType.Existing.Add(entity);
        existing.Add(entity);

        EntityTourist tourist = entity as EntityTourist;
        if (tourist)
        {
            tourist.OnBack += CheckAllBack;
            // Each sale by this tourist raises the player's ship reward item count by one.
            tourist.OnSold += (citizen, item) => Player.Current.Quests.ShipRewardItem.Count++;
        }

        return entity;
    }

    void CheckAllBack()
    {
        bool allBack = true;
        foreach (var entity in existing)
        {
            // A tourist counts as back once its view object is gone; null entries count as back
            // too.
            if (entity != null && entity.ViewObject != null)
                allBack = false;
        }

        if (allBack && AllOnTheBoat != null)
        {
            // Mobs are cleaned up before the event so that handlers see an empty map.
            CleanupMobs();
            AllOnTheBoat();
        }
    }

    public void SpawnTourist()
    {
        // A ship with no saved tourists aboard brings as many of each kind as the map may hold.
        if (serializedTourists.Count == 0)
            foreach (MobKind m in mobs)
                serializedTourists[m.Entity.id] = m.MaxCount;
        // serializedTourists is not cleared after a spawn, so the same counts are reused on later
        // arrivals until Deserialize replaces them.
        DoSpawn(Player.Active);
    }


    #region Spawn mobs

    void DoSpawn(Player _player)
    {
        if (loading != null)
            StopCoroutine(loading);

        loading = StartCoroutine(MobSpawnRoutine(_player));
    }

    IEnumerator MobSpawnRoutine(Player _player)
    {
        yield return new WaitForSeconds(2);

        // create a list to filter mobs we need to spawn now

        var filteredMobs = new List<TouristSpawner.MobKind>(mobs.Length);

        // For the current player the filtered list is built; the tourists aboard come ashore
        // while no mobs are on the map.
        if (_player.IsCurrent())
        {
            filteredMobs = FilterMobs(_player, mobs);
        }
        // Tourists only come ashore when none are present; a ship arriving while some are still on
        // the map adds nobody.
        if (existing.Count == 0)
        {
            // spawn mobs from saved data

            foreach (var idPair in serializedTourists)
            {
                // For another player filteredMobs is empty, so mobType is null and CreateMob
                // returns null.
                MobKind mobType = filteredMobs.Find(x => x.Entity.id == idPair.Key);
                for (int itc = 0; itc < idPair.Value; ++itc)
                {
                    // A wharf point is drawn again each frame until it lies more than 2 units from
                    // the camera.
                    Vector3 _point = Vector3.one * 1000;
                    while (true)
                    {
                        _point = Wharf.PointNavigateToWharf;
                        if ((_point - Camera.main.transform.position).magnitude > 2)
                            break;

                        yield return null;
                    }

                    // MaxCount applies here as well, so saved counts above it produce null and are
                    // skipped.
                    EntityBase entity = CreateMob(mobType, _player, _point);
                    if (entity)
                    {
                        entity.ViewObjectDestroy();
                        // The view object is rebuilt with the player's entities and the model's
                        // Hex plus one.
                        entity.ViewObjectCreate(_player.Entities, entity.Model.Hex + 1);
                        EntityTourist tourist = entity as EntityTourist;

                        if (tourist)
                        {
                            tourist.StateChange(EntityState.SAVED);
                            // The first tourist of each id walks straight to a random path point.
                            // Later ones start after an earlier tourist's time to target plus one:
                            // with four tourists present, itc = 3 picks entd[(3 - 1) % 4] =
                            // entd[2].
                            if (itc == 0)
                                tourist.MoveTo(new Vector3i(Path.Instance.Points.Values.ToArray().GetRandom().PointToWorld3D), false, false);
                            else
                            {
                                var entd = existing.FindAll(x => x as EntityTourist != null);
                                var timeTourist = entd[(itc - 1) % entd.Count];
                                Path.Instance.SetAfter(timeTourist.Navigator.TimeToTarget + 1, () =>
                                    tourist.MoveTo(new Vector3i(Path.Instance.Points.Values.ToArray().GetRandom().PointToWorld3D), false, false));
                            }
                        }
                    }
                }
            }

            // Missing view objects are recreated only for the active player.
            if (_player != Player.Active)
                yield break;

            foreach (MobKind mob in filteredMobs)
            {
                if (mob.Existing.Count > 0)
                    foreach (var mobEntity in mob.Existing)
                    {
                        if (mobEntity.ViewObject == null)
                            mobEntity.ViewObjectCreate();
                    }
            }
        }
    }

    /// <summary>
    /// Returns a new list holding every kind in the original order; the player argument is not
    /// used.
    /// </summary>
    static List<MobKind> FilterMobs(Player _player, MobKind[] _list)
    {
        var copiedList = new List<MobKind>(_list.Length);
        foreach (var item in _list)
            copiedList.Add(item);

        return copiedList;
    }

    #endregion

    public void SendAllToShip()
    {
        foreach (var entity in existing)
        {
            if (entity is EntityTourist)
                (entity as EntityTourist).BackToShip();
        }

        // With no tourists on the map, the boat counts as loaded at once.
        if (existing.Count == 0 && AllOnTheBoat != null)
            AllOnTheBoat();
    }

    public void Serialize(ref JsonObject jsonObject)
    {
        var jArray = new JsonArray();

        // Only EntityTourist entries are saved, each with its entity id and remaining item
        // counter.
        foreach (var tourist in existing)
        {
            EntityTourist entityTourist = tourist as EntityTourist;
            if (entityTourist != null)
            {
                JsonObject _data = new JsonObject();
                _data.Add("idt", entityTourist.EntityData.id);
                _data.Add("ic", entityTourist.ItemCounter);
                jArray.Add(_data);
            }
        }

        jsonObject.Add("tourists", jArray);
    }

    public void Deserialize(JsonObject _data)
    {
        serializedTourists.Clear();

        JsonArray vTouristArray = JSONHelper.Get<JsonArray>(_data, "tourists");
        if (vTouristArray != null)
        {
            for (int i = vTouristArray.Count - 1; i >= 0; --i)
            {
                JsonObject vTourist = (JsonObject)vTouristArray[i];

                int idt = JSONHelper.Get<int>(vTourist, "idt");
                // Three saved entries for one id with counters 2, 0 and 1 give that id a count of
                // 2.
                int itemCounter = JSONHelper.Get<int>(vTourist, "ic");

                // Only tourists with items left are kept, counted by their entity id.
                if (itemCounter > 0)
                    serializedTourists[idt] = serializedTourists.GetOrDefault(idt) + 1;
            }
        }
    }
}
