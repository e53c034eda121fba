/*
 * Clears a box-shaped area of the map when the reactor's version changes for a player. Entities
 * inside the collider bounds, apart from those with listed IDs, are destroyed if they are garbage
 * or clickers and moved to the player's storage otherwise. Path and road points inside the bounds
 * are deleted unless they lie near a listed ignore position. If any entity went to storage, the
 * configured tutorial starts for the current player. Reset sets up a trigger BoxCollider when the
 * component is added in the editor.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tutorial;
using System.Collections.Generic;
using UnityEngine;

//===============================================================================
[ExecuteInEditMode]
public class VCFreeArea : VCReactor
{
    public BoxCollider Collider;
    public ushort[] EntitiesToIgnore;
    public List<Vector3> RoadsToIgnore = new List<Vector3>();
    public List<Vector3> PathToIgnore = new List<Vector3>();
    [Tooltip("Запускать сценку если какая-то сущность была перенесена на склад")]
    public Tutorial LaunchOnTrigger;

    //===============================================================================
    protected override void OnVersionChanged(Player _player)
    {
        bool entitiesInArea = false;
        // A ToList snapshot is walked, so destroying or storing entities does not change the
        // sequence being iterated.
        foreach (EntityBase entity in _player.Entities.GetEntities().ToList())
        {
            if (EntitiesToIgnore.Contains(entity.ID) || !IsInside(entity.ViewObjectPosition))
                continue;

            switch (entity.EntityData.Category)
            {
                case EntityCategory.Garbage:
                case EntityCategory.Clicker:
                    entity.Destroy(false, true);
                    break;
                default:
                    _player.Entities.AddEntityInStorage(entity);
                    entitiesInArea = true;
                    break;
            }
        }

        // Путь
        List<RoadPoint> points = new List<RoadPoint>();
        // Points are collected first and deleted in one call after the loop.
        foreach (RoadPoint point in Path.Instance.Points.Values)
        {
            if (IsInside(point, PathToIgnore))
                points.Add(point);
        }
        Path.Instance.Delete(points);

        // Дорога
        points.Clear();
        foreach (RoadPoint point in TheRoad.Instance.Points.Values)
        {
            if (IsInside(point, RoadsToIgnore))
                points.Add(point);
        }
        TheRoad.Instance.Delete(points);

        // The tutorial is triggered only by stored entities, not by destroyed ones or removed
        // points.
        if (entitiesInArea && LaunchOnTrigger != null && _player.IsCurrent())
            LaunchOnTrigger.Begin();
    }

    bool IsInside(Vector3 _position)
    {
        // The bounds are axis-aligned, centred at the transform position plus the collider centre,
        // and sized like the collider; with no collider nothing is inside.
        return Collider != null && Extensions.IsInside(_position, new Bounds(transform.position + Collider.center, Collider.size));
    }

    bool IsInside(RoadPoint _point, List<Vector3> _ignoreList)
    {
        Vector3 position = _point.PointToWorld3D;

        foreach (Vector3 p in _ignoreList)
        {
            Vector3 d = position - p;
            // A squared distance of 0.2 spares points within about 0.45 units of an ignore
            // position.
            if (d.sqrMagnitude <= 0.2f)
                return false;
        }

        return IsInside(position);
    }

    void Reset()
    {
        // Reuses a child BoxCollider or adds one, and always makes it a trigger.
        Collider = GetComponentInChildren<BoxCollider>();
        if (Collider == null) Collider = gameObject.AddComponent<BoxCollider>();
        Collider.isTrigger = true;
    }
}
