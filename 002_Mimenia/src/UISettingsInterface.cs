/*
 * Show opens the window from GUIManager if it has one. OnOpen wires the three buttons and OnClose
 * removes all listeners, so each opening adds them once.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

// The settings: sound and music on or off (SoundManager keeps them in PlayerPrefs).
public class UISettingsInterface : WindowBase
{
	[SerializeField]
	private Button soundButton;

	[SerializeField]
	private Button musicButton;

	[SerializeField]
	private Button closeButton;

	public static void Show()
	{
		UISettingsInterface window = GUIManager.Instance.GetWindow<UISettingsInterface>();
		if (window != null)
		{
			window.Open();
		}
	}

	public override void OnOpen()
	{
		// Each click flips the current value, e.g. with sound on it calls ToggleSound(false).
		soundButton.onClick.AddListener(() => SoundManager.ToggleSound(!SoundManager.sfx));
		musicButton.onClick.AddListener(() => SoundManager.ToggleMusic(!SoundManager.music));
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		soundButton.onClick.RemoveAllListeners();
		musicButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
