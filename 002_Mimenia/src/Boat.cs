using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

// The cargo boat of the boat crates (QuestManagerBoat): Summon brings it in along the main path
// to the wharf, where it is available and takes the crates; Send takes it away along pathAway.
// After loading it is placed to match the saved timer: docked while the crates are on offer,
// away otherwise.
public class Boat : Vehicle
{
	public static Boat instance;

	[SerializeField]
	private BezierPath pathAway;

	[Tooltip("Обычная скорость")]
	[SerializeField]
	private float defaultSpeed = 1.0f;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	protected override void Start()
	{
		base.Start();
		Player.OnLoaded += OnLoad;
	}

	private void OnDestroy()
	{
		Player.OnLoaded -= OnLoad;
		if (instance == this)
			instance = null;
	}

	private void OnLoad(Player _player, bool _first)
	{
		if (_player != Player.Current)
			return;

		iTween.Stop(gameObject);
		var quests = _player.GetComponentInChildren<QuestManagerBoat>();
		if (quests != null && quests.currentTimer > Clocks.time)
		{
			// Docked: at the end of the main path, ready for the crates.
			if (path != null && path.count > 0)
				transform.position = path[path.count - 1];
			available = true;
			ToggleWiggle(true);
			return;
		}

		if (pathAway != null && pathAway.count > 0)
			transform.position = pathAway[pathAway.count - 1];
		available = false;
		ToggleWiggle(false);
	}

	// Brings the boat in; _speedFactor speeds it up (2 when summoned at once). _onReturn runs once
	// when it has docked.
	public void Summon(EventHandler _onReturn, int _speedFactor)
	{
		if (available)
		{
			if (_onReturn != null) _onReturn();
			return;
		}

		if (_onReturn != null)
		{
			if (onReturnOnce != null) onReturn -= onReturnOnce;
			onReturnOnce = _onReturn;
			onReturn += onReturnOnce;
		}

		speed = defaultSpeed * Mathf.Max(1, _speedFactor);
		if (path != null && path.count > 0)
		{
			transform.position = path[0];
			Set(path.nodes);
		}
		else
		{
			available = true;
			OnReturn();
		}
	}

	// Takes the boat away from the wharf.
	public void Send()
	{
		speed = defaultSpeed;
		if (pathAway != null && pathAway.count > 0)
			Set(pathAway.nodes);
		else
			PathBegin();
	}
}
