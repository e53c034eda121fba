/*
 * Waits for one scene entity to be repaired. InitObjectives looks up the entity for Target and
 * abandons the quest when it is missing or does not implement IUnlockable. OnStart then completes
 * at once or subscribes to the entity's repair event, which OnEnd removes. GetObjectivesCorrect
 * returns null when the setup is usable and an error text otherwise.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// Восстановить сущность
/// </summary>
[Serializable]
public class QuestLogicRepairEntity : QuestLogic
{
    public new const string Name = "Quests/RepairEntity";
    public new const string Description = "Восстановить сущность, имеющую интерфейс EntityDatabase.IUnlockable";

    public EntityData Target;

    private EntityDatabase.IUnlockable ExistingTarget;
    
    protected override string Autoname()
    {
        return base.Autoname() + (Target != null ? ": " + Target.name : string.Empty);
    }

    public override void InitObjectives(bool _forced = false)
    {
        base.InitObjectives(_forced);
        EntityBase _e = Player.Current.Entities.GetEntity(Target);
        // The cast result decides abandonment, and the warning tells a missing entity apart from
        // one of the wrong type.
        ExistingTarget = _e as EntityDatabase.IUnlockable;
        if (ExistingTarget == null)
        {
            if (_e == null)
            {
                UnityEngine.Debug.LogWarning("Entity " + Target.name + " not found in scene!");
            }
            else
            {
                UnityEngine.Debug.LogWarning("Entity " + Target.name + " does not implement interface EntityDatabase.IUnlockable");
            }
            Abandon();
        }
    }

    public override string GetObjectivesCorrect()
    {
        if (Target == null)
        {
            return "Target is not specified";
        }

        // Checks the entity's behaviour type statically, so validation needs no scene instance.
        if (!typeof(EntityDatabase.IUnlockable).IsAssignableFrom(Target.GetBehaviour()))
        {
            return "Target does not implement interface EntityDatabase.IUnlockable";
        }

        return null;
    }

    protected override void OnStart()
    {
        if (ExistingTarget.IsRepaired)
        {
            Complete();
        }
        else
        {
            // Only subscribes when not already repaired; any later repair completes the objective
            // through CheckRepaired.
            ExistingTarget.OnRepaired += CheckRepaired;
        }
    }

    protected override void OnEnd()
    {
        ExistingTarget.OnRepaired -= CheckRepaired;
    }

    private void CheckRepaired()
    {
        Complete();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestRepairEntity", Target.name.CapitalLocalize()), null, Target.icon, ExistingTarget.IsRepaired);
    }

    public override void Show()
    {
        // The cast back holds because ExistingTarget was obtained from an EntityBase in the
        // player's entity list.
        ShowObject((EntityBase)ExistingTarget, false);
    }
}
