using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A button that also shows the pointer over it: OnHover scales it up while a pointer or a dragged
// object is over it. Switched off, it neither hovers nor clicks.
public class EnhancedButton : Button
{
	public float HoverScale = 1.1f;

	public bool IsHovered { get; private set; }

	public void OnHover(bool _hover, PointerEventData _eventData)
	{
		if (!enabled)
		{
			_hover = false;
		}
		IsHovered = _hover;
		transform.localScale = _hover ? Vector3.one * HoverScale : Vector3.one;
	}
}
