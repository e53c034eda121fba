/*
 * Animates one crop, barn or animal under a PromoFarmBarnAnimatorsController Owner. For non-animal
 * owners, StartAnimation maps grow, harvest and ready to Animator state names built from the
 * owner's AnimatorName and plays a state only if it exists. For animals, it sets the IsHungry and
 * IsReady bools, fires a random Idle trigger, and starts or stops a walking coroutine. That
 * coroutine picks a random uncrowded point in the current path node's box, walks there while
 * pushing away from overlapping units, waits, then moves on to the next node.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class PromoFarmBarnAnimator : MonoBehaviour
{
    public static event Action<FarmBarnAnimator> OnClick;

    void Reset()
    {
        appearance = GetComponentInChildren<FarmBarnAppearance>();
    }

    public Vector3 myPosition
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Filled with AnimatorName and subState, so "X" with subState 2 gives "grow_X_2".
    /// </summary>
    public const string grow = "grow_{0}_{1}";
    public const string ready = "ready_";
    public const string harwest = "harvest_";
    public const string idle = "idle";

    public bool inProcess = false;
    public FarmBarmAnimState currentState = FarmBarmAnimState.idle;
    private Animator anim;

    public PromoFarmBarnAnimatorsController Owner;

    [SerializeField] private FarmBarnAppearance appearance;

    private Animator animator
    {
        get
        {
            // Uses this object's Animator if present, otherwise the first one found in children,
            // and caches it once found. If none is found, the lookup is repeated on every access.
            return anim ??
                   (anim = (GetComponent<Animator>() == null ? GetComponentInChildren<Animator>() : GetComponent<Animator>()));
        }
    }

    public void SwitchToState(string _animName)
    {
        // Without a controller there are no states to check, so the call is skipped.
        if (animator.runtimeAnimatorController == null)
        {
            return;
        }
        // Checks layer 0 for the hashed name so Play is only called on an existing state. A
        // missing name just logs a warning.
        if (animator.HasState(0, Animator.StringToHash(_animName)))
        {
            animator.Play(_animName);
        }
        else
        {
            Debug.LogWarning("Animation with name " + _animName + " is not found");
        }
    }

    public void SetBool(string _name, bool _value)
    {
        if (Owner != null)
        {
            animator.SetBool(_name, _value);
        }
    }

    public void SetTrigger(string _trigger)
    {
        if (Owner != null)
        {
            animator.SetTrigger(_trigger);
        }
    }

    public void StartAnimation(FarmBarmAnimState state, int subState = 1)
    {
        // The state and inProcess are recorded even when Owner is null and nothing plays.
        currentState = state;
        inProcess = true;

        if (Owner != null)
        {
            if (Owner.IsAnimal == false)
            {
                switch (state)
                {
                    case FarmBarmAnimState.grow:
                        SwitchToState(string.Format(grow, Owner.AnimatorName, subState));
                        break;

                    case FarmBarmAnimState.harvest:
                        SwitchToState(harwest + Owner.AnimatorName);
                        break;

                    case FarmBarmAnimState.ready:
                        SwitchToState(ready + Owner.AnimatorName);
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case FarmBarmAnimState.grow:
                        SetBool("IsHungry", false);
                        SetBool("IsReady", false);
                        MoveAround(Owner.GetPath());
                        break;

                    case FarmBarmAnimState.harvest:
                        SetBool("IsHungry", true);
                        SetBool("IsReady", false);
                        // The integer Random.Range excludes its maximum, so the trigger is Idle1,
                        // Idle2 or Idle3.
                        SetTrigger("Idle" + Random.Range(1, 4));
                        StopWalking();
                        break;

                    case FarmBarmAnimState.ready:
                        SetBool("IsHungry", false);
                        SetBool("IsReady", true);
                        SetTrigger("Idle" + Random.Range(1, 4));
                        StopWalking();
                        break;
                }
            }
        }
    }

    public bool TryStartAnimation(FarmBarmAnimState state, int subState = 1)
    {
        // Returns false without changing anything if the animator is already in the requested
        // state, so repeated calls do not restart it.
        if (currentState == state)
        {
            return false;
        }

        inProcess = true;
        StartAnimation(state, subState);
        return true;
    }

    public void TryStartAnimation(int subState)
    {
        // Restarts grow with the given subState only while inProcess is already true.
        if (!inProcess)
        {
            return;
        }

        inProcess = true;
        StartAnimation(FarmBarmAnimState.grow, subState);
    }

    public void StopAnimation()
    {
        // Only non-animal owners switch to idle, and only when inProcess is false.
        if (Owner != null && Owner.IsAnimal == false && inProcess == false)
        {
            SwitchToState(idle);
        }
    }

    public void MouseEnter(bool startJob = true)
    {
        inProcess = true;
        // startJob true selects grow and false selects harvest. If the animator is already in that
        // state, only inProcess changes.
        var needToSwitch = startJob ? FarmBarmAnimState.grow : FarmBarmAnimState.harvest;

        if (currentState == needToSwitch)
        {
            return;
        }

        StartAnimation(needToSwitch);

        // Non-animal owners then start the grow animation on this animator, passing the newly set
        // state.
        if (!Owner.IsAnimal) Owner.StartGrowAnim(currentState, this);
    }

    #region Animal

    public Transform Trans
    {
        get { return transform; }
    }

    public bool IsMoving { get; protected set; }

    public void StopWalking()
    {
        IsMoving = false;
        // Stopping all coroutines ends any running WalkingRoutine, and MoveStop tells the
        // appearance that movement has stopped.
        StopAllCoroutines();
        MoveStop();
    }

    void MoveStop()
    {
        appearance.OnStop();
    }

    void MoveAround(UnitPath _pathData, BoxCollider _firstPoint = null)
    {
        // Stopping first ensures that at most one WalkingRoutine runs on this component.
        StopWalking();
        StartCoroutine(WalkingRoutine(_firstPoint, _pathData));
    }

    float GetSpeed()
    {
        return Owner.speed;
    }

    float GetSize()
    {
        // Fixed collision radius used both when picking points and when pushing away.
        return 0.5f;
    }

    void MoveStart(Vector3 targetPosition, Vector3 startPosition)
    {
        appearance.OnMove(targetPosition, startPosition);
    }

    void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        // MoveTowards never overshoots, so the walk loop ends exactly when localPosition reaches
        // the destination.
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
    }

    IEnumerator WalkingRoutine(BoxCollider currentPoint, UnitPath _pathData)
    {
        var trans = transform;
        BoxCollider previousPoint = null;
        if (currentPoint == null)
        {
            currentPoint = _pathData.GetRandom().Point;
        }
        // Speed is read once, so a change to Owner.speed does not affect a walk already running.
        var speed = GetSpeed();
        var size = GetSize();
        var units = Owner.animators;
        float failTimeout;
        while (true)
        {
            //find destination without collision
            int fails = 0;
            bool failed = false;
            Vector3 destination;
            while (true)
            {
                // Up to six random points are tried: the first plus five retries. A point is
                // rejected if it lies within size + 0.75 = 1.25 of another unit's local position,
                // and the sixth point is kept even if it is crowded.
                destination = currentPoint.GetRandomPoint(true, true, transform.parent);
                var fail = false;
                foreach (var unit in units)
                {
                    if (unit == this)
                    {
                        continue;
                    }
                    var dst = destination - unit.gameObject.transform.localPosition;
                    if (dst.magnitude < size + 0.75f)
                    {
                        fail = true;
                        break;
                    }
                }
                if (!fail || fails >= 5)
                {
                    break;
                }
                fails++;
            }

            //movingToDestination
            failTimeout = 0;
            // Holds the previous frame's measured distance, so the loop can tell whether the units
            // are drifting apart.
            var distPrev = float.MaxValue;
            IsMoving = true;
            MoveStart(destination, transform.localPosition);
            while (trans.localPosition != destination && IsMoving)
            {
                MoveStep(trans, destination, speed);

                //детектим столкновения
                var dstFloat = float.MaxValue;
                var isCollided = false;
                foreach (var unit in units)
                {
                    if (unit == this)
                    {
                        continue;
                    }
                    var dst = (trans.localPosition - unit.gameObject.transform.position);
                    // dstFloat ends as the distance to the last other unit checked, and that value
                    // is what distPrev is compared against.
                    dstFloat = dst.magnitude;
                    if (dstFloat < size)
                    {
                        isCollided = true;
                        // Pushes this unit along dst in proportion to the overlap. At distance 0.3
                        // with size 0.5, the shift is dst × 0.2 × deltaTime × 3.
                        trans.localPosition += dst * Mathf.Max(0, (size - dstFloat)) * Time.deltaTime * 3;
                    }
                }

                //если детект долго находимся в столкновении, то фейлим движение
                if (isCollided && distPrev >= dstFloat)
                {
                    // Time spent collided while not separating adds up, and one second in total
                    // ends this leg as failed.
                    failTimeout += Time.deltaTime;
                }
                distPrev = dstFloat;
                if (failTimeout >= 1)
                {
                    failed = true;
                    break;
                }


                yield return null;
            }

            IsMoving = false;
            MoveStop();
            if (failed)
            {
                // After a failed leg, the walker continues from the path node nearest its world
                // position and records the blocked box as previous.
                previousPoint = currentPoint;
                currentPoint = _pathData.GetNearest(trans.position);
            }

            var node = _pathData.GetNext(currentPoint, previousPoint);
            // Waits a random time within the node's range, cut to 5% after a failure, so a 2–4 s
            // range becomes 0.1–0.2 s.
            yield return new WaitForSeconds(Random.Range(node.WaitMin, node.WaitMax) * (failed ? 0.05f : 1));

            // The node just used becomes previous, and it is passed to GetNext on the following
            // round.
            previousPoint = currentPoint;
            currentPoint = node.Point;
        }
    }
    #endregion
}
