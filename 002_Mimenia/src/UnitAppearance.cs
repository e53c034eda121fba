/*
 * Base for a unit's visual. Subclasses implement the movement, attack and state reactions. This
 * class finds the Animator, turns animation state names into hashes, and flips the visual left or
 * right by negating the x scale of ScalingNode. State hashes live in one static dictionary shared
 * by every instance, and SetHash extends it with each new name. TriggerState(int) walks all known
 * states and sets only the active one's bool to true, while Spawn and Despawn create and destroy
 * instances from a prefab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public abstract class UnitAppearance : MonoBehaviour
{
    public Animator animator;
    
    public Transform ScalingNode;

    protected Transform Transform;

    public abstract void OnMove(Vector3 position, float speed = 1);
    public abstract void OnStop();
    public abstract void OnDeath();
    public abstract void OnAttack(Vector3 position);
    public abstract void OnPause();
    public abstract void TurnToPlayer();
    public abstract void Flash();

    [SerializeField] protected List<string> customAnimationStates = new List<string>();
    [SerializeField] protected List<string> idleAnimationStates = new List<string>();

    protected static readonly Dictionary<string, int> customStateToHash = new Dictionary<string, int>()
    {
        {"stay_hello", Hash.stay_hello},
        {"stay_wait", Hash.stay_wait},
        {"stay_3", Hash.stay_3},
        {"stay_joy", Hash.stay_joy},
        {"walk", Hash.walk},
        {"Hello", Hash.Hello},
    };

    public List<string> IdleAnimationStates
    {
        get { return idleAnimationStates; }
    }

    public delegate void EventHandler();
    public EventHandler onAttackHit;

    protected Vector3 right;

    protected virtual void CheckAnimDirection(Vector3 targetPosition)
    {
        // right is the camera's right axis captured in Awake. A target on that side flips the
        // visual. A dot under 0.001 in size, meaning straight toward or away from the camera,
        // leaves the facing unchanged.
        float dot = Vector3.Dot(right, (targetPosition - Transform.position).normalized);
        if (Mathf.Abs(dot) >= 0.001f)
            Reverted = dot > 0;
    }

    protected void CheckAnimDirection(Vector3 targetPosition, Vector3 startPosition)
    {
        var v = Camera.main.transform.forward.normalized;
        var h = Camera.main.transform.right.normalized;
        var dir = (targetPosition - startPosition).normalized;


        float dot2 = Vector3.Dot(h, dir);

        float dot = Vector3.Dot(v, dir);

        // A dot below 0 means moving toward the camera, and a positive product then means dot2 is
        // also negative. That case always flips.
        if (dot * dot2 > 0 && dot < 0)
        {
            Reverted = true;
            return;
        }
        
        if (Mathf.Abs(dot) >= 0.001f)
            Reverted = dot < 0;
        // The horizontal test runs last, so it wins whenever it is not negligible. For example,
        // dot 0.5 and dot2 -0.3 first set false, then true.
        if (Mathf.Abs(dot2) >= 0.001f)
            Reverted = dot2 < 0;
    }

    public virtual bool Reverted
    {
        get
        {
            return ScalingNode != null && ScalingNode.localScale.x < 0;
        }
        set
        {
            var s = ScalingNode.localScale;

            // The size of the x scale is kept and only its sign changes.
            s.x = Mathf.Abs(s.x)*(value ? -1f : 1f);

            ScalingNode.localScale = s;
        }
    }

    public virtual void TurnToward(Vector3 _target)
    {
        CheckAnimDirection(_target);
    }

    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();

        if (!animator)
        {
            // Children are searched, including inactive ones. Without any Animator, Awake stops
            // here and leaves Transform, ScalingNode and right unset.
            animator = GetComponentInChildren<Animator>(true);
        }
        if (animator == null) return;

        for (int i = 0; i < customAnimationStates.Count; i++)
        {
            SetHash(customAnimationStates[i]);
        }

        for (int i = 0; i < idleAnimationStates.Count; i++)
        {
            SetHash(idleAnimationStates[i]);
        }

        Transform = transform;

        if (ScalingNode == null)
            ScalingNode = Transform;

        right = Camera.main.transform.right;
    }

    public void PlayAppearance()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected void SetHash(string stateName)
    {
        if (!customStateToHash.ContainsKey(stateName))
        {
            // Names already present, including the built-in ones, keep their hash.
            customStateToHash[stateName] = Animator.StringToHash(stateName);
        }
    }

    protected IEnumerator<int> AllAnimationStates()
    {
        // Hash.idMove comes first, then custom and idle states, with null names skipped. Each name
        // must already be in the dictionary, which Awake ensures.
        yield return Hash.idMove;
        for (var e = customAnimationStates.GetEnumerator(); e.MoveNext(); )
            if (e.Current != null)
                yield return customStateToHash[e.Current];
        for (var e = idleAnimationStates.GetEnumerator(); e.MoveNext(); )
            if (e.Current != null)
                yield return customStateToHash[e.Current];
    }

    public virtual void TriggerState(string _stateName)
    {
        // Only sets the named bool. Other state bools keep their values, unlike with
        // TriggerState(int).
        animator.SetBool(_stateName,true);
    }

    public virtual void TriggerState(int activeStateID)
    {
        using (IEnumerator<int> iter = AllAnimationStates())
            while (iter.MoveNext())
            {
                int state = iter.Current;
                animator.SetBool(state, state == activeStateID);
            }
    }

    public static UnitAppearance Spawn(Transform appearanceNode, Transform appearancePrefab)
    {
        var instance = (Transform)Instantiate(appearancePrefab);
        // Assigning parent keeps the world position, so localPosition is reset to place the
        // instance at the node's origin.
        instance.parent = appearanceNode;
        instance.localPosition = Vector3.zero;
        var appearance = instance.GetComponent<UnitAppearance>();
        appearance.PlayAppearance();

        return appearance;
    }
    
    public static void Despawn(UnitAppearance appearance)
    {
        // The Unity null test also covers an appearance whose object was already destroyed. The
        // whole object is destroyed, not only the component.
        if (!appearance) return;

        Destroy(appearance.gameObject);
    }

    public virtual void PlayCustomAnimation(string animationName, bool turnToPlayer = true)
    {
        if (!animator) return;

        if (!animator.enabled) return;

        if (turnToPlayer)
            TurnToPlayer();
        TriggerState(animationName);
    }

    float _speed;
    public float speed
    {
        get
        {
            return _speed;
        }
        set
        {
            _speed = value;
            // Forwarded at once to the Animator's speed float, so the animator must exist when
            // speed is set.
            animator.SetFloat(Hash.idSpeed, _speed);
        }
    }

    void AttackHit()
    {
        if (onAttackHit != null) onAttackHit();
    }
}
