// Stand-in for ClockStone Audio Toolkit's AudioObject: one played sound on its own GameObject. There are no clips
// here, so a sound is over once its first frame has run; music loops until stopped. Stopping destroys the object.
using System;
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public bool stopAfterFadeOut = true;

	[NonSerialized] string id;
	[NonSerialized] bool loop;
	[NonSerialized] bool stopped;
	[NonSerialized] float fadeLength;
	[NonSerialized] float fadeLeft = -1f;
	[NonSerialized] float currentVolume = 1f;

	public string audioID
	{
		get { return id; }
	}

	public float volume
	{
		get { return currentVolume; }
	}

	internal void Begin(string audioID, bool looped)
	{
		id = audioID;
		loop = looped;
	}

	public bool IsPlaying()
	{
		return !stopped && this != null;
	}

	public void Stop()
	{
		if (stopped)
			return;
		stopped = true;
		Destroy(gameObject);
	}

	public void FadeOut(float fadeOutLength)
	{
		if (stopped)
			return;
		if (fadeOutLength <= 0f)
		{
			currentVolume = 0f;
			if (stopAfterFadeOut)
				Stop();
			return;
		}
		fadeLength = fadeOutLength;
		fadeLeft = fadeOutLength;
	}

	void Update()
	{
		if (stopped)
			return;
		if (fadeLeft >= 0f)
		{
			fadeLeft -= Time.deltaTime;
			currentVolume = Mathf.Clamp01(fadeLeft / fadeLength);
			if (fadeLeft <= 0f)
			{
				fadeLeft = -1f;
				currentVolume = 0f;
				if (stopAfterFadeOut)
					Stop();
			}
			return;
		}
		if (!loop)
			Stop();
	}
}
