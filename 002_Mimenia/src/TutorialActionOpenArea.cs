/*
 * Opens the area at areaIndex through Set(true, true) and completes; areaIndex must be a valid
 * index into AreaManager.instance.Areas.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionOpenArea : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/OpenArea";

	[Tooltip("территория, которую нужно открыть")]
	public int areaIndex;

	protected override void Begin()
	{
		AreaManager.instance.Areas[areaIndex].Set(true, true);
		Complete();
	}
}
