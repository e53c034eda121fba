// Stand-in for NGUI's UITweener: a component that, while enabled, moves its factor from 0 to 1 (or back) over
// duration seconds in Update, applies it, then disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseInOut
	}

	public Method method = Method.Linear;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float factor;
	float direction = 1f;

	public float tweenFactor
	{
		get { return factor; }
	}

	protected virtual void Start()
	{
		Sample(factor);
	}

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		factor = Mathf.Clamp01(factor + direction * step);
		Sample(factor);
		if ((direction > 0f && factor >= 1f) || (direction < 0f && factor <= 0f))
		{
			// Disabled before the callbacks, so a callback may play it again.
			enabled = false;
			List<EventDelegate> callbacks = onFinished;
			if (callbacks != null)
				foreach (EventDelegate d in callbacks.ToArray())
					if (d != null)
						d.Execute();
		}
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	void Play(bool forward)
	{
		direction = forward ? 1f : -1f;
		enabled = true;
	}

	// Back to the start of the current direction, applied at once.
	public void ResetToBeginning()
	{
		factor = direction < 0f ? 1f : 0f;
		Sample(factor);
	}

	// Starts the tweener of type T on the object (added if missing) from the beginning, forward.
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.factor = 0f;
		comp.direction = 1f;
		comp.enabled = true;
		return comp;
	}

	protected void Sample(float f)
	{
		float value = Mathf.Clamp01(f);
		if (method == Method.EaseInOut)
			value = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * value);
		OnUpdate(value);
	}

	protected abstract void OnUpdate(float factor);
}
