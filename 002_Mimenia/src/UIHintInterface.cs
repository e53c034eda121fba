using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

// The hint behind the population counter: how the city gets more people. Only the close button
// acts.
public class UIHintInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;

	public override void OnOpen()
	{
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
