/*
 * Plays AnimationName on every target's view object and every UI target, then completes without
 * waiting for the animation. An Animator found in the object's children takes priority over a
 * Spine SkeletonAnimation. If neither exists, a warning is logged.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Проиграет анимацию по имени у целей
/// </summary>
public class TutorialActionPlayAnim : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/PlayAnim";

	public enum Mode
	{
		Animation,
		Trigger,
		Bool
	}
	public Mode UsageMode = Mode.Animation;

	public string AnimationName = "idle";

	[ConditionVisible("UsageMode", "Bool")]
	public bool IsEnabled = true;

	protected override string Autoname()
	{
		return "PlayAnim: " + AnimationName;
	}
	
	protected override void Begin()
	{
		foreach(var t in Owner.Targets)
		{
			PlayOn(t.ViewGameObject);
		}
		foreach(var g in Owner.UITargets)
		{
			PlayOn(g);
		}
		Complete();
	}
	private void PlayOn(GameObject _target)
	{
		if(_target == null)
			return;
		Animator animator = _target.GetComponentInChildren<Animator>();
		if(animator != null)
		{
			int hash = Animator.StringToHash(AnimationName);
			// Animation mode plays a layer-0 state looked up by name hash. Trigger and Bool modes
			// set the Animator parameter with that name, and Bool mode uses IsEnabled as the
			// value.
			switch(UsageMode)
			{
			case Mode.Animation:
				if(animator.HasState(0, hash))
				{
					animator.Play(hash);
				}
				else
				{
					Debug.LogWarning("Object " + _target.name + " does not have animaion with name " + AnimationName);
				}
				break;
			case Mode.Trigger:
				animator.SetTrigger(hash);
				break;
			case Mode.Bool:
				animator.SetBool(hash, IsEnabled);
				break;
			}
			return;
		}

		SkeletonAnimation sanim = _target.GetComponentInChildren<SkeletonAnimation>();
		if(sanim != null)
		{
			// Spine ignores UsageMode and simply switches to the named animation.
			sanim.AnimationName = AnimationName;
			return;
		}

		Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
	}
}
