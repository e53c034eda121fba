using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// This action will find in tutorial object GameObject associated with entity item data and set its as UI.
/// </summary>
public class TutorialActionSelectReceipe : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/UISelectReceipe";
	public const string Description = "Указывает рецепт интерфейса в качетсве цели. Окно производства уже должно быть открыто на этот момент";

	public ItemData Data;

	protected override void Begin()
	{
		// Setup UI Target
		Owner.UITargets.Clear();
		GameObject go = UIFeedBase.GetItemObject(Data);
		if(go == null)
		{
			Debug.LogWarning("No recepie for item found! Abort!");
		}
		else
		{
			Owner.UITargets.Add(go);
		}
		// Camera limits are refreshed since they depend on the new UI targets.
		GameCamera.UpdateRestrictions();
		Complete();
	}

}
