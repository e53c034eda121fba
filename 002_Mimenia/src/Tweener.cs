using UnityEngine;

// Base of the game's own tweeners (FloatLinearTweener): plays forward or in reverse, one step a
// frame through TweenForward/TweenReverse, until the step reports the target reached; then it
// stops and calls onFinished with the direction it played.
public abstract class Tweener : MonoBehaviour
{
	public delegate void EventHandler(bool direction);

	// True while playing (or last played) forward, false in reverse.
	public bool direction = true;

	public bool playing;

	public EventHandler onFinished;

	public virtual void PlayForward()
	{
		direction = true;
		playing = true;
	}

	public virtual void PlayReverse()
	{
		direction = false;
		playing = true;
	}

	public virtual void ResetToBeginning()
	{
		playing = false;
		direction = true;
	}

	public virtual void SetToFinished()
	{
		playing = false;
	}

	protected abstract bool TweenForward();

	protected abstract bool TweenReverse();

	public abstract void ApplyValue();

	protected virtual void Update()
	{
		if (!playing) return;

		bool done = direction ? TweenForward() : TweenReverse();
		if (!done) return;

		playing = false;
		// A handler may start the other direction at once, so playing is cleared before the call.
		if (onFinished != null) onFinished(direction);
	}
}
