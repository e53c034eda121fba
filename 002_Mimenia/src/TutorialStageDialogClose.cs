/*
 * Hides the tutorial dialog window and completes. Weak is not serialized, so it stays false unless
 * set at runtime.
 */
using System;
using Mimenia.SDK.Tutorial;

public class TutorialStageDialogClose : TutorialAction
{
	public const string Name = "Windows/DialogClose";
	public const string Description = "Скрывает окно диалогов.";

	[NonSerialized]
	public bool Weak;


	protected override void Begin()
	{
		UITutorialInterface.Hide(Weak);
		Complete();
	}
}
