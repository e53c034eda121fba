/*
 * Completes after a delay of Seconds; its auto-name reads, for example, "for 1 seconds".
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionWait : TutorialAction
{
	public const string Name = "Misc/Wait";
	public float Seconds = 1f;

	protected override string Autoname()
	{
		return base.Autoname() + " for " + Seconds + " seconds";
	}

	protected override void Begin()
	{
		CompleteDelayed(Seconds);
	}
}
