/*
 * On enable, every animator in Targets plays OffAnim. Show switches them all to OnAnim and returns
 * no coroutine.
 */
using UnityEngine;

public class AnimSwitcher : BatchAnimatorBase
{
	public Animator[] Targets;
	public string OffAnim;
	public string OnAnim;


	void OnEnable ()
	{
		foreach (var target in Targets)
		{
			target.Play (OffAnim);
		}
	}

	public override Coroutine Show ()
	{
		foreach (var target in Targets)
		{
			target.Play (OnAnim);
		}

		return null;
	}
}
