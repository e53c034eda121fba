/*
 * Same drag-to-extend flag as PathFlag, but for TheRoad. While the road is in edit mode, a drag
 * claims the flag and sets an anchor on the first event, then adds a snapped cell each time the
 * cursor moves half a cell or more from the anchor.
 */
using Mimenia.SDK.Buildings;
using Mimenia.SDK.Road;
using UnityEngine;

public class RoadFlag : RoadFlagBase
{
    protected override void Drag(ref Transform _draggedObject)
    {
        if (!TheRoad.Instance.EditMode || _draggedObject != null)
        {
            return;
        }

        _draggedObject = transform;

        if (lastMousePosition == Vector3.zero || lastMousePosition == Input.mousePosition)
        {
            lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();

            return;
        }

        var distance = Vector3.Distance(lastMousePosition, GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition));

        if (distance < TheRoad.Instance.CellWidth / 2)
        {
            return;
        }
        lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();


        var newPoint = new RoadPoint(lastMousePosition, TheRoad.Instance);
        TheRoad.Instance.AddPoint(newPoint, false);
        _draggedObject = transform;
    }

    /// <summary>
    /// Places the flag 0.6 above CurrentPoint's cell with no offset, whereas MoveToDefault adds
    /// defaultPosition; both need CurrentPoint to be set.
    /// </summary>
    public void MoveToCenter()
    {
        transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f, TheRoad.Instance.CurrentPoint.PointToWorld.y);
    }

    public override void MoveToDefault()
    {
        transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f, TheRoad.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
