/*
 * Animates a hand pointer: it fades in on the first target, switches to the pointing sprite while
 * sweeping CurrentTarget across all targets, fades out, and repeats while the object is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TutorialHand : FloatingElement {
	

	private Image img;
	private TweenAlpha tweener;

	#region Events
	protected override void OnEnable() {
		base.OnEnable();

		img = GetComponent<Image>();
		// The alpha tween is added once and kept across re-enables.
		if (tweener == null) {
			tweener = gameObject.AddComponent<TweenAlpha>();
			tweener.from = 0;
			tweener.to = 1;
			tweener.duration = 0.5f;
		}
		OnShow();
	}


	protected override void OnDisable() {
		base.OnDisable();
		OnHide();
	}

	protected override void OnShow() {
		// Started by name so this string-based StopCoroutine can stop it; starting a coroutine on
		// an inactive object would fail.
		StopCoroutine("Animate");
		if (gameObject.activeSelf)
			StartCoroutine("Animate");
	}

	protected override void OnHide() {
		StopCoroutine("Animate");
	}
	#endregion

	IEnumerator Animate() {
		while (true) {
			img.sprite = Icons.hand.GetSprite();
			CurrentTarget = 0;
			tweener.PlayForward();
			yield return new WaitForEndOfFrame();
			while (tweener.enabled)
				yield return null;
			img.sprite = Icons.handPoint.GetSprite();

			// Advances 1.5 units per second; e.g. with 3 targets it sweeps from -0.1 to 2.1 in
			// about 1.5 seconds.
			for (float time = -0.1f; time <= Targets.Count - 0.9f; ) {
				CurrentTarget = time;
				time += Time.deltaTime * 1.5f;
				yield return null;
			}
			img.sprite = Icons.hand.GetSprite();

			tweener.PlayReverse();
			while (tweener.enabled)
				yield return null;
		}
	}
}
