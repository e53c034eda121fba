/*
 * Closes the given window if it is open, or every window when none is set, then completes.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionUIClose : TutorialAction
{
	public const string Name = "Windows/CloseWindow";
	public WindowBase Target;

	protected override void Begin()
	{
		if (Target == null)
		{
			GUIManager.Instance.CloseAllWindows(true);
		}
		else if (Target.IsOpened)
		{
			Target.Close(false);
		}

		Complete();
	}
}
