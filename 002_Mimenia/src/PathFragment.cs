/*
 * Self-contained one-tile road. On Awake, also in the editor, it holds a single cell at its origin
 * and draws it with the Path road's settings. Every editing hook does nothing, the price is 0 and
 * Delete ends at once.
 */
using Mimenia.SDK.Fences;
using Mimenia.SDK.Road;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class PathFragment : RoadBase
{
    private void Awake()
    {
        Init(new Vector2[] { Vector2.zero });
        var points = Mimenia.SDK.Road.Path.Instance.Settings;
        ReBuild(true, points);
    }
    protected override void CheckCross(RoadPoint roadPoint)
    {
    }

    protected override void RefreshFlags()
    {
    }

    protected override void EditModeOn()
    {
    }

    protected override void EditModeOff()
    {
    }

    public override void SetTags(RoadPoint roadPoint)
    {
    }

    public override IEnumerator Delete()
    {
        yield break;
    }

    protected override int GetPrice()
    {
        return 0;
    }
}
