/*
 * Gives a placed map entity its click colliders, its nav-graph footprint and its
 * squash-and-stretch scale tweens. Awake picks the transform to scale. The first Init caches the
 * view, the ceiled size and the node lists, then queues the object in a static ActivationQueue.
 * One coroutine hosted on Map.instance drains that queue through InitColliders and SetCollider,
 * which take the object off the queue, apply it to the map unless it is a fence, and raise OnInit.
 * A later Init restores the scale, clears the node lists and reapplies the object to the map.
 * OnDisable releases its nodes and raises OnRemove.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using Mimenia.SDK.Entities;

public class MapObject : MonoBehaviour, IClickable, IClickChargeable, IMapObject
{
	public const float ColliderSinkHeight = 0.2f;
	public static System.Action<MapObject> OnInit;
	public static System.Action<MapObject> OnRemove;
    public static event System.Action OnAllCollidersActivated;
    [System.Obsolete("Use Draggable instead")]
    public bool draggable { get { return Draggable; } set { Draggable = value; } }
    [System.Obsolete("Use IsClickable instead")]
    public bool isClickable { get { return IsClickable; } set { IsClickable = value; } }
	[System.Obsolete("Use BoundingBox instead")]
	public Bounds boundingBox { get { return BoundingBox; } }
	[System.Obsolete("Use BubbleNode instead")]
	public Transform bubbleNode { get { return BubbleNode; } }

    private BoxCollider[] colliders;
    private BoxCollider collider;
    [System.NonSerialized]
    public Mimenia.SDK.Entities.ComponentMapObjectData data;
    [System.NonSerialized]
    public EntityView View;

    public delegate bool EventHandler(MapObject mapObject);

    public enum Type
    {
        Normal,
        YardUnit,
        Yard,
        FreeWalker,
        NormalWithSafety
    }

    public static readonly List<MapObject> objectList = new List<MapObject>();
    public Vector3 MapSize { get; private set; }
    /// <summary>
    /// With no data attached, the object counts as FreeWalker.
    /// </summary>
    public MapObject.Type ObjectType		{ get { return data != null ? data.ObjectType : MapObject.Type.FreeWalker; } }
    public BoxCollider Collider
    {
        get
        {
            // The collider is built lazily here only when activation has not built the collider
            // array yet.
            if (collider == null && colliders == null)
            {
                SetCollider();
            }
            return collider;
        }
    }
    public bool IsClickable
    {
        get
        {
            return _isClickable;
        }
        set
        {
            // Before the collider array exists, the setter only stores the flag and builds
            // colliders once activation has run; activation itself reads IsClickable to decide
            // whether to enable them.
            if (_isClickable == value)
            {
                return;
            }
            _isClickable = value;
            if (colliders == null)
            {
                if (initialized)
                {
                    SetCollider();
                }
            }
            else
            {
                foreach (var col in colliders)
                {
                    col.enabled = value;
                }
            }
        }
    }
    [HideInInspector]
    public GraphNode node;
    private bool _isClickable = false;
    private bool initialized = false;

    public Vector3 Size							{ get { return data.MapSize; } }
    /// <summary>
    /// Free walkers and yard units count as dynamic whatever data.IsDynamic says, and only dynamic
    /// objects get a BoxCollider added by SetCollider.
    /// </summary>
    public bool IsDynamic						{ get { return data.IsDynamic || data.ObjectType == MapObject.Type.FreeWalker || data.ObjectType == MapObject.Type.YardUnit; } }
	public Transform BubbleNode					{ get { return View.BubbleNode; } }
	public Bounds BoundingBox					{ get { return BoundingBoxCeiled; } }
	public Bounds BoundingBoxCeiled				{ get { return BoundingBoxCeiledFor(transform.position); } }
	/// <summary>
	/// The box reaches ColliderSinkHeight below the position: with MapSize (2,3,2) at the origin,
	/// the center y is (-0.2+3)*0.5 = 1.4 and the size is (2,3.2,2), so it spans y -0.2 to 3.0.
	/// </summary>
	public Bounds BoundingBoxCeiledFor(Vector3 _position)	{ return new Bounds(_position + Vector3.up * (((-ColliderSinkHeight + MapSize.y)) * 0.5f), MapSize + Vector3.up * ColliderSinkHeight); }

    //DRAGGING PART
    public bool Draggable = true;
    public uint GroupMask = 1;
    public int Penalty = 500;

    public static EventHandler onMapObjectSelect;
	public static EventHandler onMapObjectLongPress;

    //STAY PART
    public bool Is2DRoot = false;
    public GameObject ScalingRoot;
    private Vector3 baseScale;

    //PATHFINDING PART
    public System.Func<MapObject, EntityData, GraphNode, bool> NodeIsAvailable;
    public List<GraphNode> Nodes;
    public List<GraphNode> SafetyNodes;
    public List<GraphNode> BonusNodes;

    //INITIALIZATION PART
    private bool isInitialized;

    /// <summary>
    /// The queue is shared by all instances and is drained by the single coroutine held in routine.
    /// </summary>
    static List<MapObject> ActivationQueue = new List<MapObject>(150);
    static Coroutine routine;

    //ANIMATION PART
    private FloatLinearTweener tweener;
    private float animationKoef = 1.0f;

    /// <summary>
    /// baseScale stores absolute values so that later resets keep any mirroring sign already on the
    /// scaling root.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.layer = LayersManager.clickableLayer;
        if (ScalingRoot == null)
        {
            var _billboard = GetComponentInChildren<Billboard>();
            if (_billboard != null)
            {
                Is2DRoot = true;
                ScalingRoot = _billboard.gameObject;
                baseScale = ScalingRoot.transform.localScale.Abs();
            }
            else
            {
                Is2DRoot = false;
                ScalingRoot = transform.gameObject;
                baseScale = Vector3.one;
            }
        }
        else
        {
            baseScale = ScalingRoot.transform.localScale.Abs();
        }
	}

    public void Init()
	{
        //REINITIALIZATION (SLAVE)
        if (isInitialized)
		{
			// Restores the base magnitude but keeps the current sign of each axis, so a flipped
			// object stays flipped.
			ScalingRoot.transform.localScale = Vector3.Scale(baseScale, ScalingRoot.transform.localScale.Sign());
			Nodes.Clear();
			SafetyNodes.Clear();
			BonusNodes.Clear();

            var builder = this.data.Entity as EntityBuilder;
            EntityCategory _cat = builder != null ? builder.Entity.Category : this.data.Entity.EntityData.Category;
            if (_cat != EntityCategory.Fence)
            {
                ApplyToMap();
            }
            PlayAppearance();
            return;
		}

        //INITIALIZATION (MASTER)
        View = data.Entity.ViewObject;
        isInitialized = true;
        this.data.Entity.OnThisEntityDestroy += OnBeforeDestroy;
        MapSize = data.MapSize.CeilXZ();
        // Larger footprints get softer pump and appearance tweens: a 4x4 object gives 3/4 = 0.75,
        // while a 2x2 object gives 1.5, which is clamped to 1.
        animationKoef = Mathf.Min(1.0f, 3.0f / (((0.5f * MapSize.x) + (0.5f * MapSize.z))));
		Nodes = new List<GraphNode>((int)MapSize.x * (int)MapSize.z);
		// For a 2x3 footprint the capacities are Nodes 6, SafetyNodes (2+3)*2+4 = 14 and
		// BonusNodes 14+(2+3+4)*2 = 32.
		SafetyNodes = new List<GraphNode>(((int)MapSize.x + (int)MapSize.z) * 2 + 4);
		BonusNodes = new List<GraphNode>(SafetyNodes.Capacity + (((int)MapSize.x + (int)MapSize.z + 4) * 2));
		// Default entities with a category wait at the back of the queue, and all others jump to
		// the front and get colliders first.
		if (data.Entity.IsDefault & data.Entity.EntityData.Category != Mimenia.SDK.Entities.EntityCategory.None) { ActivationQueue.Add(this); }
		else { ActivationQueue.Insert(0, this); }
		// The coroutine is static, so Map.instance hosts it, and routine makes sure only one copy
		// runs.
		if (routine == null) { routine = Map.instance.StartCoroutine(ActQueue()); }
		PlayAppearance();
	}

	void OnBeforeDestroy(bool _b)
	{
		// Only a false flag strips this object's BoxColliders and this component.
		if (!_b)
		{
			if (colliders != null)
			{
				foreach (var col in colliders)
				{
					Destroy(col);
				}
			}
			Destroy(this);
		}
	}

	static System.Collections.IEnumerator ActQueue()
	{
		yield return new WaitForSeconds(0.15f);
		int skippedFrames = 0;
		// The loop removes only null entries itself, so each live object must leave the queue
		// inside InitColliders, through SetCollider or the non-clickable branch, or the loop would
		// keep picking it.
		while (ActivationQueue.Count > 0)
		{
			var obj = ActivationQueue[0];
			if (obj != null)
			{
				obj.InitColliders();
				// The counter yields after every fourth object it processes, so about four objects
				// are activated per frame.
				if (skippedFrames++ >= 3)
				{
					skippedFrames = 0;
					yield return null;
				}
			}
			else
			{
				ActivationQueue.RemoveAt(0);
			}
		}
        OnAllCollidersActivated.Execute();
		// Clearing routine lets the next Init start a new drain once the queue has emptied.
		routine = null;
	}

	void InitColliders()
	{
		// Marks activation as done, so later IsClickable changes can build colliders.
		initialized = true;
		if (IsClickable)
		{
			SetCollider();
		}
        else
        {
            // A non-clickable object only gets its existing colliders disabled, and colliders
            // stays null, so turning IsClickable on later goes through SetCollider.
            foreach (var col in GetComponents<BoxCollider>())
            {
                col.enabled = false;
            }
            ActivationQueue.Remove(this);
        }
    }

    public void RequestColliders()
    {
        if(colliders == null)
        {
            SetCollider();
        }
    }

    /// <summary>
    /// Besides building colliders, this is where the object leaves the activation queue, is applied
    /// to the nav map and announces itself through OnInit.
    /// </summary>
    private void SetCollider()
    {
        if (IsDynamic)
        {
            if (collider == null)
            {
                collider = gameObject.AddComponent<BoxCollider>();
                // A Rigidbody is added only with the first collider; kinematic and gravity-free,
                // it lets the trigger collider receive trigger events while scripts keep control
                // of the motion.
                var rb = gameObject.AddComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.useGravity = false;
                }
            }
            collider.isTrigger = true;
            Vector3 colliderSize = data.MapSize;
            // For a billboard that is this object itself, the whole size is scaled by
            // hypotenuse/width. With size (3,4,z) the ratio is 5/3, which gives (5, 6.67, 5z/3),
            // centered at half the unscaled height.
            if (Is2DRoot && ScalingRoot.gameObject == gameObject)
            {
                //C2 = A2 + B2 : C = sqrt(A2 + B2)
                float a2 = colliderSize.x * colliderSize.x;
                float b2 = colliderSize.y * colliderSize.y;
                float hypotenuse = Mathf.Sqrt(a2 + b2);
                //R = C / A
                float koef = hypotenuse / colliderSize.x;
                //S = A * R
                colliderSize *= koef;
                collider.center = Vector3.zero + Vector3.up * (data.MapSize.y * 0.5f);
                collider.size = colliderSize;
            }
            else
            {
                // This matches BoundingBoxCeiledFor in local space, but it uses the raw
                // data.MapSize rather than the ceiled MapSize.
                collider.center = Vector3.up * ((-ColliderSinkHeight + colliderSize.y) * 0.5f);
                collider.size = colliderSize + Vector3.up * ColliderSinkHeight;
            }
        }
        // This collects every BoxCollider on the object, including ones not created here, and
        // gives each the same enabled state.
        colliders = GetComponents<BoxCollider>();
        foreach (var col in colliders)
        {
            col.enabled = IsClickable;
        }
        ActivationQueue.Remove(this);
        // When data.Entity is an EntityBuilder, the category comes from the entity it builds;
        // fences are never applied to the nav map here.
        var builder = this.data.Entity as EntityBuilder;
        EntityCategory _cat = builder != null ? builder.Entity.Category : this.data.Entity.EntityData.Category;
        if (_cat != EntityCategory.Fence)
        {
            ApplyToMap();
        }
        OnInit.Execute(this);
    }

    //NavGraph part
    public void ApplyToMap(bool _forceClear = false)
    {
        Map.ApplyNavArea(BoundingBox, this, false, _forceClear);
    }

    //Persistent initialization
    protected virtual void OnEnable()
    {
        objectList.Add(this);
    }

    /// <summary>
    /// Undoes the per-node changes: each node loses its penalty and back-reference, safety nodes
    /// drop this object from their zones, and the object leaves the queue so the coroutine does not
    /// activate it while it is disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (ScalingRoot != null)
        {
            ScalingRoot.transform.localScale = Vector3.Scale(baseScale, ScalingRoot.transform.localScale.Sign());
        }
        objectList.Remove(this);
        if (SafetyNodes != null)
        {
            foreach (var node in SafetyNodes)
            {
                if (node == null)
                {
                    continue;
                }
                if (node.SafetyZones == null)
                {
                    continue;
                }
                node.SafetyZones.Remove(this);
            }
            SafetyNodes.Clear();
        }
        if (Nodes != null)
        {
            foreach (var node in Nodes)
            {
                node.Penalty = 0;
                node.mapObject = null;
            }
            Nodes.Clear();
        }
        if (BonusNodes != null)
        {
            BonusNodes.Clear();
        }
        ActivationQueue.Remove(this);
        OnRemove.Execute(this);
    }

    protected virtual void OnDestroy()
    {

    }


    public virtual void OnTap()
    {
        if (data != null)
        {
            data.OnObjectSelect();
        }
    }

	/// <summary>
	/// Non-draggable objects ignore long presses. Otherwise the static handler runs first, its
	/// return value is ignored, and then the object is selected.
	/// </summary>
	public virtual void OnLongPress()
	{
        if (!Draggable)
        {
            return;
        }
		if (onMapObjectLongPress != null)
		{
			onMapObjectLongPress(this);
		}
		Select();
	}

    public void StartDrag(System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
	{
		Map.instance.StartDrag(this, _onDragConfirm, _onDragCancel);
	}


	/// <summary>
	/// The selection tweener is created on first use and is played forward on every selection.
	/// </summary>
	public virtual void Select()
	{
		Pump();
		SelectionHighlight.instance.Hide();
		RoadHighlight.instance.Hide();

		SetupSelectionTweener();
        if (tweener)
        {
            tweener.PlayForward();
        }
	}

	public virtual void Deselect()
	{
		SelectionHighlight.instance.Hide();

        if (tweener)
        {
            tweener.PlayReverse();
        }
	}

	/// <summary>
	/// Jumps the selection tween straight to its end value.
	/// </summary>
	public void SelectSkipToEnd()
	{
		if (tweener != null)
		{
			tweener.value = tweener.to;
		}
	}

    public void OnDrawGizmos()
    {
        if (data == null)
        {
            return;
        }
        Color color;
        color = Color.green;
        color.a = 0.5f;
        Gizmos.color = color;
        // Green filled cells mark occupied Nodes, yellow wire cells mark BonusNodes and red wire
        // cells mark SafetyNodes. The lists exist once Init has run.
        foreach (var node in Nodes)
        {
            Vector3 pos = (Vector3)node.position;
            Gizmos.DrawCube(pos, new Vector3(1, 0.05f, 1));
        }

        color = Color.yellow;
        color.a = 0.5f;
        Gizmos.color = color;
        foreach (var node in BonusNodes)
        {
            Vector3 pos = (Vector3)node.position;
            Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
        }

        color = Color.red;
        color.a = 0.5f;
        Gizmos.color = color;
        foreach (var node in SafetyNodes)
        {
            Vector3 pos = (Vector3)node.position;
            Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
        }
    }

	public void OnDrawGizmosSelected()
	{
        if(data == null)
        {
            return;
        }
		// Takes the sink depth back out so the gizmo covers only the part above the base. For
		// height 3 the box size y goes from 3.2 to 3.0 and its center from 1.4 to 1.5, so it spans
		// 0 to 3. The white rectangle is drawn flat at the base.
		Vector3 boundingBoxSize = BoundingBox.size - Vector3.up * ColliderSinkHeight;
		Vector3 boundingBoxCenter = BoundingBox.center + Vector3.up * ColliderSinkHeight * 0.5f;

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(boundingBoxCenter, boundingBoxSize);

        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(boundingBoxCenter - new Vector3(0, boundingBoxSize.y * 0.5f, 0), new Vector3(BoundingBox.size.x, 0, BoundingBox.size.z));
	}

    /// <summary>
    /// Scales a squash factor's distance from 1 by animationKoef: with 0.75, (1.1,0.8,1.1) becomes
    /// (1.075,0.85,1.075).
    /// </summary>
    private Vector3 AnimKoef(Vector3 _vec)
    {
        return Vector3.one + (_vec - Vector3.one) * animationKoef;
    }

	/// <summary>
	/// A 3D root tweens around Vector3.one, while a billboard tweens around baseScale and keeps z
	/// at 1 so its depth is not squashed.
	/// </summary>
	public void Pump()
	{
        if (!Is2DRoot)
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one, new Vector3[] { Vector3.one, AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)), AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)), Vector3.one });
        }
        else
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale, new Vector3[] { Vector3.one, AnimKoef(new Vector3(1.1f, 0.8f, 1f)), AnimKoef(new Vector3(0.95f, 1.1f, 1f)), Vector3.one });
        }
	}

	/// <summary>
	/// Same squash sequence as Pump, but it grows from ColliderSinkHeight (0.2) of full scale.
	/// </summary>
	public void PlayAppearance()
	{
        if (!Is2DRoot)
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one, new Vector3[] { Vector3.one * ColliderSinkHeight, AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)), AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)), Vector3.one });
        }
        else
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale, new Vector3[] { new Vector3(ColliderSinkHeight, ColliderSinkHeight, 1), AnimKoef(new Vector3(1.1f, 0.8f, 1f)), AnimKoef(new Vector3(0.95f, 1.1f, 1f)), Vector3.one });
        }
	}

	/// <summary>
	/// This overload uses baseScale as the base, whatever kind of root obj is.
	/// </summary>
	public void StartDisney(GameObject obj)
	{
		TweenScaleDisney.Begin(obj, 2.0f, baseScale, new Vector3[] { Vector3.one, new Vector3(1.05f, 0.95f, 1.05f), new Vector3(0.95f, 1.05f, 0.95f), Vector3.one });
	}

	public void StopDisney(GameObject obj)
	{
		TweenScaleDisney.Stop(obj);
	}
    public void StartDisney()
    {
        if (!Is2DRoot)
        {
            TweenScaleDisney.Begin(ScalingRoot, 2.0f, Vector3.one, new Vector3[] { Vector3.one, new Vector3(1.05f, 0.95f, 1.05f), new Vector3(0.95f, 1.05f, 0.95f), Vector3.one });
        }
        else
        {
            TweenScaleDisney.Begin(ScalingRoot, 2.0f, baseScale, new Vector3[] { Vector3.one, new Vector3(1.05f, 0.95f, 1.05f), new Vector3(0.95f, 1.05f, 0.95f), Vector3.one });
        }
    }

	public void StopDisney()
	{
		TweenScaleDisney.Stop(ScalingRoot);
	}

	/// <summary>
	/// The callback fades alpha on every SpriteRenderer under this object, inactive ones included.
	/// It also moves the first child between one unit up and its original spot using value squared:
	/// at 0.6, t = 0.36, so the child sits 0.64 units up.
	/// </summary>
	private void SetupSelectionTweener()
	{
		if (tweener)
		{
			return;
		}
		tweener = gameObject.AddComponent<FloatLinearTweener>();

		if (transform.childCount > 0)
		{
			SpriteRenderer[] srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

			Transform selectionTransform = transform.GetChild(0);
			Vector3 originalPosition = selectionTransform.localPosition;
			Vector3 targetPosition = originalPosition + Vector3.up;

			tweener.Set(1f, 1f, 0.6f, 2.5f, 2.5f, delegate (float value)
			{
				for (int i = 0; i < srs.Length; ++i)
				{
					SpriteRenderer sr = srs[i];

					if (sr == null)
					{
						continue;
					}

					Color c = sr.color;
					c.a = value;
					sr.color = c;
				}
				selectionTransform.localPosition = Vector3.Lerp(targetPosition, originalPosition, value * value);
			}, delegate
			{
                // When the finished run has direction false, the data is pumped and the tweener is
                // destroyed, so the next Select builds a fresh one.
                if(!tweener.direction)
                {
                    data.Pump();
                    Destroy(tweener);
                }
			});
		}
    }

    #region IMapObject Implementation
    /// <summary>
    /// The explicit implementation exposes the Component's own gameObject and transform through
    /// IMapObject.
    /// </summary>
    GameObject IMapObject.gameObject { get { return gameObject; } }
    Transform IMapObject.transform { get { return transform; } }
    #endregion IMapObject Implementation
}
