using UnityEngine;

// The plane of the board tasks (QuestManagerBoard): the board takes orders only while the plane
// is at home (available), and its return (onReturn) tells the board it is ready again.
public class Airplane : Vehicle
{
	public static Airplane instance;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	protected override void Start()
	{
		base.Start();
		// It starts at home: the end of its main path.
		if (path != null && path.count > 0)
			transform.position = path[path.count - 1];
		available = true;
		ToggleWiggle(true);
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
