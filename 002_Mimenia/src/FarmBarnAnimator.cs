/*
 * Animates one unit of a farm owned by a FarmBarnAnimatorsController. For non-animal farms, each
 * state plays an animator state whose name is built from the farm's AnimatorName. For animals,
 * states set IsHungry and IsReady, fire an Idle trigger, and either stop walking or start a walk
 * along the farm's path. The walk picks a target inside a path node's collider away from sibling
 * animators, then steps toward it while pushing off overlapping siblings. If the unit gets stuck
 * for a second, it reroutes from the nearest node. currentState and inProcess are shared by all
 * the start and stop entry points.
 */
using UnityEngine;using System.Collections;
using Mimenia.SDK;
using Random = Mimenia.SDK.Random;

public class FarmBarnAnimator : MonoBehaviour
{
    public bool inProcess;

    Animator anim;
    /// <summary>
    /// Caches the Animator on first use, preferring one on this object and otherwise taking one
    /// from a child.
    /// </summary>
    private Animator animator
    {
        get
        {
            if (anim != null)
                return anim;

            if (GetComponent<Animator>() == null)
                anim = GetComponentInChildren<Animator>();
            else
                anim = GetComponent<Animator>();

            return anim;
        }
    }

    public FarmBarnAnimatorsController Owner;

    [SerializeField]
    private FarmBarnAppearance appearance;

    public FarmBarmAnimState currentState = FarmBarmAnimState.idle;

    /// <summary>
    /// Formatted with AnimatorName and subState; for example, "wheat" and 2 give "grow_wheat_2".
    /// </summary>
    public const string grow = "grow_{0}_{1}";
    public const string ready = "ready_";
    public const string harwest = "harvest_";
    public const string idle = "idle";

    public static event System.Action<FarmBarnAnimator> OnClick;

    public void SwitchToState(string _animName)
    {
        // Without a controller there are no states. A name missing from layer 0 logs a warning
        // instead of playing.
        if (animator.runtimeAnimatorController == null)
            return;
        if (animator.HasState(0, Animator.StringToHash(_animName)))
            animator.Play(_animName);
        else
            Debug.LogWarning("Animation with name " + _animName + " is not found");
    }

    public void SetBool(string _name, bool _value)
    {
        // Both SetBool and SetTrigger do nothing while Owner is unset.
        if (Owner != null)
            animator.SetBool(_name, _value);
    }

    public void SetTrigger(string _trigger)
    {
        if (Owner != null)
            animator.SetTrigger(_trigger);
    }

    public void StartAnimation(FarmBarmAnimState state, int subState = 1)
    {
        // currentState and inProcess are set even when Owner is null, so TryStartAnimation will
        // then treat this state as already reached.
        currentState = state;
        inProcess = true;

        if (Owner != null)
        {
            if (!Owner.Farm.IsAnimal)
            {
                switch (state)
                {
                    case FarmBarmAnimState.grow:
                        SwitchToState(string.Format(grow, Owner.Farm.AnimatorName, subState));
                        break;

                    case FarmBarmAnimState.harvest:
                        SwitchToState(harwest + Owner.Farm.AnimatorName);
                        break;

                    case FarmBarmAnimState.ready:
                        SwitchToState(ready + Owner.Farm.AnimatorName);
                        break;
                    default:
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

                        MoveAround(Owner.Farm.GetPath());
                        break;

                    case FarmBarmAnimState.harvest:
                        SetBool("IsHungry", true);
                        SetBool("IsReady", false);
                        SetTrigger("Idle" + Random.Range(1, 4));
                        StopWalking();
                        break;

                    case FarmBarmAnimState.ready:
                        SetBool("IsHungry", false);
                        SetBool("IsReady", true);
                        SetTrigger("Idle" + Random.Range(1, 4));
                        StopWalking();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public bool TryStartAnimation(FarmBarmAnimState state, int subState = 1)
    {
        // Returns false without side effects when the unit is already in the requested state.
        if (currentState == state)
            return false;

        inProcess = true;
        StartAnimation(state, subState);
        return true;
    }

    public void TryStartAnimation(int subState)
    {
        // This overload acts only while a process is already running. It replays grow with the new
        // subState.
        if (!inProcess)
            return;

        inProcess = true;
        StartAnimation(FarmBarmAnimState.grow, subState);
    }

    public void StopAnimation()
    {
        // Returns to idle only for non-animal farms with no process running; animals keep their
        // bool-driven state.
        if (Owner != null)
            if (!Owner.Farm.IsAnimal)
                if (!inProcess)
                    SwitchToState(idle);
    }

    public void MouseEnter(bool startJob = true)
    {
        if (Owner.Farm != null)
        {
            inProcess = true;

            FarmBarmAnimState newState;

            // startJob selects grow and its absence selects harvest. An unchanged state returns
            // early, which also skips Owner.StartGrowAnim.
            if (startJob)
                newState = FarmBarmAnimState.grow;
            else
                newState = FarmBarmAnimState.harvest;

            if (currentState == newState)
                return;

            StartAnimation(newState);

            if (!Owner.Farm.IsAnimal)
                Owner.StartGrowAnim(currentState, this);
        }
    }

    #region Move Around

    public Transform Trans
    {
        get
        {
            return transform;
        }
    }

    public Vector3 myPosition
    {
        get
        {
            return transform.position;
        }
    }

    public bool IsMoving
    {
        get;
        protected set;
    }

    public void StopWalking()
    {
        IsMoving = false;
        // Ends any running WalkingRoutine, along with every other coroutine started on this
        // component.
        StopAllCoroutines();

        MoveStop();
    }

    private void MoveStop()
    {
        appearance.OnStop();
    }

    void MoveAround(UnitPath _pathData, BoxCollider _firstPoint = null)
    {
        // Stopping first ensures only one walking routine runs at a time.
        StopWalking();
        StartCoroutine(WalkingRoutine(_firstPoint, _pathData));
    }

    private float GetSpeed()
    {
        return Owner.speed;
    }

    private float GetSize()
    {
        // With 0.5, a target closer than 1.25 to a sibling is rejected, and a sibling closer than
        // 0.5 pushes this unit away.
        return 0.5F;
    }

    private void MoveStart(Vector3 targetPosition, Vector3 startPosition)
    {
        appearance.OnMove(targetPosition, startPosition);
    }

    private void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        // MoveTowards never overshoots, so localPosition eventually equals the destination exactly
        // and the step loop ends.
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
    }

    private IEnumerator WalkingRoutine(BoxCollider currentPoint, UnitPath _pathData)
    {
        Transform trans = transform;
        BoxCollider previousPoint = null;
        if (currentPoint == null)
        {
            // With no starting node given, the walk begins at a random node of the path.
            currentPoint = _pathData.GetRandom().Point;
        }
        float speed = GetSpeed();
        float size = GetSize();
        FarmBarnAnimator[] units = Owner.animators;
        while (true)
        {
            int fails = 0;
            bool failed = false;
            Vector3 destination;

            while (true)
            {
                destination = currentPoint.GetRandomPoint(true, true, trans.parent);

                bool fail = false;
                foreach (var unit in units)
                {
                    if (unit == this)
                        continue;

                    Vector3 dst = destination - unit.gameObject.transform.localPosition;
                    if (dst.magnitude < size + 0.75F)
                    {
                        fail = true;
                        break;
                    }
                }

                // fails counts retries up to 5, so after six crowded candidates the last one is
                // used anyway.
                if (!fail || fails >= 5)
                    break;
                else
                    fails++;
            }
            float failTimeout = 0;
            float distPrev = float.MaxValue;

            IsMoving = true;

            MoveStart(destination, transform.localPosition);

            while (trans.localPosition != destination && IsMoving)
            {
                MoveStep(trans, destination, speed);

                // dstFloat ends up as the distance to the last sibling checked, and that value
                // feeds the stuck check.
                float dstFloat = float.MaxValue;
                bool isCollided = false;
                foreach (var unit in units)
                {
                    if (unit == this)
                        continue;

                    // This compares local positions, like the target check above.
                    Vector3 dst = trans.localPosition - unit.gameObject.transform.localPosition;
                    dstFloat = dst.magnitude;
                    if (dstFloat < size)
                    {
                        isCollided = true;
                        // The push grows with the overlap. For example, size 0.5 at distance 0.3
                        // moves the unit by dst × 0.2 × deltaTime × 3, away from the sibling.
                        trans.localPosition += dst * Mathf.Max(0, (size - dstFloat)) * Time.deltaTime * 3;
                    }
                }
                //check if I'm stuck
                if (isCollided && distPrev >= dstFloat)
                    failTimeout += Time.deltaTime;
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
                previousPoint = currentPoint;
                // A failed step reroutes from the node nearest the world position, keeping the
                // stuck node as the previous one.
                currentPoint = _pathData.GetNearest(trans.position);
            }

            UnitPath.NodeData node = _pathData.GetNext(currentPoint, previousPoint);
            // A failed step shortens the wait to 5%; for example, a range of 2 to 4 s becomes 0.1
            // to 0.2 s.
            yield return new WaitForSeconds(Random.Range(node.WaitMin, node.WaitMax) * (failed ? 0.05f : 1f));

            // The nodes advance so that the next GetNext call receives the node just left.
            previousPoint = currentPoint;
            currentPoint = node.Point;
        }
    }

    #endregion Move Around
}
