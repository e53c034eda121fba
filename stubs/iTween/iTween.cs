// Stand-in for iTween: MoveTo along a path of points over "time" seconds with an "easetype", driven by a component's
// Update, then the "oncomplete" message sent to the moved object; Stop ends the tweens on an object.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Vector3[] points;
	float[] lengths;
	float totalLength;
	float time;
	float elapsed;
	Func<float, float> ease;
	string onComplete;
	bool stopped;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return table;
		}
		for (int i = 0; i < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	// Keys read: "path" (Transforms or Vector3s, array or list), "time" (seconds), "easetype" (name; easeOutExpo when absent) and
	// "oncomplete" (message name). "looktime" only matters with orienttopath or looktarget, which the game does not set,
	// so the rotation is left alone. A new MoveTo replaces the one running on the object.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		List<Vector3> path = new List<Vector3>();
		object p = args["path"];
		if (p is IEnumerable<Transform>)
		{
			foreach (Transform t in (IEnumerable<Transform>)p)
				path.Add(t.position);
		}
		else if (p is IEnumerable<Vector3>)
			path.AddRange((IEnumerable<Vector3>)p);
		if (path.Count == 0)
		{
			Debug.LogError("iTween Error: MoveTo needs a path.");
			return;
		}
		Stop(target);
		iTween tween = target.AddComponent<iTween>();
		Vector3 start = target.transform.position;
		if (path[0] != start)
			path.Insert(0, start);
		tween.points = path.ToArray();
		tween.lengths = new float[tween.points.Length];
		for (int i = 1; i < tween.points.Length; i++)
		{
			tween.totalLength += Vector3.Distance(tween.points[i - 1], tween.points[i]);
			tween.lengths[i] = tween.totalLength;
		}
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.ease = Ease(args.ContainsKey("easetype") ? args["easetype"].ToString() : "easeOutExpo");
		tween.onComplete = args["oncomplete"] as string;
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.stopped = true;
			Destroy(tween);
		}
	}

	static Func<float, float> Ease(string name)
	{
		switch (name)
		{
			case "linear":
				return t => t;
			case "easeInOutSine":
				return t => -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case "easeOutExpo":
				return t => t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			default:
				Debug.LogWarning("iTween: easetype " + name + " is not known here; linear is used.");
				return t => t;
		}
	}

	void Update()
	{
		if (stopped)
			return;
		if (points == null)
		{
			// A copy made by Instantiate: the tween belongs to the original, not to the copy.
			stopped = true;
			Destroy(this);
			return;
		}
		elapsed += Time.deltaTime;
		float percent = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
		if (percent >= 1f)
		{
			transform.position = points[points.Length - 1];
			stopped = true;
			Destroy(this);
			if (!string.IsNullOrEmpty(onComplete))
				gameObject.SendMessage(onComplete, null, SendMessageOptions.DontRequireReceiver);
			return;
		}
		transform.position = PointAt(ease(percent));
	}

	// The point at that share of the path's length, on a Catmull-Rom curve through the points.
	Vector3 PointAt(float share)
	{
		if (points.Length == 1 || totalLength <= 0f)
			return points[points.Length - 1];
		float distance = Mathf.Clamp(share, 0f, 1f) * totalLength;
		int i = 1;
		while (i < points.Length - 1 && lengths[i] < distance)
			i++;
		float segment = lengths[i] - lengths[i - 1];
		float t = segment <= 0f ? 1f : (distance - lengths[i - 1]) / segment;
		Vector3 p0 = points[Mathf.Max(i - 2, 0)];
		Vector3 p1 = points[i - 1];
		Vector3 p2 = points[i];
		Vector3 p3 = points[Mathf.Min(i + 1, points.Length - 1)];
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
