using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window that connects its speed-up button to SpeedUp on wake, before the base window setup.
/// </summary>
public class UISpeedUp : WindowBase
{
	[SerializeField]
	private Button speedUpButton;

	protected override void Awake()
	{
		speedUpButton.onClick.AddListener(SpeedUp);
		base.Awake ();
	}

	private void SpeedUp()
	{

	}
}
