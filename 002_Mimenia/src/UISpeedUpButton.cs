using System;
using UnityEngine;

/// <summary>
/// Tracks the live speed-up button. Enabling it sets Current and raises OnShow; disabling it clears
/// Current and raises OnHide.
/// </summary>
public class UISpeedUpButton : MonoBehaviour
{

	public static Action OnShow;
	public static Action OnHide;
	public static UISpeedUpButton Current { get; private set; }

	private void OnEnable()
	{
		Current = this;
		OnShow.Execute();
	}

	private void OnDisable()
	{
		Current = null;
		OnHide.Execute();
	}
}
