/*
 * Splits a target road's points into waves that spread outward from the points it shares with a
 * source road, then reveals those waves over time. OnValidate builds the waves in the editor and
 * stores them in Steps. Show runs a coroutine that draws each wave's points, then calls InitText
 * in batches with pauses between them.
 */
using Mimenia.SDK.Road;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathAnimator : BatchAnimatorBase
{
    /// <summary>
    /// One wave: the points whose text appears together.
    /// </summary>
    [System.Serializable]
    class Step
    {
        public List<RoadPoint> Points = new List<RoadPoint>();
    }

    public RoadBase Source;
    public RoadBase Target;

    [SerializeField]
    List<Step> Steps = new List<Step>();

    /// <summary>
    /// Both pauses are in seconds, passed to WaitForSeconds.
    /// </summary>
    public float MidstepPause = 0.01f;
    public float StepPause = 0.02f;
    /// <summary>
    /// Number of points taken per InitText call.
    /// </summary>
    public int StepSize = 1;

    public override Coroutine Show()
    {
        return StartCoroutine(animator());
    }

    IEnumerator animator()
    {
        List<RoadPoint> forcedPoints = new List<RoadPoint>();
        foreach (var step in Steps)
        {
            foreach (var point in forcedPoints)
            {
                Target.ForceAddText(point.Point);
            }
            forcedPoints.Clear();
            foreach (var point in step.Points)
            {
                forcedPoints.Add(point);
                Target.ForceAddText(point.Point);
            }
            yield return new WaitForSeconds(MidstepPause);
            forcedPoints.Clear();
            int index = 0;
            bool shouldRun = true;
            // Index advances by up to StepSize per pass, so 5 points with StepSize 2 give 3 calls;
            // the wave stops early once InitText returns false.
            while ((index < step.Points.Count) && shouldRun)
            {
                var curStep = new List<RoadPoint>();
                while ((index < step.Points.Count) && (curStep.Count < StepSize))
                {
                    curStep.Add(step.Points[index]);
                    index++;
                }
                shouldRun = Target.InitText();
                yield return new WaitForSeconds(StepPause);
            }
        }
    }

    public void OnValidate()
    {
        // Steps is rebuilt only in the editor outside play mode, and only when both roads are set.
        if ((Source == null) || (Target == null) || Application.isPlaying) return;

        var current = new List<RoadPoint>();
        var toCheck = new List<RoadPoint>(Target.InitPoints);
        // Walks backwards so RemoveAt does not skip the next entry.
        for (int k = toCheck.Count - 1; k >= 0; k--)
        {
            var rp = toCheck[k];
            // A squared distance of 0.1 means within about 0.32 units of a source point.
            if (Source.InitPoints.Contains(chk => ((chk.Point - rp.Point).sqrMagnitude <= 0.1f)))
            {
                current.Add(rp);
                toCheck.RemoveAt(k);
            }
        }

        // With a CellWidth of 2, neighbors count within 2.5 units.
        var maxDist = Target.CellWidth * 1.25f;
        int infinity = 0;
        Steps.Clear();
        while (true)
        {
            // After 500 rounds the loop logs an error and stops.
            if (infinity++ >= 500)
            {
                Debug.LogError("Infinite cycle!");
                break;
            }

            var toCheck2 = new List<RoadPoint>();
            toCheck2.AddRange(current);
            current.Clear();
            for (int k = toCheck.Count - 1; k >= 0; k--)
            {
                var cur = toCheck[k];
                if (toCheck2.Contains(chk => ((chk.Point - cur.Point).magnitude <= maxDist)))
                {
                    current.Add(cur);
                    toCheck.RemoveAt(k);
                }
            }

            if (current.Count == 0)
            {
                if (toCheck.Count == 0)
                {
                    break;
                }
                else
                {
                    // With no neighbors left, a remaining point picked by First seeds the next
                    // round.
                    var subst = toCheck.First(null);
                    toCheck.Remove(subst);
                    current.Add(subst);
                    continue;
                }
            }

            // Only the neighbors found this round are stored; the seed points they came from are
            // not.
            var step = new Step();
            step.Points.AddRange(current);
            Steps.Add(step);
        }
    }
}
