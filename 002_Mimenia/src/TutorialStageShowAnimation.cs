/*
 * Opens the training animation window for the chosen animation, lets the window's OK button
 * through the camera restrictions, and completes only when that window closes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialStageShowAnimation : TutorialAction
{
	public const string Name = "Windows/ShowAnimation";
	public const string Description = "Открывает окно с анимацией.";

	[Tooltip("Тип анимации")]
	public TraningAnimationEnum typeAnim; 
	
	protected override void Begin()
	{
		GameCamera.Allow(this, GameCamera.Restrictions.None, null, new[] {UITraningAnim.instance.okButton.gameObject});
		UITraningAnim.instance.PlayAnim(typeAnim);
		UITraningAnim.instance.OnThisClosed += Complete;
	}
}
