/*
 * Sets the same Speed on the TownUnit of every entity and UI target, skipping null objects and
 * those without the component, then completes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionUnitSpeed : TutorialAction
{
    public const string Name = "Misc/UnitSetSpeed";
	public float Speed = 1f;


    protected override void Begin()
	{
		foreach (var entity in Owner.Targets)
		{
			Apply(entity.ViewGameObject);
		}

		foreach (var ui in Owner.UITargets)
		{
			Apply(ui);	
		}
		Complete();
	}

	private void Apply(GameObject _object)
	{
		TownUnit unit = _object != null ? _object.GetComponent<TownUnit>() : null;
		if (unit == null)
		{
			return;
		}
		unit.Speed = Speed;
	}
}
