using System;
using System.Collections;
using Mimenia.SDK.Tools;
using UnityEngine;

// The delivery station's helicopter. Send flies it off on a car-quest trip of FlightTime seconds
// (along pathOut when set); when the time is up it flies back along the main path and returns
// (onReturn). SpeedUp brings it back at once. Loaded/OnLoaded tell the station when the
// helicopter's view is there to be found.
public class Helicopter : Vehicle
{
	public static event Action OnLoaded;

	public static bool Loaded { get; private set; }

	public float FlightTime = 25f;

	[SerializeField]
	private BezierPath pathOut;

	private long returnAt;
	private Coroutine flight;

	// Seconds until the helicopter is back; 0 while at home.
	public long ReturnTime
	{
		get { return Math.Max(0L, returnAt - Clocks.time); }
	}

	protected override void Start()
	{
		base.Start();
		available = true;
		Loaded = true;
		OnLoaded.Execute();
	}

	private void OnDestroy()
	{
		Loaded = false;
	}

	public void Send(EventHandler _onReturn)
	{
		if (!available) return;
		Attach(_onReturn);
		returnAt = Clocks.time + (long) FlightTime;
		if (pathOut != null && pathOut.count > 0)
			Set(pathOut.nodes);
		else
			PathBegin();
		StartFlight();
	}

	// Back now: at home the return is reported at once, otherwise the helicopter flies back.
	public void SpeedUp(EventHandler _onReturn)
	{
		Attach(_onReturn);
		if (available)
		{
			OnReturn();
			return;
		}
		returnAt = Clocks.time;
		StartFlight();
	}

	protected override void PathDone()
	{
		// Reaching the end of the way out is not a return.
		if (pathOut != null && pathOut.count > 0 && pathOut[pathOut.count - 1] == transform.position) return;
		base.PathDone();
	}

	private void Attach(EventHandler _onReturn)
	{
		if (_onReturn == null) return;
		if (onReturnOnce != null) onReturn -= onReturnOnce;
		onReturnOnce = _onReturn;
		onReturn += onReturnOnce;
	}

	private void StartFlight()
	{
		if (flight != null) StopCoroutine(flight);
		flight = StartCoroutine(Flight());
	}

	private IEnumerator Flight()
	{
		while (Clocks.time < returnAt)
			yield return null;

		flight = null;
		if (path != null && path.count > 0)
		{
			Set(path.nodes);
		}
		else
		{
			available = true;
			OnReturn();
		}
	}
}
