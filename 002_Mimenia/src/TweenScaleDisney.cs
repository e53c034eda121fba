using UnityEngine;

// The endless "Disney" breathing of a working building: the scale runs through the keys over
// the duration and starts again, until Stop puts the base scale back.
public class TweenScaleDisney : TweenScaleMulti
{
	public new static TweenScaleDisney Begin(GameObject _go, float _duration, Vector3 _baseScale, params Vector3[] _scales)
	{
		TweenScaleDisney tween = _go.GetComponent<TweenScaleDisney>();
		if (tween == null) tween = _go.AddComponent<TweenScaleDisney>();
		tween.Set(_duration, _baseScale, _scales);
		return tween;
	}

	public static void Stop(GameObject _go)
	{
		if (_go == null) return;
		TweenScaleDisney tween = _go.GetComponent<TweenScaleDisney>();
		if (tween == null || !tween.enabled) return;
		tween.enabled = false;
		tween.transform.localScale = tween.baseScale;
	}

	protected override void Update()
	{
		if (duration <= 0f) return;
		time = (time + Time.deltaTime) % duration;
		Apply(time / duration);
	}
}
