/*
 * Plays Spine skeleton animations by name rather than through an animator. Moving sets "walk"
 * after updating facing, stopping picks a random idle name, and custom animations simply replace
 * the current name. Awake prepares the skeleton, transform, scaling node and camera axis itself
 * and does not call the base Awake.
 */
using UnityEngine;

public class UnitAppearance2DSpine : UnitAppearance
{
    [HideInInspector]
    public SkeletonAnimation skeleton;

    protected override void Awake()
    {
        this.skeleton = GetComponent<SkeletonAnimation>();
        // Falls back to a child, inactive ones included, when this object has no
        // SkeletonAnimation.
        if (!this.skeleton)     this.skeleton = GetComponentInChildren<SkeletonAnimation>(true);

        this.Transform = this.transform;
        
        if (this.ScalingNode == null)  this.ScalingNode = this.Transform;
        
        // The camera's right axis is read only once, so later camera rotation does not change
        // direction checks.
        this.right = Camera.main.transform.right;
    }
    
    public override void PlayCustomAnimation(string animationName, bool turnToPlayer = true)
    {
        if (!this.skeleton)  return;

        this.skeleton.AnimationName = animationName;
    }
    
    public override void TriggerState(int activeStateID)
    {
    }
    
    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);

        this.skeleton.AnimationName = "walk";
    }
    
    public override void OnStop()
    {
        // The idle state names serve directly as Spine animation names; the list must not be
        // empty.
        this.skeleton.AnimationName = this.idleAnimationStates[Random.Range(0, this.idleAnimationStates.Count)];
    }
    
    public override void OnDeath()
    {}
    
    public override void OnAttack(Vector3 position)
    {}
    
    public override void OnPause()
    {}
    
    public override void TurnToPlayer()
    {}

    public override void Flash()
    {}
}
