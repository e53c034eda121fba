/*
 * Switches navigator-driven movement on or off for each target that carries a TownUnit component,
 * covering both entity view objects and UI target objects. Entity targets without a view object,
 * and objects without the component, are skipped. The step completes at once.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionUnitNavigation : TutorialAction
{
    public const string Name = "Misc/UnitNavigationMode";
    public bool UseNavigator = true;

    protected override void Begin()
    {
        foreach (var entity in Owner.Targets)
        {
            if (entity.ViewObject == null)
            {
                continue;
            }

            TownUnit unit = entity.ViewObject.GetComponent<TownUnit>();
            if (unit != null)
            {
                unit.MoveAroundWithNavigator = UseNavigator;
            }
        }

        foreach (var ui in Owner.UITargets)
        {
            TownUnit unit = ui.GetComponent<TownUnit>();
            if (unit != null)
            {
                unit.MoveAroundWithNavigator = UseNavigator;   
            }
        }
        Complete();
    }
}
