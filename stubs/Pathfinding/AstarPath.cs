// Stand-in for AstarPath (A* Pathfinding Project): the scene's pathfinding object. It wakes with its saved graphs, scans them, and answers queued path requests in its Update, calling each requester back.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	[NonSerialized] readonly Queue<KeyValuePair<Path, Seeker>> pathQueue = new Queue<KeyValuePair<Path, Seeker>>();

	void Awake()
	{
		active = this;
		astarData.Awake();
		Scan();
	}

	void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
		pathQueue.Clear();
	}

	// Builds the nodes of every graph afresh.
	public void Scan()
	{
		if (astarData.graphs == null)
		{
			return;
		}
		int nextNodeIndex = 1;
		foreach (NavGraph graph in astarData.graphs)
		{
			if (graph != null)
			{
				graph.ScanInternal(ref nextNodeIndex);
			}
		}
	}

	// Answers the requests queued before this frame's Update; requests made by the callbacks wait for the next one.
	void Update()
	{
		int count = pathQueue.Count;
		while (count-- > 0 && pathQueue.Count > 0)
		{
			KeyValuePair<Path, Seeker> request = pathQueue.Dequeue();
			Path p = request.Key;
			p.Calculate(astarData);
			if (p.error)
			{
				Debug.LogWarning("Path Failed : " + p.errorLog);
			}
			request.Value.OnPathComplete(p);
		}
	}

	internal static void StartPath(Path p, Seeker seeker)
	{
		if (active == null)
		{
			Debug.LogError("There is no AstarPath object in the scene");
			return;
		}
		active.pathQueue.Enqueue(new KeyValuePair<Path, Seeker>(p, seeker));
	}
}
