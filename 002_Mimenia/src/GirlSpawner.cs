/*
 * Spawns a girl customer, sometimes with a cat beside her, after a player finishes loading.
 * Nothing is spawned if that player is not current or the "Girl" special quest is still pending.
 * Spawn waits one second and then picks a point, either on the path or near a road in an unlocked
 * area, and creates the girl there. It then chooses between two setups. If the saved data says the
 * cat ran away and its run time is still ahead, the cat is respawned in SAVED state with that time
 * and the girl is marked BROKEN. Otherwise both are made REPAIRABLE, the cat only when the cat
 * item cannot be removed. Serialize and Deserialize carry the runaway flag and run time between
 * sessions, and Spawn reads them.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Pathfinding;
using System.Collections;
using UnityEngine;

using Mimenia.SDK.Road;
using Path = Mimenia.SDK.Road.Path;


public class GirlSpawner : MonoBehaviour
{
    [DatabaseEntryFilter("Customer")]
    public EntityData EntityGirl;
    [DatabaseEntryFilter("Customer")]
    public EntityData EntityCat;

    /// <summary>
    /// Assigned in Awake, so the last spawner to wake is the one reached through Instance.
    /// </summary>
    public static GirlSpawner Instance;

    /// <summary>
    /// Filled only by Deserialize and read only by Spawn, together with timeToRun.
    /// </summary>
    bool catRunAway;
    Coroutine loading;
    long timeToRun;

    protected void Awake()
    {
        Instance = this;

        Player.OnAfterLoaded += OnAfterLoaded;
    }

    void OnAfterLoaded(Player _player, bool _b)
    {
        if (IsTutorial() || !Player.Active.IsCurrent())
            return;

        DoSpawn();
    }

    void OnDestroy()
    {
        Player.OnAfterLoaded -= OnAfterLoaded;
    }

    public bool IsTutorial()
    {
        var q = Player.Current.Quests.QuestsSpecial.Quests.ToList().Find(x => x.Title.Tag == "Girl");
        // The tutorial counts as pending while the quest exists, is not complete, and the player's
        // level is not above the quest level, so an equal level still blocks spawning.
        return q != null && !Player.Current.Quests.IsComplete(q) && !(Player.Current.level > q.Level);
    }

    void DoSpawn()
    {
        // Stops an earlier spawn still in its one-second wait, so two loads in quick succession
        // create one girl rather than two.
        if (loading != null)
            StopCoroutine(loading);

        loading = StartCoroutine(Spawn());
    }

    IEnumerator Spawn()
    {
        yield return new WaitForSeconds(1);

        Vector3 point;
        int pointsTotal = Path.Instance.Points.Count + TheRoad.Instance.Points.Count;
        if (pointsTotal > 0)
        {
            // Path points weigh twice as much as road points: with 10 path and 20 road points the
            // border is 10 / (10 + 20 * 0.5) = 0.5, so half the spawns use a path point; with no
            // path points every spawn takes the road branch.
            float border = Path.Instance.Points.Count / (Path.Instance.Points.Count + TheRoad.Instance.Points.Count * 0.5f);
            if (UnityEngine.Random.value < border)
            {
                point = Path.Instance.Points.Values.ToArray().GetRandom().PointToWorld3D;
            }
            else
            {
                point = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint();

                RoadPoint road = TheRoad.GetNearestRoad(point);
                if (road != null)
                {
                    // Only OF_TIER1-tagged nodes of the nearest road are candidates; when none is
                    // chosen the zone border point is kept.
                    GraphNode pnt = road.GetPointNodes().FindAll(t => t.Tag == (uint)NodeTag.OF_TIER1).GetRandom();
                    point = pnt == null ? point : (Vector3) pnt.position;
                }
            }            
        }
        else
        {
            point = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint();
        }

        EntityBase mobGirl = EntityBase.Create(EntityGirl, point);
        mobGirl.ViewObjectCreate();

        // кот был спасен и теперь ждет пока дойдет время, чтоб убежать

        if (catRunAway && timeToRun > Clocks.time)
        {
            // Restores the runaway cat with its old deadline so its timer continues rather than
            // restarting.
            var entityCat = SpawnCat();
            entityCat.StartRunTimer();
            entityCat.TimeToRun = timeToRun;
            entityCat.StateChange(EntityState.SAVED);

            // считаем что девушка пропала
            // если запустить диалоги, то она так и будет смотреть на кота, но кот пропал :(
            mobGirl.StateChange(EntityState.BROKEN);
        }
        else
        {
            // The cat appears only when the "cat" item cannot be removed from the player's items.
            if (!Player.Current.Items.CanRemoveItem(Player.Current.Items.GetItem("cat")))
            {
                var entityCat = SpawnCat();
                entityCat.StateChange(EntityState.REPAIRABLE);
            }
            mobGirl.StateChange(EntityState.REPAIRABLE);
        }
    }

    public EntityCat SpawnCat()
    {
        // The girl is looked up among the player's entities, so she must already exist; the cat is
        // placed half a unit off her on x and on -z.
        var gMob = Player.Current.Entities.GetEntity<EntityGirl>();

        EntityBase mobCat = EntityBase.Create(EntityCat, gMob.ViewObjectPosition + new Vector3(0.5f, 0, -0.5f));
        mobCat.ViewObjectCreate();

        return (EntityCat)mobCat;
    }

    public void Serialize(ref JsonObject jsonObject)
    {
        var gMob = Player.Current.Entities.GetEntity<EntityGirl>();
        var cat = Player.Current.Entities.GetEntity<EntityCat>();

        if (gMob != null)
        {
            // catrun is stored as whether the girl is BROKEN, which Spawn sets exactly when it
            // restores a runaway cat.
            jsonObject.Add("catrun", gMob.CurrentEntityState == EntityState.BROKEN);

            if (cat != null)
            {
                jsonObject.Add("runtime", cat.TimeToRun);
            }
        }
    }

    public void Deserialize(JsonObject _data)
    {
        // Missing keys default to false and 0, which leads Spawn to the REPAIRABLE setup.
        catRunAway = JSONHelper.Get(_data, "catrun", false);

        timeToRun = JSONHelper.Get(_data, "runtime", 0L);
    }
}
