/*
 * A clickable bubble: a tap or pointer click runs the assigned onClick callback, or, when none is
 * set, sends OnTap to the nearest parent MapObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BubbleButton : Bubble, IPointerClickHandler, IClickable
{
	public System.Action onClick;

	#region implemented abstract members of IClickable

	public void OnTap()
	{
		if (onClick != null)
			onClick();
		else
		{
			MapObject mapObject = GetComponentInParent<MapObject> ();
			if (mapObject != null)
				mapObject.SendMessage ("OnTap");
		}
	}

	#endregion

	#region IPointerClickHandler implementation

	public void OnPointerClick (PointerEventData eventData)
	{
		OnTap ();
	}

		#endregion

}
