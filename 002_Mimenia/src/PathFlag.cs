/*
 * Flag that is dragged across the Path road in edit mode to extend it cell by cell. The first drag
 * event stores an anchor; after that, each move of at least half a cell from the anchor snaps the
 * cursor to a cell and adds it.
 */
using Mimenia.SDK.Buildings;
using Mimenia.SDK.Road;
using UnityEngine;


public class PathFlag :RoadFlagBase
{
    protected override void Drag(ref Transform _draggedObject)
    {
        if (!Path.Instance.EditMode || _draggedObject != null)
        {
            return;
        }

        _draggedObject = transform;

        if (lastMousePosition == Vector3.zero || lastMousePosition == Input.mousePosition)
        {
            lastMousePosition = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);

            return;
        }

        var distance = Vector3.Distance(lastMousePosition, GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition));

        // Example: with CellWidth 2, the cursor must move 1 unit from the anchor before a cell is
        // added.
        if (distance < Path.Instance.CellWidth / 2)
        {
            return;
        }
        lastMousePosition = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);


        var newPoint = new RoadPoint(lastMousePosition, Path.Instance);
        Path.Instance.AddPoint(newPoint, false);
        _draggedObject = transform;
    }

    /// <summary>
    /// Needs Path's CurrentPoint to be set; places the flag 0.6 above that cell, plus the
    /// defaultPosition offset.
    /// </summary>
    public override void MoveToDefault()
    {
        transform.position = new Vector3(Path.Instance.CurrentPoint.PointToWorld.x, 0.6f, Path.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
