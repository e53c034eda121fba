/*
 * Makes a tutorial arrow bob endlessly: on each enable a new tweener on the first child runs
 * forward and back, driving scale, position and image color between the serialized from and to
 * values through an animation curve.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : FloatingElement {

	private FloatLinearTweener tweener;
	[SerializeField]
	private AnimationCurve tweenerCurve;
	[SerializeField]
	private Color fromColor;
	[SerializeField]
	private Color toColor;
	[SerializeField]
	private Vector3 fromScale = new Vector3(0.9f, 1.1f, 1);
	[SerializeField]
	private Vector3 toScale = new Vector3(1.1f, 0.9f, 1);
	[SerializeField]
	private Vector3 fromPosition = new Vector3(0, -20, 0);
	[SerializeField]
	private Vector3 toPosition = new Vector3(0, 20, 0);


	protected override void OnEnable() {
		base.OnEnable();
		// Removes the tweener left by an earlier enable so reuse does not stack components on the
		// child.
		if (tweener) Destroy(tweener);
		SetupTweener();
		tweener.PlayForward();
	}

	void SetupTweener() {
		Transform target = transform.GetChild(0);
		Image img = target.gameObject.GetComponent<Image>();
		tweener = target.gameObject.AddComponent<FloatLinearTweener>();
		tweener.Set(0, 0, 1, 3f, 3f, delegate (float value) {
			value = tweenerCurve.Evaluate(value);
			target.localScale = Vector3.Lerp(fromScale, toScale, value);
			target.localPosition = Vector3.Lerp(fromPosition, toPosition, value);
			img.color = Color.Lerp(fromColor, toColor, value);
		}, delegate (bool a) {
			if (tweener.direction)
				tweener.PlayReverse();
			else
				tweener.PlayForward();
		});
	}

}
