/*
 * Drives an agent along routes from the Seeker component, one queued waypoint at a time.
 * MoveToPoint fills the waypoint queue and starts ConstructPathRoutine, which waits for
 * Map.initialized before ConstructPath requests a path to the next waypoint. The path callback
 * starts MoveRoutine. MoveRoutine does not move the transform itself: it reports the next node
 * through onMove and waits until the transform gets there. When a leg ends, either the next
 * waypoint is requested or Stop ends the trip and raises onStop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mimenia.SDK.Entities;

public class NavAgent : MonoBehaviour
{
    private Queue<Vector3> waypoints;
    private bool moving, constructingPath;

    public delegate void DirectionEventHandler(Vector3 point);
    public delegate void EventHandler();

    public EventHandler onStop;
    public DirectionEventHandler onMove;

    private Vector3[] path;

    [System.NonSerialized] public bool WaitForGateCheck;

    private Seeker seek;

    /// <summary>
    /// An existing Seeker is reused, otherwise one is added. A MonoModifier on the same object is
    /// registered with this Seeker.
    /// </summary>
    void Awake ()
    {
        seek = gameObject.GetComponent<Seeker>();
        if (seek == null) seek = gameObject.AddComponent<Seeker>();
        var mod = gameObject.GetComponent<Pathfinding.MonoModifier>();
        if (mod != null) seek.RegisterModifier(mod);
    }
	
    public bool IsMoving()
    {
        // Reports true while a path request is pending, not only while following a path.
        return moving || constructingPath;
    }

	void OnEnable ()
    {
	}

    void OnDisable()
    {
        moving = false;
        constructingPath = false;

    }

    private void Refresh(EntityBuilder _entityBuilder, bool _b)
    {
        if (_b && moving)
            ConstructPath();
    }

    public bool MoveToPoint(params Vector3[] _points)
    {
        if (_points.Length == 0) return false;

        // A single target closer than 0.5 squared units (about 0.71 units) counts as reached. For
        // example, one 0.6 units away gives 0.36, and the agent just stops.
        if (_points.Length <= 1 && (_points.Last() - transform.position).sqrMagnitude < 0.5f)
        {
            Stop();
            return false;
        }
        waypoints = new Queue<Vector3>(_points);

        // While a request is in flight, the call stops the agent and returns false. The new queue
        // stays assigned for a later ConstructPath.
        if (constructingPath)
        {
            Stop();
            return false;
        }
        // Stopping by name works here because the routine is also started by name.
        StopCoroutine("ConstructPathRoutine");
        if (gameObject.activeInHierarchy) StartCoroutine("ConstructPathRoutine");

        return true;
    }

    private IEnumerator ConstructPathRoutine()
    {
        constructingPath = true;
        
        // Path requests wait until Map.initialized is set.
        while (!Map.initialized)
            yield return null;
        
        ConstructPath();
    }

    private void ConstructPath()
    {
        if (waypoints.Count == 0)
        {
            Stop();
            return;
        }
        constructingPath = true;
        // Each request dequeues exactly one waypoint, so three points lead to three consecutive
        // path requests.
        seek.StartPath(transform.position, waypoints.Dequeue(), p =>
            {
                // A Stop issued after the request cleared constructingPath, so a late result is
                // dropped. The this == null test catches a destroyed component.
                if (!constructingPath)
                    return;
                if (this == null)
                    return;
                if (moving) Stop();

                path = p.vectorPath.ToArray();

                constructingPath = false;

                OnPathCalculated();

                if (gameObject.activeSelf) StartCoroutine(MoveRoutine(path));
            });
    }

    public void OnPathCalculated()
    {
    }

    protected IEnumerator MoveRoutine(Vector3[] _path)
    {
        if (_path.Length == 0)
        {
            yield return null;
            Stop();
            yield break;
        }
        moving = true;
        
        var lastIndex = _path.Length - 1;
        var trans = transform;
        int currentPathIndex = 0;
        // Index 0 is the path's start, so walking begins at node 1. With three nodes it targets
        // node 1, then node 2, and the leg ends when currentPathIndex reaches 2.
        var nextNode = _path[Mathf.Min(lastIndex, currentPathIndex + 1)];
        
        while (moving)
        {
            if (currentPathIndex == lastIndex)
            {
                yield return null;
                if (waypoints.Count > 0)
                {
                    // Clearing moving first keeps the next path callback from calling Stop, and so
                    // from firing onStop, between legs.
                    moving = false;
                    ConstructPath();
                    yield break;
                }
                Stop();
                yield break;
            }

            if (onMove != null)
                onMove(nextNode);

            // A node counts as reached within a squared distance of 0.001, roughly 0.03 units.
            if ((trans.position - nextNode).sqrMagnitude < 0.001f)
            {
                currentPathIndex++;
                nextNode = _path[Mathf.Min(lastIndex, currentPathIndex + 1)];
            }

            yield return null;
        }
    }

    public void Stop()
    {
        // StopAllCoroutines also ends ConstructPathRoutine and MoveRoutine. onStop fires only when
        // the agent was actually moving.
        seek.ReleaseClaimedPath();
        StopAllCoroutines();
        constructingPath = false;
        if (!moving) return;
        moving = false;

        if (onStop != null) onStop();
    }

    void OnDrawGizmos()
    {
        if (path == null || path.Length == 0) return;
        Gizmos.color = Color.white;
        for (int i = 0; i < path.Length - 1; i++)
        {
            Gizmos.DrawLine(path[i], path[i + 1]);
        }
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.1f);
        Gizmos.DrawCube(path[Mathf.Max(path.Length - 1,0)], new Vector3(0.1f, 1, 0.1f));
    }
}
