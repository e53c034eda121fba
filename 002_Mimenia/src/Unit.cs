/*
 * Moves a unit's transform in its parent's local space through coroutines: along a list of points,
 * along a Bezier path via iTween, wandering at random inside a rectangle, or stepping between the
 * box areas of a UnitPath while avoiding other units. Only one such routine is kept in
 * moveCoroutine, and every Move and MoveAround call first ends the running one through
 * StopWalking. All routines report through MoveStart, MoveStep and MoveStop, which forward the
 * target to the UnitAppearance and raise the OnMove and OnStop events. Pause sets IsPaused, and
 * while it is set the routines keep yielding frames without stepping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[SelectionBase]
public class Unit : MonoBehaviour
{
    protected Action<Unit> onStop;
    protected Action<Unit, Vector3> onMove;
    public Transform appearanceNode;
    public Transform appearancePrefab;
    public UnitAppearance appearance;
    public Transform bubbleNode;
    public Transform Trans;

    private EntityView _view;
    private Coroutine moveCoroutine;
    private Coroutine pauseRoutine;
    public bool IsPaused;
    /// <summary>
    /// Bounds in seconds of the random wait between points and between wander legs. UnitPath
    /// walking uses each node's own bounds instead.
    /// </summary>
    public float WaitMin = 1.5f;
    public float WaitMax = 4.5f;
    /// <summary>
    /// The offset still to cover toward the current target. MoveStep refreshes it, and start and
    /// stop reset it to zero. Other units read it in DoLocalAvoidance.
    /// </summary>
    protected Vector3 MoveVector = Vector3.zero;

    public event Action<Unit> OnStop
    {
        add { onStop += value; }
        remove { onStop -= value; }
    }

    public event Action<Unit, Vector3> OnMove
    {
        add { onMove += value; }
        remove { onMove -= value; }
    }

    /// <summary>
    /// Set when a move begins and cleared by StopWalking and OnDisable. The stepping loops end
    /// their leg early once it turns false.
    /// </summary>
    public bool IsMoving { get; protected set; }

    protected void SetupAppearance()
    {
        UnitAppearance.Despawn(appearance);
        // Without a prefab, an UnitAppearance on the unit's own object is used instead of a
        // spawned copy.
        appearance = appearancePrefab != null ? UnitAppearance.Spawn(appearanceNode, appearancePrefab) : GetComponent<UnitAppearance>();
    }
    
    protected virtual void Awake()
    {
        if (Trans == null) Trans = transform;

        // In Create, AddComponent runs Awake before the prefab is assigned, so Create calls
        // SetupAppearance itself afterwards.
        if (appearance == null && appearancePrefab != null) SetupAppearance();
    }

    protected void SetupAppearance(Transform prefab)
    {
        appearancePrefab = prefab;

        UnitAppearance.Despawn(appearance);
        
        if (appearancePrefab != null) appearance = UnitAppearance.Spawn(appearanceNode, appearancePrefab);

    }
    

    public static TUnit Create<TUnit>(GameObject _prefab) where TUnit : Unit
    {
        GameObject go = new GameObject();

        var node = new GameObject("appearence");

        node.transform.SetParent(go.transform, false);
        node.transform.localPosition = Vector3.zero;

        var unit = go.AddComponent<TUnit>();

        unit.appearanceNode = node.transform;
        unit.appearancePrefab = _prefab.transform;
        unit.SetupAppearance();

        // An existing "bubble node" child is reused. Otherwise a new one is made at local height 2
        // and turned toward the main camera through Billboard.
        var bub = unit.gameObject.FindChildGameObject("bubble node");
        Transform bubbleNode;
        if (bub == null)
        {
            bub = new GameObject("bubble node");
            bubbleNode = bub.transform;
            bubbleNode.transform.localScale = Vector3.one;
            bubbleNode.transform.localPosition = new Vector3(0, 2);
            Billboard.ApplyBillboardRotation(bubbleNode, Camera.main, false, false);
        }
        else
        {
            bubbleNode = bub.transform;
        }

        unit.bubbleNode = bubbleNode;
        // Passing false keeps the local position, so a newly made bubble node ends up 2 units
        // above the unit.
        bubbleNode.SetParent(go.transform, false);
        unit.enabled = false;

        return unit;
    }

    public void InitManual()
    {
        // An appearance that is already present means setup has happened, so nothing changes.
        if (appearance != null) return;

        appearanceNode = transform;
        appearancePrefab = transform;

        appearance = GetComponent<UnitAppearance>();
        if (appearance == null) appearance = gameObject.AddComponent<UnitAppearance>();
    }

    protected EntityView View
    {
        // Looked up once and cached. A missing EntityView is looked up again on the next access,
        // since null is not cached.
        get { return _view ?? (_view = GetComponent<EntityView>()); }
    }

    protected virtual float GetSpeed()
    {
        // Units per second: MoveStep advances Time.deltaTime × speed each frame.
        return 1f;
    }
    
    protected virtual float GetHalfSize()
    {
        return 0.25f;
    }

    protected virtual List<Unit> GetOthers()
    {
        // With the default empty list, CheckFree always passes and DoLocalAvoidance never pushes.
        return new List<Unit>();
    }

    public bool IsWalking()
    {
        // Tracks whether a movement routine is stored. This can differ from IsMoving, for example
        // during waits between legs.
        return moveCoroutine != null;
    }

    public virtual void StopWalking()
    {
        if (moveCoroutine != null)
        {
            IsMoving = false;
            // MoveStop runs the onStop handlers in between, so moveCoroutine is checked again
            // before it is stopped.
            MoveStop();
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }
    }

    public void Pause(float _time)
    {
        if (pauseRoutine != null) {
            // A new Pause replaces any pending one, so the latest duration decides when IsPaused
            // clears.
            StopCoroutine(pauseRoutine);
            pauseRoutine = null;
        }
        IsPaused = true;
        // CallTimeout runs the delegate that clears IsPaused. The returned coroutine is kept so a
        // later Pause can cancel it.
        pauseRoutine = this.CallTimeout(delegate { IsPaused = false; }, _time);
    }

    public virtual bool Move(Vector3 _point)
    {
        StopWalking();
        IsMoving = true;
        // The routine starts only on an active object, but true is returned either way.
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_point));
        return true;
    }

    public virtual bool Move(params Vector3[]_points)
    {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_points));

        return true;
    }
    public virtual void Move(BezierPath _path)
    {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_path));
    }

    public virtual void MoveAround(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutine(_center, _area));
        
    }

    public virtual void MoveAroundGlobal(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_center, _area));
        
    }

    public virtual void MoveAround(UnitPath _pathData, BoxCollider _firstPoint = null)
    {
        StopWalking();
        // Without path data, the unit wanders around its world position. The Vector3 (1, 0, 1)
        // converts to the Vector2 (1, 0), so x varies within ±0.5 and z does not vary.
        if (gameObject.activeSelf) moveCoroutine = StartCoroutine(_pathData != null ? WalkingRoutine(_firstPoint, _pathData) : WalkingRoutine(Trans.position, new Vector3(1, 0, 1)));
        
    }

    IEnumerator MovingRoutine(BezierPath _path)
    {
        if (_path.count == 0)
        {
            StopWalking();
            yield break;
        }
        float aunitspeed = GetSpeed();
        float length = 0;
        // The path's whole length over the speed is iTween's time.
        for (int k = 1; k < _path.count; k++)
        {
            length += (Vector3.Distance(_path[k], _path[k - 1]));
        }
        // The unit snaps to the first node before iTween takes over. For example, nodes 3 and 4
        // units apart at speed 1 give a 7 second tween.
        Vector3 pos = _path.nodes.First().position;
        Trans.position = pos;
        MoveStart(pos);
        Vector3 prev = Trans.localPosition;
        // iTween calls StopWalking by name on completion, which ends this routine and raises
        // onStop.
        iTween.MoveTo(gameObject, iTween.Hash("path", _path.nodes, "time", length / aunitspeed, "looktime", 0.5f, "easetype", "linear", "oncomplete", "StopWalking"));
        yield return null;
        while (true)
        {
            pos = Trans.localPosition;
            // A speed of 0 leaves the position to iTween. The point one frame ahead still turns
            // the appearance and raises onMove.
            MoveStep(Trans, pos + (pos-prev), 0f);
            prev = pos;
            yield return null;
        }

    }

    IEnumerator MovingRoutine(params Vector3[] _path)
    {
        if (_path.Length == 0)
        {
            StopWalking();
            yield break;
        }
        float aunitspeed = GetSpeed();
        int pnt = 0;
        yield return null;
        while (pnt < _path.Length)
        {
            IsMoving = true;
            Vector3 destination = _path[pnt];
            if (pnt == 0) MoveStart(destination);
            // A point counts as reached within 0.3 squared units, about 0.55 units.
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                    MoveStep(Trans, destination, aunitspeed);
                yield return null;
            }
            // There is no wait after the last point; it goes straight to StopWalking.
            if (++pnt < _path.Length)
                yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));

            while (IsPaused)
            {
                yield return null;
            }
        }
        StopWalking();

    }

    IEnumerator WalkingRoutine(Vector3 _center, Vector2 _area)
    {
        float aunitspeed = GetSpeed();

        while (true)
        {
            // _area is the full width on x and depth on z. For example, (4, 2) gives offsets of
            // -2..2 on x and -1..1 on z around _center.
            float halfYardWidth = _area.x * 0.5f;
            float halfYardHeight = _area.y * 0.5f;

            IsMoving = true;
            Vector3 destination = _center + new Vector3(Random.Range(-halfYardWidth, halfYardWidth), 0,
            Random.Range(-halfYardHeight, halfYardHeight));
            // Each leg starts with MoveStart and ends with MoveStop, so onStop fires after every
            // leg. The loop runs until StopWalking ends it.
            MoveStart(destination);
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                    MoveStep(Trans, destination, aunitspeed);
                yield return null;
            }
            MoveStop();
            
            yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));
            
            while (IsPaused)
            {
                yield return null;
            }
        }
    }

    IEnumerator WalkingRoutineGlobal(Vector3 _center, Vector2 _area)
    {
        var parent = Trans.parent;
        float aunitspeed = GetSpeed();
        float halfYardWidth = _area.x * 0.5f;
        float halfYardHeight = _area.y * 0.5f;
        
        while (true)
        {
            IsMoving = true;
            Vector3 destination = _center + new Vector3(Random.Range(-halfYardWidth, halfYardWidth), 0,
            Random.Range(-halfYardHeight, halfYardHeight));
            // _center is in world space. The target is converted into the parent's local space,
            // which is the space the loop compares against. Without a parent the two coincide.
            if (parent != null)
                destination = parent.InverseTransformPoint(destination);
            MoveStart(destination);
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                    MoveStep(Trans, destination, aunitspeed);
                yield return null;
            }
            MoveStop();
                        
            yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));

            while (IsPaused)
            {
                yield return null;
            }
        }
    }

    protected bool CheckFree(Vector3 _destination)
    {
        return this.CheckFree(_destination, GetOthers(), GetHalfSize());
    }

    protected float? DoLocalAvoidance()
    {
        return this.DoLocalAvoidance(GetOthers(), GetHalfSize());
    }

    /// <summary>
    /// Returns false when another unit is closer than 0.75 × size, so a true result means the spot
    /// is free; units equal to View.Entity are skipped.
    /// </summary>
    protected bool CheckFree(Vector3 _destination, List<Unit> _others, float _size)
    {
        foreach (var other in _others)
        {
            if (other == null || other == View.Entity)
                continue;

            // Positions are compared in local coordinates. With the default half size 0.25,
            // another unit closer than 0.1875 units blocks the spot.
            var dif = _destination - other.Trans.localPosition;

            if (dif.magnitude < _size * 0.75f)
                return false;
        }
        return true;
    }

    protected float? DoLocalAvoidance(List<Unit> _others, float _size)
    {
        float dist = float.MaxValue;

        bool avoid = false;
        // Units within twice the half size are avoided. The overlap push (mag) acts only below the
        // half size itself, while the side step (mag2) acts across the whole range.
        float visionDist = _size * 2;
        // Scaling by deltaTime ties the push to frame time. Since dif is not normalized, the push
        // also grows with the offset.
        float koef = Time.deltaTime*3f;
        foreach (var other in _others)
        {
            if (other == null || other == View.Entity)
                continue;

            Vector3 dif = Trans.localPosition - other.Trans.localPosition;
            dist = dif.magnitude;

            if (dist < visionDist)
            {
                avoid = true;
                // The dot of both move vectors separates three cases: head-on (negative), crossing
                // or standing (near 0) and same direction (positive). It is clamped at -0.35.
                float dot = Mathf.Max(-0.35f, Vector3.Dot(MoveVector, other.MoveVector));
                float mag = Mathf.Max(0, _size - dist) * koef;
                float mag2 = Mathf.Max(0, visionDist - dist) * koef * 0.5f;
                if (dot < 0)
                {
                    Trans.localPosition += dif*mag*0.5f;
                    // With dot negative, -(dot - 0.1) is positive, so the unit also sidesteps
                    // along (dif.z, 0, -dif.x), perpendicular to the separation. For example, size
                    // 0.25, dist 0.2 and deltaTime 0.02 give koef 0.06, mag 0.003 and mag2 0.009.
                    Trans.localPosition -= (dot-0.1f)* new Vector3(dif.z, 0, -dif.x) * mag2;
                }
                else if (Math.Abs(dot) < 0.01f)
                {
                    Trans.localPosition += dif * mag * 0.5f;
                    Trans.localPosition += new Vector3(dif.z, 0, -dif.x) * mag2 * 0.25f;
                }
                else
                    Trans.localPosition += dif * mag;
            }
        }

        // dist holds the distance to the last unit examined. That value is returned whenever any
        // unit triggered avoidance.
        return avoid ? dist : (float?)null;
    }

    private IEnumerator WalkingRoutine(BoxCollider currentPoint, UnitPath _pathData)
    {
        BoxCollider previousPoint = null;
        if (currentPoint == null)
        {
            currentPoint = _pathData.GetNearest(Trans.position);
        }
        float aunitspeed = GetSpeed();
        float size = GetHalfSize();
        var units = GetOthers();
        while (true)
        {
            Vector3 destination;
            int fails = 0;
            bool failed = false;
            while (true)
            {
                // Up to six points are sampled. After five occupied ones, the sixth is used even
                // if it is occupied.
                destination = currentPoint.GetRandomPoint(true, true, Trans.parent);
                bool fail = !CheckFree(destination, units, size);
                if (!fail || fails >= 5) break;

                fails++;
            }
            float failTimeout = 0f;
            float distPrev = float.MaxValue;
            IsMoving = true;

            MoveStart(destination);
            // MoveTowards lands exactly on the target, so exact equality ends the leg.
            while (Trans.localPosition != destination && IsMoving)
            {
                if (IsPaused)
                {
                    yield return null;
                    continue;
                }
                MoveStep(Trans, destination, aunitspeed);

                float? dstFloat = DoLocalAvoidance(units, size);
                // Time accumulates while avoidance is active and the returned distance is not
                // growing. One second of this abandons the leg.
                if (dstFloat != null)
                {
                    if (dstFloat != null && distPrev >= dstFloat.Value)
                        failTimeout += Time.deltaTime;
                }
                distPrev = dstFloat != null ? dstFloat.Value : float.MaxValue;

                if (failTimeout >= 1f)
                {
                    failed = true;
                    break;
                }

                yield return null;
            }
            IsMoving = false;
            MoveStop();
            if(failed)
            {
                previousPoint = currentPoint;
                // After a blocked leg, the walk restarts from the area nearest the unit, with the
                // abandoned area recorded as previous.
                currentPoint = _pathData.GetNearest(Trans.position);
            }
            var node = _pathData.GetNext(currentPoint, previousPoint);
            // A failed leg shortens the wait to 5%. For example, a 2–4 s node wait becomes 0.1–0.2
            // s.
            yield return new WaitForSeconds(Random.Range(node.WaitMin, node.WaitMax) * (failed ? 0.05f : 1f));

            while (IsPaused)
            {
                yield return null;
            }

            previousPoint = currentPoint;
            currentPoint = node.Point;
        }
    }

    // The seconds left to the point it walks to now.
    public float TimeToTarget => IsMoving ? Vector3.Distance(Trans.localPosition, destination) / GetSpeed() : 0f;
    private Vector3 destination;

    protected virtual void MoveStart(Vector3 _destination)
    {
        destination = _destination;
        MoveVector = Vector3.zero;
        // The parent's position is added as an offset only, ignoring its rotation and scale, to
        // give the appearance a world-space target.
        appearance.OnMove((Trans.parent != null ? Trans.parent.position : Vector3.zero) + _destination);
    }

    protected virtual void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        appearance.OnMove((Trans.parent != null ? Trans.parent.position : Vector3.zero) + _destination);

        // Taken before the step, so it holds the full offset still to cover.
        MoveVector = _destination - _trans.localPosition;

        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
        Extensions.Execute(onMove, this, _destination);
    }

    protected virtual void MoveStop()
    {
        MoveVector = Vector3.zero;
        appearance.OnStop();
        var temp = onStop;
        // Handlers run with onStop cleared, so a handler that leads back to MoveStop does not run
        // them again. The saved list is then restored.
        onStop = null;
        Extensions.Execute(temp, this);
        onStop = temp;
    }
    
    protected virtual void OnDisable()
    {
        IsMoving = false;
    }
}
