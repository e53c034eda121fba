/*
 * Reveals a list of GameObjects in batches, each with a squash-and-stretch scale tween and a "pop"
 * sound, pausing Time seconds after every PausePer objects and then invoking OnFinish. OnEnable
 * hides every target first, so the coroutine started by Show turns them back on one by one. Reset
 * fills Targets from the direct children, in child order.
 */
using System;
using System.Collections;
using UnityEngine;

public class BatchShower : BatchAnimatorBase
{
    public Action<BatchShower> OnFinish;
    public GameObject[] Targets;
    public float Time = 0.2f;
    /// <summary>
    /// When the count of targets revealed since the last pause reaches this, the coroutine waits
    /// Time seconds. A value of zero or less pauses after every target, because the pre-incremented
    /// count is at least 1.
    /// </summary>
    public int PausePer = 5;

    public override GameObject[] GetTargets()
    {
        return Targets;
    }

    public override Coroutine Show()
    {
        return StartCoroutine(Shower());
    }

    private void OnEnable()
    {
        foreach (var target in Targets)
        {
            target.SetActive(false);
        }
    }

    private IEnumerator Shower()
    {
        // One WaitForSeconds instance is reused for every pause.
        var waiter = new WaitForSeconds(Time);
        int i = 0;
        int currentCount = 0;
        while (i < Targets.Length)
        {
            var target = Targets[i];
            Billboard bb = target.GetComponentInChildren<Billboard>();
            bool Is2DRoot;
            GameObject ScalingRoot;
            Vector3 baseScale;
            // A target with a Billboard child scales that child, starting from its absolute scale,
            // and keeps z at 1.0 in every keyframe. Any other target scales its own root, starting
            // from Vector3.one.
            if (bb != null)
            {
                Is2DRoot = true;
                ScalingRoot = bb.gameObject;
                baseScale = ScalingRoot.transform.localScale.Abs();
            }
            else
            {
                var scaler = target.transform;
                Is2DRoot = false;
                ScalingRoot = scaler.gameObject;
                baseScale = Vector3.one;
            }
            target.SetActive(true);
            if (Is2DRoot == false)
            {
                TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one, Vector3.one * 0.2f, new Vector3(1.1f, 0.8f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);
            }
            else
            {
                TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale, new Vector3(0.2f, 0.2f, 1.0f), new Vector3(1.1f, 0.8f, 1.0f), new Vector3(0.95f, 1.1f, 1.0f), Vector3.one);
            }
            AudioController.Play("pop", target.transform.position);
            ++i;
            // With PausePer 5, targets 0–4 appear in the same frame, then comes one wait, then
            // targets 5–9. A full final batch still waits once before OnFinish runs.
            if (++currentCount >= PausePer)
            {
                currentCount = 0;
                yield return waiter;
            }
        }
        OnFinish.Execute(this);
    }

    private void Reset()
    {
        // Array index i matches child index i, so the reveal order follows the hierarchy order.
        Targets = new GameObject[transform.childCount];
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            Targets[i] = transform.GetChild(i).gameObject;
        }
    }
}
