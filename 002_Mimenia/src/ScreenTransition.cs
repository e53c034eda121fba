using System.Collections;
using UnityEngine;

// A full-screen transition: Play runs the subclass's routine, which covers the screen, calls the
// swap callback and uncovers it; done is set once the swap has run.
public abstract class ScreenTransition : MonoBehaviour
{
	public delegate void EventHandler();

	protected bool done = true;

	public bool IsDone
	{
		get { return done; }
	}

	protected virtual void Awake()
	{
	}

	public Coroutine Play(EventHandler _onSwap)
	{
		done = false;
		gameObject.SetActive(true);
		return StartCoroutine(TransitionRoutine(_onSwap));
	}

	protected abstract IEnumerator TransitionRoutine(EventHandler _onSwap);
}
