/*
 * Drives a Mecanim animator through triggers. Moving sets the move trigger after updating facing,
 * and stopping sets the trigger of a random idle state.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Billboard))]
public class UnitAppearance2DPuppetMecanim : UnitAppearance
{
    public override void TriggerState(int activeStateID)
    {
        if (this.animator == null || !this.animator.isInitialized)  return;

        // reset all triggers
        var list = AllAnimationStates();
        // Clearing the triggers yielded by AllAnimationStates first stops a trigger left from an
        // earlier call firing along with the new one.
        while (list.MoveNext())
        {
            this.animator.ResetTrigger(list.Current);
        }
        this.animator.SetTrigger(activeStateID);
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        TriggerState(Hash.idMove);
    }
    
    public override void OnStop()
    {
        // The int overload of Random.Range excludes its upper bound, so every index is in range.
        // This needs a non-empty idle list whose names are all keys of customStateToHash.
        string idleStateName = this.idleAnimationStates[Random.Range(0, this.idleAnimationStates.Count)];
        this.TriggerState(UnitAppearance.customStateToHash[idleStateName]);
    }
    
    public override void OnDeath() {}
    
    public override void OnAttack(Vector3 position)
    {}
    
    public override void OnPause() {}
    
    public override void TurnToPlayer() {}

    public override void Flash() {}
}
