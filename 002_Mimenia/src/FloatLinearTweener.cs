/*
 * Moves a float linearly between from and to at a per-second speed and reports each new value
 * through onApplyValue. It overrides the Tweener hooks TweenForward and TweenReverse, and each
 * returns true once its end is reached. PlayForward and PlayReverse store forwardSpeed or
 * reverseSpeed in speed before handing off to the base class, so each direction keeps its own
 * rate.
 */
using UnityEngine;

public class FloatLinearTweener : Tweener
{
    public delegate void EventHandler(float value);

    public float                value;
    public float                from;
    public float                to;
    public float                speed;
    public float                forwardSpeed;
    public float                reverseSpeed;

    public EventHandler         onApplyValue;

    public FloatLinearTweener() { }

    public void Set(float value = 0,
                    float from = 0, float to = 1,
                    float forwardSpeed = 1, float reverseSpeed = 1,
                    EventHandler onApplyValue = null, Tweener.EventHandler onFinished = null)
    {
        this.value              = value;
        this.from               = from;
        this.to                 = to;
        this.forwardSpeed       = forwardSpeed;
        this.reverseSpeed       = reverseSpeed;
        this.onApplyValue       = onApplyValue;
        this.onFinished         = onFinished;
    }

    public override void ResetToBeginning()
    {
    	base.ResetToBeginning();

        // Snapping the value and applying it right away lets listeners see the jump without
        // waiting for a tween step.
        value = from;
        ApplyValue();
    }

    public override void SetToFinished()
    {
    	base.SetToFinished();

        value = to;
        ApplyValue();
    }

    public override void PlayForward()
    {
        speed = forwardSpeed;

        base.PlayForward();
    }

    public override void PlayReverse()
    {
        speed = reverseSpeed;

        base.PlayReverse();
    }

    protected override bool TweenForward()
    {
        return Tween(to);
    }

    protected override bool TweenReverse()
    {
        return Tween(from);
    }

    /// <summary>
    /// Steps value toward target by deltaTime times speed and clamps it so it never overshoots. For
    /// example, value 0.9, target 1, speed 1 and deltaTime 0.2 give 1.1, which is clamped to 1, so
    /// the method returns true. A value already at target is left alone but still applied.
    /// </summary>
    private bool Tween(float target)
    {
        if(value < target)
        {
            value += Time.deltaTime * speed;
            if(value > target) { value = target; }
        }
        else if(value > target)
        {
            value -= Time.deltaTime * speed;
            if(value < target) { value = target; }
        }

        ApplyValue();
        
        return (target == value);
    }

    public override void ApplyValue()
    {
        if(onApplyValue != null) { onApplyValue(value); }
    }
}
