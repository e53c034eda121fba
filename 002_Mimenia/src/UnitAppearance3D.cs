/*
 * Animates a 3D unit through its animator while turning its transform toward targets. Awake adds
 * two FloatLinearTweener components. One eases the speed toward the requested value on moves and
 * reverses on stops. The other blends the shape's material color between black and white when
 * Flash is called. Turning runs as one named coroutine that every Turn, pause or death cancels
 * first. Death also disables the animator after a delay.
 */
using System.Collections;
using UnityEngine;

public class UnitAppearance3D : UnitAppearance
{
    [SerializeField]
    private Renderer shape;
    
    private const float angularSpeed = 4;

    private FloatLinearTweener speedTweener;
    private FloatLinearTweener flashTweener;

    private readonly Color flashColor = Color.white;
    private readonly Color tintColor = Color.black;
    
    protected override void Awake()
    {
        base.Awake();

        this.SetToFlash();
        this.SetSpeedControl();
    }

    private void SetSpeedControl()
    {
        this.speedTweener = this.gameObject.AddComponent<FloatLinearTweener>();
        // The value callback copies each tweened value into the base speed field.
        this.speedTweener.Set(0.0f, 0.0f, 1.0f, 1.5f, 1.0f, value => { this.speed = value; }, null);

        // Starts the tweener at the unit's current speed, so the first move does not begin from
        // another value.
        this.speedTweener.value = this.speed;
    }

    public override void OnMove(Vector3 position, float targetSpeed = 1)
    {
        if (!this.animator)     return;

        // accelerate if needed
        if (this.speedTweener.value != targetSpeed)
        {
            // Only the end value is retargeted before playing forward; the guard above skips this
            // when the speed already matches.
            this.speedTweener.to  = targetSpeed;
            this.speedTweener.PlayForward();
        }
        
        this.Turn(position);
        this.TriggerState(Hash.idMove);
    }

    public override void OnStop()
    {
        if (!this.animator)     return;
        
        if (this.speedTweener.value != 0.0f)
        {
            this.speedTweener.PlayReverse();
        }
        
        // The idle state is a random entry of idleAnimationStates mapped through
        // customStateToHash. The list must not be empty, and every name in it must be a key.
        this.TriggerState(UnitAppearance.customStateToHash[this.idleAnimationStates[Random.Range(0, this.idleAnimationStates.Count)]]);
    }
    
    public override void OnDeath()
    {
        if (!this.animator)     return;
        
        this.StopTurning();

        this.TriggerState(Hash.idDead);
        
        // The animator is disabled 2.5 seconds after the dead state is triggered, so the unit
        // stops animating after that.
        StartCoroutine(this.DisposeRoutine());
    }
    
    public override void OnPause()
    {
        if (!this.animator)     return;

        this.StopTurning();

        this.TriggerState(0);
    }
    
    private IEnumerator DisposeRoutine()
    {
        yield return new WaitForSeconds(2.5f);
        animator.enabled = false;
    }

    public override void OnAttack(Vector3 position)
    {
        if (!this.animator)     return;

        this.Turn(position);

        this.TriggerState(Hash.idAttack);
    }

    public void Turn(Vector3 target)
    {
        // Stopping by name first keeps at most one TurnRoutine running. The string form of
        // StartCoroutine is what allows StopCoroutine by name to find it.
        StopCoroutine("TurnRoutine");
        StartCoroutine("TurnRoutine", target);
    }

    public void StopTurning()
    {
        StopCoroutine("TurnRoutine");
    }

    private IEnumerator TurnRoutine(Vector3 target)
    {
        var targetRotation = Quaternion.LookRotation(target - transform.position, Vector3.up);

        // Only yaw is kept, so the unit never tilts toward targets above or below it.
        targetRotation.eulerAngles = new Vector3(0.0f, targetRotation.eulerAngles.y, 0.0f);

        while (targetRotation != transform.rotation)
        {
            // Each frame covers a fixed fraction of the remaining angle, deltaTime × 4; at 60 fps
            // that is about 6.7%. The loop ends once the rotations compare equal.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * angularSpeed);
            yield return null;
        }
    }
    
    public override void TurnToPlayer()
    {
        // A point 1000 units out along the +X/+Z diagonal gives a nearly fixed world facing
        // wherever the unit stands.
        this.Turn(new Vector3(1000.0f, 0.0f, 1000.0f));
    }

    private void SetToFlash()
    {
        this.flashTweener = this.gameObject.AddComponent<FloatLinearTweener>();
        this.flashTweener.Set(0.0f, 0.0f, 0.4f, 2.5f, 1.5f, value =>
        {
            // Reading shape.material gives this renderer its own material instance, so other
            // objects sharing that material are not tinted. A value of 0 gives black and 1 gives
            // white.
            this.shape.material.color = Color.Lerp(this.tintColor, this.flashColor, value);
        }, direction =>
        {
            // Whenever the tween reports a true direction, it is played in reverse.
            if (direction)  { this.flashTweener.PlayReverse(); }
        });

        this.flashTweener.ResetToBeginning();
    }

    public override void Flash()
    {
        this.flashTweener.PlayForward();
    }
}
