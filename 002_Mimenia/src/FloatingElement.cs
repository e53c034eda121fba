using System.Collections.Generic;
using Easing;
using UnityEngine;

// A pointer that floats over one or more targets (the tutorial arrow and hand). It follows its
// targets every frame: CurrentTarget 1.5 places it half way between the second and third
// target, eased by the target's function. Hide sends it back to its pool.
public abstract class FloatingElement : MonoBehaviour
{
	private class Anchor
	{
		public Transform Target;
		public Vector3 Offset;
		public EaseFunction Easer;
	}

	private readonly List<Anchor> targets = new List<Anchor>();

	[System.NonSerialized]
	public bool IsActive = true;

	[System.NonSerialized]
	public bool IsVisible = true;

	// The place along the targets: the integer part is the target, the rest the way to the next.
	public float CurrentTarget { get; set; }

	public List<Transform> Targets
	{
		get { return targets.ConvertAll(a => a.Target); }
	}

	// The first target: the one the element is shown on.
	public Transform Target
	{
		get { return targets.Count > 0 ? targets[0].Target : null; }
	}

	public void Set(Transform _target, Vector3 _offset, EaseFunction _easer = null)
	{
		targets.Clear();
		CurrentTarget = 0;
		Add(_target, _offset, _easer);
	}

	public void Add(Transform _target, Vector3 _offset, EaseFunction _easer)
	{
		if (_target == null)
		{
			return;
		}
		targets.Add(new Anchor { Target = _target, Offset = _offset, Easer = _easer });
		Follow();
	}

	public void Show()
	{
		IsVisible = true;
		OnShow();
	}

	public void Hide()
	{
		OnHide();
		targets.Clear();
		SpawnPool pool;
		if (PoolManager.Pools.TryGetValue("gui", out pool))
		{
			pool.Despawn(transform);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	protected virtual void OnEnable()
	{
		Follow();
	}

	protected virtual void OnDisable()
	{
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}

	protected virtual void LateUpdate()
	{
		Follow();
	}

	private void Follow()
	{
		targets.RemoveAll(a => a.Target == null);
		if (targets.Count == 0)
		{
			return;
		}
		float place = Mathf.Clamp(CurrentTarget, 0, targets.Count - 1);
		int from = Mathf.FloorToInt(place);
		int to = Mathf.Min(from + 1, targets.Count - 1);
		float t = place - from;
		Anchor next = targets[to];
		if (next.Easer != null)
		{
			t = next.Easer(0, 1, t);
		}
		Vector3 a = targets[from].Target.position + targets[from].Offset;
		Vector3 b = next.Target.position + next.Offset;
		transform.position = Vector3.Lerp(a, b, t);
	}
}
