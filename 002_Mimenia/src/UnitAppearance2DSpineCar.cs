/*
 * Spine version of the vehicle appearance. Each move compares the target with the camera's up and
 * right axes to choose a forward or back drive animation and to set Reverted. Stopping shows the
 * idle animation for the last chosen direction. The skeleton is looked up among the children when
 * Reset runs, and again in Awake if it is still unassigned. Unlike the animator version, playback
 * speed is never adjusted.
 */
using UnityEngine;

[RequireComponent(typeof(Billboard))]
[ExecuteInEditMode]
public class UnitAppearance2DSpineCar : UnitAppearance
{
    public SkeletonAnimation skeleton;

    private Vector3 up;
    
    public string AnimFwdMove = "edet_levo";
    public string AnimBackMove = "edet_pravo";
    public string AnimFwdIdle = "stoit_levo";
    public string AnimBackIdle = "stoit_pravo";

    private bool isDown = true;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor, so the field starts
    /// filled from the children, inactive ones included.
    /// </summary>
    private void Reset()
    {
        this.skeleton = GetComponentInChildren<SkeletonAnimation>(true);
    }

    protected override void Awake()
    {
        if (!this.skeleton) this.skeleton = GetComponentInChildren<SkeletonAnimation>(true);

        this.Transform = this.transform;

        if (this.ScalingNode == null)  this.ScalingNode = this.Transform;
        

        this.right = Camera.main.transform.right;
        // Both camera axes are captured once at Awake, so direction checks keep using the camera
        // orientation from that moment.
        this.up = Camera.main.transform.up;
    }
    
    public override void TriggerState(int activeStateID)
    {
    }
    
    protected override void CheckAnimDirection(Vector3 targetPosition)
    {
        Vector3 delta = targetPosition - this.Transform.position;

        float dotRight = Vector3.Dot(this.right, delta);
        float dotUp = Vector3.Dot(this.up, delta);

        // Offsets under 0.001 on both axes keep the previous direction and facing.
        if (Mathf.Abs(dotRight) < 0.001f && Mathf.Abs(dotUp) < 0.001f)   return;
        this.isDown = dotUp < 0;

        // Example: moving up and left gives dotUp > 0, so isDown is false, and dotRight < 0, so
        // Reverted = false ^ true = true.
        this.Reverted = (dotRight > 0) ^ !(this.isDown);
    }
    
    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        this.skeleton.AnimationName = isDown ? AnimFwdMove : AnimBackMove;
    }
    
    public override void OnStop()
    {
        // Uses isDown from the last move with a noticeable offset; before any move it starts true,
        // so the forward idle plays.
        this.skeleton.AnimationName = isDown ? AnimFwdIdle : AnimBackIdle;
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
