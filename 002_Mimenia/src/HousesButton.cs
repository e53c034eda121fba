/*
 * A drop target for map objects dragged from the city: when the pointer enters the button during a
 * drag it takes the dragged transform from UIMainInterface, then a coroutine waits for the left
 * mouse button to be released and calls OnPointerUp. That call looks up the object's EntityView
 * and passes its entity to the virtual PointerUp, which subclasses override to open the sale or
 * storage window before the base hides the house-button panel. The static imWork flag is shared
 * with UIMainInterface so that its drag-end handler leaves the panel alone while a button is
 * handling the drop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using EntityBase = Mimenia.SDK.Entities.EntityBase;
using Input = Mimenia.SDK.Input;

public class HousesButton : MonoBehaviour, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// True from pointer enter until the drop is handled or the pointer leaves;
    /// UIMainInterface.OnDragEnd reads it and then skips hiding the panel.
    /// </summary>
    public static bool imWork = false;
    private EnhancedButton button;
    private Transform draggedObj;
    private Canvas myCanvas;

    private void Awake()
    {
        button = GetComponent<EnhancedButton>();
        myCanvas = UIMainInterface.MainInterface.myCanvas;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        draggedObj = UIMainInterface.MainInterface.draggedObject;

		if (button) button.OnHover(true, eventData);

        // The coroutine lets the drop be handled from the mouse-up that ends the camera drag, even
        // if the button's own pointer-up event does not fire.
        HousesButton.imWork = true;
        StartCoroutine(WaitMouseUP());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Vector2 locpos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out locpos);
        locpos = myCanvas.transform.TransformPoint(locpos);
        // The exit is ignored when the angle between the button's world position and the pointer's
        // world point, both taken as vectors from the origin, is under 10 degrees, so hover and
        // imWork stay set.
        if (Vector3.Angle(transform.position, locpos) < 10) return;

		if (button) button.OnHover(false, eventData);

        draggedObj = null;
        HousesButton.imWork = false;
    }

	IEnumerator WaitMouseUP()
	{
	    while (Input.GetMouseButton(0))
	    {
	        yield return null;
	    }

	    OnPointerUp();
	}


    /// <summary>
    /// This can run twice for one release, from the event system and from the coroutine; draggedObj
    /// is cleared on the first run, so the second run only hides the panel.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData = null)
    {
        HousesButton.imWork = false;

        if (draggedObj == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }

        EntityView entityView = draggedObj.GetComponent<EntityView>();
        draggedObj = null;
        if (entityView == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }

        var entity = entityView.Entity;

        PointerUp(entity);
    }

    /// <summary>
    /// The base only hides the house-button panel, and overrides call it after opening their
    /// window.
    /// </summary>
    public virtual void PointerUp(EntityBase entity)
    {
        UIMainInterface.MainInterface.ShowHouseButton(false);
    }
}

public class SaleHousesButton : HousesButton
{
    public override void PointerUp(EntityBase entity)
    {
        UISaleBuilding.Show(entity);
        base.PointerUp(entity);
    }
}

public class InStorageHousesButton : HousesButton
{
    public override void PointerUp(EntityBase entity)
    {
        UIMoveBuildingsInStorage.Show(entity);
        base.PointerUp(entity);

    }
}
