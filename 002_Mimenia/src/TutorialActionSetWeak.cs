/*
 * Copies its IsWeak flag onto the owning tutorial and completes immediately.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionSetWeak : TutorialAction
{
	public const string Name = "Misc/SetWeak";
	public const string Description = "Слабые туториалы не препятствуют сохранению игры.";

	public bool IsWeak = true;

	protected override void Begin()
	{
		Owner.IsWeak = IsWeak;
		Complete();
	}
}
