/*
 * Gives customer entities their movement paths as they are created, using a serialized table of
 * path settings per NPC. While the component is enabled, FillData listens to
 * EntityBase.OnEntityCreate and matches each new EntityCustomer to a table row by its EntityData.
 * The mob starts from the row's CustomQuestPoint when that is set and not IsEmtpy, and from the
 * shared PlayerBase otherwise. When the object is selected in the editor, each row's path is
 * drawn, with a green line from the start route to the path.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

public class CustomerSpawner : MonoBehaviour
{

    public UnitPath PlayerBase;

    [SerializeField]
    private List<UnitPathInfo> Pathes = new List<UnitPathInfo>();

    private void FillData(EntityBase _entity)
    {
        var mob = _entity as EntityCustomer;
        if (!mob)
        {
            return;
        }
        // Find takes the first row whose Unit matches, so when one NPC has several rows only the
        // earliest counts; with no row, the mob gets no path.
        var settings = Pathes.Find(t => t.Unit == mob.EntityData);
        if (settings == null)
        {
            return;
        }
        mob.SetPath(settings.CustomQuestPoint != null && !settings.CustomQuestPoint.IsEmtpy() ? settings.CustomQuestPoint : PlayerBase, settings.Path);
    }

    private void AddLackingNPC()
    {
        var customers = EntityDatabase.instance.GetByCategory(EntityCategory.Customer);
        foreach (EntityData customer in customers)
        {
            // Customers that already have a row are skipped, so existing settings are kept and
            // only missing NPCs get a blank row.
            var path = Pathes.Find(t => t.Unit == customer);
            if (path != null)
            {
                continue;
            }
            var pathInfo = new UnitPathInfo()
            {
                Unit = customer
            };
            Pathes.Add(pathInfo);
        }
    }

    private void OnEnable()
    {
        EntityBase.OnEntityCreate += FillData;
    }

    private void OnDisable()
    {
        EntityBase.OnEntityCreate -= FillData;
    }

    private void OnDrawGizmosSelected()
    {
        foreach (var data in Pathes)
        {
            var start = (data.CustomQuestPoint != null && !data.CustomQuestPoint.IsEmtpy() 
                ? data.CustomQuestPoint : PlayerBase).GetFirst();
            var finish = data.Path.GetFirst();
            if (start && finish)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(start.GetPoint(), finish.GetPoint());
            }
            data.Path.DrawGizmos();
        }
    }

    [Serializable]
    class UnitPathInfo
    {
        [Header("NPC")]
        public EntityData Unit;

        [Header("Points")]
        public UnitPath Path;

        [CanBeNull]
        public UnitPath CustomQuestPoint;

        public UnitPathInfo()
        {
            Path = new UnitPath();
        }
    }
}
