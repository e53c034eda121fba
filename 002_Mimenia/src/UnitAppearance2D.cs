/*
 * Plays sprite clips named by action plus direction, such as "walk_down". It chooses up, side or
 * down from the target's angle and mirrors the x scale for the other side. OnMove turns toward the
 * target and walks, and OnStop returns to standing.
 */
using UnityEngine;

public class UnitAppearance2D : UnitAppearance
{
    public enum anim
    {
        _default,
        walk,
        hit,
        stay
    }

    public enum direct
    {
        _up,
        _side,
        _down
    }


    protected anim curAnimation;
    private bool _reverted = false;
    private direct curDirection = direct._down;

    protected override void Awake()
    {
        base.Awake();
        
        ChangeAnim(anim.stay);

        if (_reverted) base.transform.localScale = new Vector3(-1f, 1f, 1f);
    }

    protected override void CheckAnimDirection(Vector3 targPosition)
    {
        // The offset is rotated 226 degrees about Y before Atan2 gives an angle in radians from -π
        // to π, whose sign picks the mirrored side. For example, a rotated offset of (1, 0, 1)
        // gives 0.785, which means up and mirrored.
        Vector3 delt = Quaternion.Euler(new Vector3(0, 226, 0)) * ((Vector3)targPosition - base.transform.position);
        float angle = Mathf.Atan2(delt.z, delt.x);
        reverted = angle >= 0;
        angle = Mathf.Abs(angle);
        if (angle < 1.25)
        {
            ChangeAnimDirection(direct._up);
        }
        else if (angle < 2)
        {
            ChangeAnimDirection(direct._side);
        }
        else
        {
            ChangeAnimDirection(direct._down);
        }
    }

    public void ChangeAnim(anim animId)
    {
        // hit always restarts. Any other action plays only when it changes.
        if (animId == curAnimation && animId != anim.hit) return;
        curAnimation = animId;
        // The enum names join into the clip name: walk and _side give "walk_side".
        PlayAnim(curAnimation + curDirection.ToString(), 1, curAnimation != anim.hit);
    }

    public virtual void ChangeAnimDirection(direct dirId)
    {
        if (dirId == curDirection) return;
        curDirection = dirId;
        PlayAnim(curAnimation + curDirection.ToString(), 1, curAnimation != anim.hit);
    }

    protected void PlayAnim(string animName, float speed, bool random)
    {
        // The requested speed moves halfway from 1: a speed of 1 stays 1, and 3 becomes 2.
        animator.speed = Mathf.Lerp(1, speed, 0.5f);
        // A zero fade switches at once on layer 0. Clips other than hit start at a random
        // normalized time; hit starts from the beginning.
        animator.CrossFade(animName, 0f, 0, random ? Random.value : 0f);
    }

    protected virtual bool reverted
    {
        set
        {
            // This lowercase setter is separate from the base Reverted. It toggles the sign on the
            // object's own transform, and only when the state changes.
            if (_reverted == value) return;

            Vector3 scale = base.transform.localScale;
            scale.x *= -1;
            base.transform.localScale = scale;

            _reverted = value;

        }
    }
    
    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        
        ChangeAnim(anim.walk);
    }

    public override void OnStop()
    {
        ChangeAnim(anim.stay);
    }
    public override void OnDeath() {}

    public override void OnAttack(Vector3 position) {}

    public override void OnPause() {}

    public override void TurnToPlayer()
    {
        ChangeAnimDirection(direct._down);
    }

    public override void Flash() {}
}
