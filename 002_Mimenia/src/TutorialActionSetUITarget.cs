/*
 * Replaces the owning tutorial's UI targets with the configured objects, leaving entity targets
 * untouched, then refreshes camera restrictions and completes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSetUITarget : TutorialAction
{
	public const string Name = "Targets/UISelect";
	public const string Description = "Указывает элемент интерфейса в качетсве цели.";
	

	public GameObject[] Data = new GameObject[1];

	protected override void Begin()
	{
		Owner.UITargets.Clear();
		Owner.UITargets.AddRange(Data);
		GameCamera.UpdateRestrictions();
		Complete();
	}
}
