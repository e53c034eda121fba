using UnityEngine;
using UnityEngine.UI;

// A bubble with a progress bar (the long press that lifts a building).
public class ProgressBubble : Bubble
{
	[SerializeField]
	private Image fill;

	public float Value { get; private set; }

	public void Set(float _progress)
	{
		Value = Mathf.Clamp01(_progress);
		if (fill != null)
			fill.fillAmount = Value;
	}
}
