using UnityEngine;

// Base of the quest vehicles (Steamship, Train, the delivery Helicopter): moves along a row of
// path nodes with iTween, is available (tappable, ready to be sent) only while standing at the
// end of its main path, and calls onReturn when it gets back. onReturnOnce is a callback added
// to onReturn for a single trip and taken off again when the vehicle returns.
public abstract class Vehicle : MonoBehaviour
{
	public delegate void EventHandler();

	// The main path; the vehicle is home at its last node.
	public BezierPath path;

	public EventHandler onReturn;

	protected EventHandler onReturnOnce;

	protected float speed = 1f;

	// The idle rocking of a vehicle at rest (a ship on the water): the root tilts back and forth
	// by up to wiggleAngle degrees.
	[SerializeField]
	protected Transform wiggleRoot;

	[SerializeField]
	protected float wiggleAngle = 2f;

	[SerializeField]
	protected float wiggleSpeed = 1.5f;

	private bool wiggle;
	private float wiggleTime;
	private Collider ownCollider;

	public bool available { get; set; }

	public virtual bool unlocked
	{
		get { return true; }
	}

	public Collider collider
	{
		get
		{
			if (ownCollider == null) ownCollider = GetComponent<Collider>();
			return ownCollider;
		}
	}

	public void ToggleWiggle(bool _on)
	{
		wiggle = _on;
		wiggleTime = 0f;
		if (!_on && wiggleRoot != null) wiggleRoot.localRotation = Quaternion.identity;
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		if (!wiggle || wiggleRoot == null) return;
		wiggleTime += Time.deltaTime;
		wiggleRoot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, Mathf.Sin(wiggleTime * wiggleSpeed) * wiggleAngle));
	}

	protected virtual void OnDisable()
	{
		iTween.Stop(gameObject);
	}

	// Runs the vehicle along the nodes; the time is the length of the route over speed.
	protected virtual void Set(Transform[] _currentPath)
	{
		iTween.Stop(gameObject);
		PathBegin();
		float distance = 0f;
		for (int i = 1; i < _currentPath.Length; i++)
			distance += Vector3.Distance(_currentPath[i].position, _currentPath[i - 1].position);
		iTween.MoveTo(gameObject, iTween.Hash("path", _currentPath, "time", speed > 0f ? distance / speed : 0f, "easetype", "easeInOutSine", "oncomplete", "PathDone"));
	}

	// On the way: not available, not tappable, not rocking.
	protected virtual void PathBegin()
	{
		available = false;
		ToggleWiggle(false);
		if (collider != null) collider.enabled = false;
	}

	protected virtual void PathDone()
	{
		available = path != null && path.count > 0 && path[path.count - 1] == transform.position;
		if (available) OnReturn();
	}

	public virtual void OnReturn()
	{
		EventHandler handlers = onReturn;
		if (onReturnOnce != null)
		{
			onReturn -= onReturnOnce;
			onReturnOnce = null;
		}
		ToggleWiggle(true);
		if (handlers != null) handlers();
	}
}
