/*
 * Plays the sound named by Sound through AudioController and completes at once, without waiting
 * for playback to finish.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;
using Mimenia.SDK;

/// <summary>
/// Проиграет звук по имени.
/// </summary>
public class TutorialActionSFX : Mimenia.SDK.Tutorial.TutorialAction 
{
	public const string Name = "Misc/SFX";
	public string Sound = string.Empty;

	protected override void Begin()
	{
		AudioController.Play(Sound);
		Complete();
	}
}
