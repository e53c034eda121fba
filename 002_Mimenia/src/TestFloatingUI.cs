/*
 * Pins a UI menu over a world object by projecting its position to the screen with the main
 * camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestFloatingUI : MonoBehaviour
{
	public RectTransform canvasRectT;

	public RectTransform menu;

	public Transform objectToFollow;

	public TestFloatingUI()
	{
	}

	private void LateUpdate()
	{
		Vector2 vector;
		// The screen point is mapped into canvas-local space through the HUD camera, and that
		// point becomes the menu's anchored position.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(this.canvasRectT, RectTransformUtility.WorldToScreenPoint(Camera.main, this.objectToFollow.position), HUD.Camera, out vector);
		this.menu.anchoredPosition = vector;
	}
}
