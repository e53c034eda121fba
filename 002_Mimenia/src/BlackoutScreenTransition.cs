/*
 * Fades a CanvasGroup to opaque, runs the swap callback while the screen is covered, then fades
 * out and deactivates its object.
 */
using UnityEngine;
using System.Collections;

public class BlackoutScreenTransition : ScreenTransition
{
	public static BlackoutScreenTransition instance;

	private CanvasGroup canvasGroup;
	private FloatLinearTweener alphaTweener;

	protected override void Awake()
	{
		base.Awake();

		// Each Awake overwrites the shared instance, so the last one awoken is the reachable one;
		// OnDestroy clears it.
		instance = this;
			
		// get components
		this.canvasGroup = this.GetComponent<CanvasGroup>();
		
		// get tweeners
		this.alphaTweener = this.gameObject.AddComponent<FloatLinearTweener>();
		this.alphaTweener.Set(0.0f, 0.0f, 1.0f, 2.5f, 1.5f, delegate(float value) {
			this.canvasGroup.alpha = value;
		});
		this.alphaTweener.ResetToBeginning();
		
		this.gameObject.SetActive(false);
	}

	private void OnDestroy ()
	{
		instance = null;
	}

	protected override IEnumerator TransitionRoutine(EventHandler onSwap)
	{
		this.done = false;

		// fade in
		this.alphaTweener.PlayForward();
		// Polls once per frame until the tweened alpha reaches 1.
		while(this.alphaTweener.value < 1.0f)
		{
			yield return null;
		}

		yield return null;

		// raise onSwap event
		if(onSwap != null)
		{
			onSwap();
		}

		yield return null;

		// This is set before fading out, so anything waiting on done resumes while the screen is
		// still fading.
		this.done = true;

		// fade out
		this.alphaTweener.PlayReverse();
		while(this.alphaTweener.value > 0.0f)
		{
			yield return null;
		}

		this.gameObject.SetActive(false);
	}
}
