/*
 * Completes when a chosen button is clicked, while the camera lets only that button's GameObject
 * through. UIElement must be assigned before Begin, which dereferences it. End removes both the
 * listener and the permission.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class TutorialConditionClickUI : TutorialCondition {

	public const string Name = "Conditions/UIClicked";
	public const string Description = "Срабатывает при нажатии на определенный объект";

	public Button UIElement;

	protected override void Begin() {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, new GameObject[] { UIElement.gameObject });
		UIElement.onClick.AddListener(UIClicked);
	}

	protected override void End() {
		UIElement.onClick.RemoveListener(UIClicked);
        GameCamera.Disallow(this);
	}

	void UIClicked() {
		Complete();
	}

}
