/*
 * Switches the owning tutorial to the Target stage; Begin itself never calls Complete.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionGoTo : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/GoTo";
	public TutorialStage Target;

	protected override void Begin()
	{
		Owner.StateChange(Target);
	}
}
