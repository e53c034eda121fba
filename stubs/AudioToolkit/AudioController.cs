// Stand-in for ClockStone Audio Toolkit's AudioController: no sound comes out; it keeps the audio IDs played, the music
// playing and the category volumes, on the scene's AudioController (one is made on first use if the scene has none),
// and writes each sound played, with its category's volume, to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	// The categories and their audio items, as set up on the scene's AudioController.
	public AudioCategory[] AudioCategories = new AudioCategory[0];

	[NonSerialized] readonly List<string> played = new List<string>();
	[NonSerialized] readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
	[NonSerialized] AudioObject music;

	static AudioController instance;

	static AudioController Instance
	{
		get
		{
			if (instance == null)
				instance = FindObjectOfType<AudioController>();
			if (instance == null)
				instance = new GameObject("AudioController").AddComponent<AudioController>();
			return instance;
		}
	}

	// The audio IDs played so far, music included, in order.
	public static IList<string> Played
	{
		get { return Instance.played; }
	}

	// The audio ID of the music playing (fading out counts), or null.
	public static string CurrentMusic
	{
		get
		{
			AudioObject m = Instance.music;
			return m != null && m.IsPlaying() ? m.audioID : null;
		}
	}

	public static AudioObject Play(string audioID)
	{
		return Instance.Create(audioID, Instance.transform.position, Instance.transform, false);
	}

	public static AudioObject Play(string audioID, Transform parentObj)
	{
		if (parentObj == null)
			return Play(audioID);
		return Instance.Create(audioID, parentObj.position, parentObj, false);
	}

	public static AudioObject Play(string audioID, Vector3 worldPosition)
	{
		return Instance.Create(audioID, worldPosition, null, false);
	}

	public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj)
	{
		return Instance.Create(audioID, worldPosition, parentObj, false);
	}

	// Music loops until StopMusic or the next PlayMusic, which stops the one before.
	public static AudioObject PlayMusic(string audioID)
	{
		AudioController controller = Instance;
		if (controller.music != null)
			controller.music.Stop();
		controller.music = controller.Create(audioID, controller.transform.position, controller.transform, true);
		return controller.music;
	}

	public static void StopMusic(float fadeOut)
	{
		AudioObject m = Instance.music;
		if (m == null || !m.IsPlaying())
			return;
		m.stopAfterFadeOut = true;
		m.FadeOut(fadeOut);
	}

	public static AudioCategory GetCategory(string name)
	{
		foreach (AudioCategory category in Instance.AudioCategories)
			if (category != null && category.Name == name)
				return category;
		return null;
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		Instance.volumes[name] = volume;
		AudioCategory category = GetCategory(name);
		if (category == null)
			Debug.LogWarning("No audio category with name " + name);
		else
			category.Volume = volume;
	}

	// The volume last set for the category (1 if never set).
	public static float GetCategoryVolume(string name)
	{
		AudioCategory category = GetCategory(name);
		if (category != null)
			return category.Volume;
		float volume;
		return Instance.volumes.TryGetValue(name, out volume) ? volume : 1f;
	}

	// The volume of the category that holds the audio item, 1 if none does.
	float CategoryVolume(string audioID)
	{
		foreach (AudioCategory category in AudioCategories)
			if (category != null && Array.Exists(category.AudioItems, i => i != null && i.Name == audioID))
				return category.Volume;
		return 1f;
	}

	AudioObject Create(string audioID, Vector3 position, Transform parent, bool loop)
	{
		played.Add(audioID);
		Debug.Log("AudioController: plays " + audioID + (loop ? " (music)" : "") + " at volume " + CategoryVolume(audioID));
		GameObject go = new GameObject("AudioObject " + audioID);
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.position = position;
		AudioObject audio = go.AddComponent<AudioObject>();
		audio.Begin(audioID, loop);
		return audio;
	}
}
