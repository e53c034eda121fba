using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

// The request to rate the game: Rate opens the store page and reports the vote; Later only
// closes, so the request may come again.
public class UIVoteInterface : WindowBase
{
	[SerializeField]
	private string storeURL;

	[SerializeField]
	private Button rateButton;

	[SerializeField]
	private Button laterButton;

	private Action onVoted;

	public static void Show(Action _onVoted)
	{
		UIVoteInterface window = GUIManager.Instance.GetWindow<UIVoteInterface>();
		if (window == null)
		{
			return;
		}
		window.onVoted = _onVoted;
		window.Open();
	}

	public override void OnOpen()
	{
		rateButton.onClick.AddListener(Rate);
		laterButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		rateButton.onClick.RemoveAllListeners();
		laterButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Rate()
	{
		Action voted = onVoted;
		onVoted = null;
		if (!string.IsNullOrEmpty(storeURL))
		{
			NativeTools.OpenURL(storeURL);
		}
		Close(false);
		voted.Execute();
	}
}
