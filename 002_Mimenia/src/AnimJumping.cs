/*
 * Plays a looping squash-and-stretch jump on the object whenever it is enabled. Awake records the
 * resting scale and position so that OnEnable can restore them before each new run. The static
 * coroutine waits a random delay, then runs a squash tween, a sine-shaped hop with a stretch
 * tween, and a landing tween. Between jumps it pauses for one to four seconds. All scale tweens
 * multiply the scale captured when the coroutine starts.
 */
using UnityEngine;
using System.Collections;

public class AnimJumping : PopOnEnable
{
	public float	JumpHeight 		= 0.8f;
	public bool		JumpInLocalSpace = true;

	protected Vector3 baseScale;
	protected Vector3 basePosition;


	protected virtual void Awake ()
	{
		baseScale = transform.localScale;
		basePosition = transform.localPosition;
	}



	protected override void OnEnable ()
	{
		// Resets the scale and position first, so a disable that cut the tween or arc short does not
		// leave a distorted scale or a displaced position.
		transform.localScale = baseScale;
		transform.localPosition = basePosition;

		base.OnEnable ();

		// When JumpInLocalSpace is set, the offset follows the object's own up axis, otherwise
		// world up. Either way, the offset is added to localPosition.
		StartCoroutine (JumpAnimation (transform, (JumpInLocalSpace? transform.up : Vector3.up) * JumpHeight));
	}



	public static IEnumerator JumpAnimation (Transform _obj, float _height, bool _isLooped = true)
	{
		// This overload turns a plain height into an offset along world up.
		return JumpAnimation(_obj, Vector3.up * _height, _isLooped);
	}



	public static IEnumerator JumpAnimation (Transform _obj, Vector3 _jumpOffset, bool _isLooped = true)
	{
		// The random delay of 0.1 to 2 seconds means that instances enabled together start out of
		// step.
		yield return new WaitForSeconds (Random.Range(0.1f, 2f));

		Vector3 baseScale = _obj.localScale;

		TweenScaleMulti twn;

		while (true)
		{
			twn = TweenScaleMulti.Begin (_obj.gameObject, 0.15f, baseScale,
				Vector3.one,
				new Vector3 (1.05f, 0.95f, 1.05f));

			// Polls the tween's enabled flag each frame until it turns off.
			while (twn.enabled)
				yield return null;

			TweenScaleMulti.Begin (_obj.gameObject, 0.3f, baseScale,
				new Vector3(1.05f, 0.95f, 1.05f),
				new Vector3 (0.9f, 1.15f, 0.9f),
				new Vector3 (0.95f, 1.1f, 0.95f));
			
			float time = 0;

			Vector3 pos = _obj.localPosition;

			// Time grows by 1.5 per second, so the hop lasts about 0.67 seconds. Sin(time*PI)
			// rises from 0 to 1 at time 0.5 and falls back to 0, so the peak is the full
			// _jumpOffset.
			while (time <= 1)
			{
				_obj.localPosition = pos + _jumpOffset * Mathf.Sin (time * Mathf.PI);
				time = time + Time.deltaTime * 1.5f;

				yield return null;
			}

			// Snaps back to the start point, because the last frame's time rarely lands on exactly
			// 1.
			_obj.localPosition = pos;

			twn = TweenScaleMulti.Begin (_obj.gameObject, 0.6f, baseScale,
				new Vector3(1.05f, 0.95f, 1.05f),
				new Vector3 (1.09f, 0.88f, 1.09f),
				new Vector3 (0.98f, 1.05f, 0.98f),
				Vector3.one);

			while (twn.enabled)
				yield return null;

			// A non-looped call ends after a single jump and its landing.
			if (!_isLooped)
				yield break;

			yield return new WaitForSeconds (Random.Range (1, 4f));
		}
	}

}
