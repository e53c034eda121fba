// Stand-in for Seeker (A* Pathfinding Project): a unit's path requester. It sends requests to AstarPath, keeps only the answer to its latest one, moves the path's ends onto the exact start and end points, runs its modifiers, then calls back.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
	// Bit n set: nodes tagged n may be walked. All tags by default.
	public int traversableTags = -1;

	// Extra cost for entering a node of each tag.
	public int[] tagPenalties = new int[32];

	readonly List<MonoModifier> modifiers = new List<MonoModifier>();
	Path path;
	Path prevPath;

	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
	{
		Path p = new Path(start, end, traversableTags, tagPenalties, callback);
		path = p;
		AstarPath.StartPath(p, this);
		return p;
	}

	public void RegisterModifier(MonoModifier mod)
	{
		if (mod != null && !modifiers.Contains(mod))
		{
			modifiers.Add(mod);
		}
	}

	// Lets go of the last path handed out (A* pools paths; here nothing else happens).
	public void ReleaseClaimedPath()
	{
		prevPath = null;
	}

	// Called by AstarPath when the path is done. Answers to an older request, or to a destroyed Seeker, are dropped.
	internal void OnPathComplete(Path p)
	{
		if (this == null || p != path)
		{
			return;
		}
		if (!p.error)
		{
			ApplyExactEnds(p);
			foreach (MonoModifier mod in modifiers.ToArray())
			{
				if (mod != null && mod.enabled)
				{
					mod.Apply(p);
				}
			}
		}
		prevPath = p;
		if (p.callback != null)
		{
			p.callback(p);
		}
	}

	// The first and last points become the requested points moved into the start and end nodes.
	static void ApplyExactEnds(Path p)
	{
		if (p.vectorPath.Count == 0)
		{
			return;
		}
		if (p.vectorPath.Count == 1)
		{
			p.vectorPath.Add(p.vectorPath[0]);
		}
		p.vectorPath[0] = p.graph.ClosestPointOnNode(p.startNode, p.startPoint);
		p.vectorPath[p.vectorPath.Count - 1] = p.graph.ClosestPointOnNode(p.endNode, p.endPoint);
	}
}
