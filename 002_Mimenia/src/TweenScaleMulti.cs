using System;
using UnityEngine;

// The game's squash-and-stretch tween: runs the object's scale through a row of keys (each a
// factor of the base scale) in equal steps over the duration, then disables itself. Callers
// wait on enabled to know it is done.
public class TweenScaleMulti : MonoBehaviour
{
	public float duration = 1f;
	public Vector3 baseScale = Vector3.one;
	public Vector3[] scales = new Vector3[0];

	protected float time;

	private Action onFinished;

	public static TweenScaleMulti Begin(GameObject _go, float _duration, Vector3 _baseScale, params Vector3[] _scales)
	{
		// TweenScaleDisney derives from this class, so only a component of exactly this type is
		// reused; a running Disney loop is left alone.
		TweenScaleMulti tween = null;
		foreach (TweenScaleMulti t in _go.GetComponents<TweenScaleMulti>())
		{
			if (t.GetType() == typeof(TweenScaleMulti))
			{
				tween = t;
				break;
			}
		}
		if (tween == null) tween = _go.AddComponent<TweenScaleMulti>();
		// A hidden object is shown by its tween, as a batch's new part pops in.
		_go.SetActive(true);
		tween.Set(_duration, _baseScale, _scales);
		return tween;
	}

	protected void Set(float _duration, Vector3 _baseScale, Vector3[] _scales)
	{
		duration = _duration;
		baseScale = _baseScale;
		scales = _scales ?? new Vector3[0];
		time = 0f;
		onFinished = null;
		enabled = true;
		Apply(0f);
	}

	protected virtual void Update()
	{
		time += Time.deltaTime;
		if (duration <= 0f || time >= duration)
		{
			Apply(1f);
			enabled = false;
			Action finished = onFinished;
			onFinished = null;
			if (finished != null) finished();
			return;
		}
		Apply(time / duration);
	}

	// Called once when this run ends; a new Begin drops it.
	public void SetOnFinished(Action _onFinished)
	{
		onFinished = _onFinished;
	}

	// _factor 0..1 along the keys: with 4 keys, 0.5 lies halfway between the second and third.
	protected void Apply(float _factor)
	{
		if (scales.Length == 0) return;

		Vector3 key;
		if (scales.Length == 1)
		{
			key = scales[0];
		}
		else
		{
			float position = Mathf.Clamp01(_factor) * (scales.Length - 1);
			int index = Mathf.Min(Mathf.FloorToInt(position), scales.Length - 2);
			key = Vector3.Lerp(scales[index], scales[index + 1], position - index);
		}
		transform.localScale = Vector3.Scale(baseScale, key);
	}
}
