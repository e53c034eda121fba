/*
 * Drives a 2D vehicle's animator from movement. Each move picks a forward or back clip by whether
 * the target lies below or above the camera's up axis, and sets Reverted from which side the
 * target lies on. Playback speed scales with the step length, and stopping plays the idle clip
 * that matches the last chosen direction.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitAppearance2DMechCar : UnitAppearance
{
    private Vector3 up;
    public string AnimFwdMove = "edet_levo";
    public string AnimBackMove = "edet_pravo";
    public string AnimFwdIdle = "stoit_levo";
    public string AnimBackIdle = "stoit_pravo";

    private bool isDown = true;

    protected override void Awake()
    {
        base.Awake();

        this.up = Camera.main.transform.up;
    }
    
    protected override void CheckAnimDirection(Vector3 targetPosition)
    {
        Vector3 delta = targetPosition - this.Transform.position;

        float dotRight = Vector3.Dot(this.right, delta);
        float dotUp = Vector3.Dot(this.up, delta);

        // A target within 0.001 of the current position on both camera axes leaves isDown and
        // Reverted as they were, so the last facing is kept while standing still.
        if (Mathf.Abs(dotRight) < 0.001f && Mathf.Abs(dotUp) < 0.001f)   return;
        this.isDown = dotUp < 0;

        // Example: moving down and right gives isDown true and dotRight > 0, so Reverted = true ^
        // false = true; moving up and right gives true ^ true = false.
        this.Reverted = (dotRight > 0) ^ !(this.isDown);
    }

    public override void TriggerState(string _stateName)
    {
        this.animator.speed = 1f;
        this.animator.Play(_stateName);
    }
    
    public override void OnMove(Vector3 position, float speed = 1)
    {
        Vector3 delta = position - this.Transform.position;
        // The rate is 60 × step length ÷ speed, capped at 1, and a non-positive speed is replaced
        // by 3. Example: a 0.01 step at speed 1 gives 0.6.
        this.animator.speed = (Mathf.Min(1, 60 * delta.magnitude / (speed > 0f ? speed : 3)));

        this.CheckAnimDirection(position);

        this.animator.Play(isDown ? AnimFwdMove : AnimBackMove);
    }
    
    public override void OnStop()
    {
        if (this.animator == null)	return;
        
        this.animator.speed = 1f;

        this.animator.Play(isDown ? AnimFwdIdle : AnimBackIdle);
    }
    
    public override void OnDeath() {}
    
    public override void OnAttack(Vector3 position)
    {
    }
    
    public override void OnPause() {}
    
    public override void TurnToPlayer() {}

    public override void Flash() {}
}
