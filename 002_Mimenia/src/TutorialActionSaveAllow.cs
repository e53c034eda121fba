/*
 * Allows or blocks saving through Player.CanSave. The static handler is always removed first, so
 * repeated runs never register it more than once.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionSaveAllow : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/SaveAllow";

	public bool IsAllowed;

	protected override void Begin()
	{
		Player.CanSave -= BlockSave;

		if(!IsAllowed)
		{
			Player.CanSave += BlockSave;
		}

		Complete();
	}

	private static void BlockSave(ref bool _canSave)
	{
		_canSave = false;
	}
}
