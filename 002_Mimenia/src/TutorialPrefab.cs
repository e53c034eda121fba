using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

// A tutorial stage written as code: OnBegin sets it up, OnEnd takes it down. A stage that only
// sets things up completes at once; one that calls AddPause waits until it calls Complete.
public abstract class TutorialPrefab : TutorialAction
{
	// The interface objects the stage lets the player touch.
	[System.NonSerialized]
	public List<GameObject> UITargets = new List<GameObject>();

	private bool paused;

	protected abstract void OnBegin();

	protected abstract void OnEnd();

	protected void AddPause()
	{
		paused = true;
	}

	protected override void Begin()
	{
		paused = false;
		UITargets.Clear();
		OnBegin();
		if (!paused && !IsComplete)
		{
			Complete();
		}
	}

	protected override void End()
	{
		OnEnd();
		paused = false;
	}
}
