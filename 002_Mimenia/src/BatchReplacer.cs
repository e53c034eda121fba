/*
 * Swaps the placeholder children under Source for the new children under Target in one animated
 * batch. OnValidate builds the step list in the editor by pairing each Source child with a Target
 * child at nearly the same world position. OnEnable shows every Source child at unit scale and
 * hides every Target child. Show then plays the steps in a coroutine: unpaired Source children
 * shrink away, paired ones swap instantly, and leftover Target children pop in with a sound.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;

/// <summary>
/// Матчит детей в заранее заданных позициях и показывает анимацию их появления, или исчезновения
/// </summary>
public class BatchReplacer : BatchAnimatorBase
{
	[Serializable]
	private class Step
	{
		public StepKind Kind;
		public Transform TargetA;
		public Transform TargetB;
	}

	private enum StepKind
	{
		Disable,
		Enable,
		Replace
	}

	/// <summary>
	/// Папка со старыми пустышками
	/// </summary>
	public Transform Source;
	/// <summary>
	/// Папка с новыми элементами
	/// </summary>
	public Transform Target;

	public float Time = 0.2f;
	public int PausePer = 5;

	[SerializeField]
	private List<Step> Steps = new List<Step>();

	void OnEnable()
	{
		Source.gameObject.SetActive(true);
		Target.gameObject.SetActive(true);

		foreach (Transform t in Source)
		{
			t.gameObject.SetActive(true);
			t.localScale = Vector3.one;
		}

		foreach (Transform t in Target)
		{
			t.gameObject.SetActive(false);
			t.localScale = Vector3.one;
		}
	}

	public override Coroutine Show()
	{
		return StartCoroutine(Shower());
	}

	private IEnumerator Shower()
	{
        var step = 0;
		var c = 0;
		while (step < Steps.Count)
		{
			var act = Steps[step++];

			switch (act.Kind)
			{
				case StepKind.Enable:
					{
						act.TargetA.gameObject.SetActive(true);
						DoScaling(act.TargetA, 0.3f, 0.2f * Vector2.one, new Vector2(1.1f, 0.8f), new Vector2(0.95f, 1.1f), Vector2.one);
						AudioController.Play("pop", act.TargetA.position, null);
						break;
					}
				case StepKind.Disable:
					{
						var scl = DoScaling(act.TargetA, 0.5f, Vector2.one, new Vector2(0.9f, 1.1f), new Vector2(0.7f, 1.2f), Vector2.zero);
						// Hides the tweened object once its scale reaches zero. If a Billboard was
						// found, that object is the sprite child rather than TargetA itself.
						scl.SetOnFinished(() => scl.gameObject.SetActive(false));

						break;
					}
				case StepKind.Replace:
					{
						act.TargetA.gameObject.SetActive(false);
						act.TargetB.gameObject.SetActive(true);
						// The decrement cancels the increment below, so instant swaps are not
						// counted toward the PausePer batch and add no wait.
						c--;

						break;
					}
			}

			// After every PausePer counted steps the coroutine waits Time seconds. For example,
			// with PausePer 5 and Time 0.2, five pops or shrinks start together, then there is a
			// 0.2-second pause.
			if (++c < PausePer)
				continue;

			c = 0;
			yield return new WaitForSeconds(Time);
		}
	}

	/// <summary>
	/// Запрещено делать скейл одного спрайта на разные стороны, приходится комбинировать с его потомком,
	/// в результате, скейлить приходится потомка. Предыдущий скейл если есть вравнивает потомок,
	/// чтобы было впечатление, что скейлится родитель.
	/// </summary>
	private TweenScaleMulti DoScaling(Transform _target, float _time, params Vector2[] _sizes)
	{
		GameObject go;
		bool use2d;
		Vector3 prevScale;

		var sprite = _target.GetComponentInChildren<Billboard>();
		if (sprite != null)
		{
			use2d = true;
			go = sprite.gameObject;
			// The absolute value of the child's current scale becomes the tween's base, so the
			// animation keeps the child's existing size.
			prevScale = go.transform.localScale.Abs();
		}
		else
		{
			use2d = false;
			go = _target.gameObject;
			prevScale = Vector3.one;
		}

		var sizes = new Vector3[_sizes.Length];
		for (int i = _sizes.Length - 1; i >= 0; i--)
		{
			var v = _sizes[i];
			// Sprites keep z at 1. Non-sprite objects copy x into z, so depth scales along with
			// width.
			sizes[i] = new Vector3(v.x, v.y, use2d ? 1 : v.x);
		}

		return TweenScaleMulti.Begin(go, _time, prevScale, sizes);
	}

    void OnValidate()
	{
        // The list is rebuilt from scratch on every validation. If Source or Target is unset, it
        // stays empty.
        Steps.Clear();

		if (Source == null || this.Target == null)
			return;

		var from = new List<Transform>(Source.transform.childCount);
		foreach (Transform t in Source.transform)
		{
			from.Add(t);
		}

		var to = new List<Transform>(this.Target.transform.childCount);
		foreach (Transform t in this.Target.transform)
		{
			to.Add(t);
		}

        foreach (Transform t in from)
        {
            var act = new Step();
            this.Steps.Add(act);

            var pos = t.position;
            // A squared distance of at most 0.02 means the two children lie within about 0.14
            // units of each other. The first match wins and is removed from the candidates, so
            // each Target child pairs with at most one Source child.
            var targetT = to.Find(t0 => (t0.position - pos).sqrMagnitude <= 0.02f);
            if (targetT == null)
            {
                act.Kind = StepKind.Disable;
                act.TargetA = t;
            }
            else
            {
                act.Kind = StepKind.Replace;
                act.TargetA = t;
                act.TargetB = targetT;

                to.Remove(targetT);
            }
        }

	    // Target children that no Source child claimed are appended last as Enable steps, so they
	    // pop in after all removals and swaps.
	    foreach (Transform t in to)
	    {
            this.Steps.Add(new Step()
            {
                Kind = StepKind.Enable,
                TargetA = t
            });
	    }
	}
}
