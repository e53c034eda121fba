/*
 * Keeps the A* grid graph in step with the town's map objects, and runs selecting and dragging
 * those objects. ApplyNavArea writes an owner and a penalty onto the grid nodes under an object.
 * For NormalWithSafety objects it also records the safety ring and bonus nodes, which
 * NodeIsAvailable and the bonus display read later. Each control mode installs its own MapObject
 * and GameCamera callbacks. A long press in Normal mode enters Drag mode and selects the object,
 * selection hooks the camera's drag events, and each drag step re-checks placement. Deselection
 * runs DragAccept, which finalizes the object at its new spot or cancels it back. Drag state lives
 * in instance fields shared by these methods, and the static events let other code veto a confirm
 * or a cancel.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Road;
using Mkingdom;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mkingdom.Quests;

public partial class Map : MonoBehaviour {
    public delegate void MapObjectEventHandler(MapObject mapObject);

    /// <summary>
    /// Receives the centre and the whole-unit x and z sizes of the map area, as sent by InitNav.
    /// </summary>
    public delegate void GridUpdateEventHandler(Vector3 center, int onGridUpdatewidth, int depth);

    /// <summary>
    /// Handlers set isAllowed to false to veto, and DragAccept and DragCancel then back off unless
    /// the call is forced.
    /// </summary>
    public delegate void ConfirmationDelegate(ref bool isAllowed);

    /// <summary>
    /// The second argument is true when the cancel follows a DragAccept that could not place the
    /// object, and false for a plain DragCancel.
    /// </summary>
    public delegate void CancelDelegate(ref bool isAllowed, bool _failedToAccept);

    /// <summary>
    /// Handlers may switch on or off the confirm bubble that onDragEnd would show.
    /// </summary>
    public delegate void DargEndDelegate(ref bool _showConfirm);

    /// <summary>
    /// The selected object, which in Drag mode is also the one being dragged. Only SelectMapObject
    /// sets it and only DeselectCurrentMapObject clears it.
    /// </summary>
    protected MapObject currentMapObject;

    public event MapObjectEventHandler onObjectSelect;

    public event MapObjectEventHandler onObjectDeselect;

    public enum MapControlMode {
        Normal,
        Tutorial,
        Drag
    }

    /// <summary>
    /// Switched only by NormalMode, TutorialMode and DragMode, each of which also replaces the
    /// MapObject and camera callbacks.
    /// </summary>
    public MapControlMode currentMode { get; private set; }

    public MapObject CurrenltyDragged {
        get { return currentMode == MapControlMode.Drag ? currentMapObject : null; }
    }

    /// <summary>
    /// Set by InitNav from the first grid graph; ApplyTownUnitsToGrid resets and refills only the
    /// nodes inside it.
    /// </summary>
    [HideInInspector]
    public Bounds sceneBounds;

    /// <summary>
    /// Turns true in Start once InitNav has run, just before Normal mode is entered.
    /// </summary>
    public static bool initialized;

    public BoxCollider MapBorders;

    public static event ConfirmationDelegate BeforeDragConfirm;
    public static event CancelDelegate BeforeDragCancel;
    public static event DargEndDelegate BeforeDragEnd;

    /// <summary>
    /// Raised on each camera drag end while a draggable object is selected, with that object.
    /// </summary>
    public static event Action<MapObject> OnDragEnd;

    /// <summary>
    /// Raised at the end of DragFinalize with the object that was selected when finalizing began,
    /// even if finalizing deselected it, or with null if there was none.
    /// </summary>
    public static event Action<MapObject> OnDragFinalize;

    /// <summary>
    /// Raised by ApplyNavArea for every non-null object, walkers included, before any node changes.
    /// </summary>
    public static event Action<MapObject> OnApplyNavArea;

    public static GridUpdateEventHandler onGridUpdate;

    /// <summary>
    /// Penalty given to nodes that ApplyNavArea frees, or fills with no owner.
    /// </summary>
    public const uint basePenalty = 0;

    public static Map instance;

    /// <summary>
    /// Per-drag callbacks passed to DragMode. The matching one runs once the drag is confirmed or
    /// cancelled, and both are then cleared.
    /// </summary>
    private Action OnDragConfirm;
    private Action OnDragCancel;

    /// <summary>
    /// width, height and GridSize are read only by OnDrawGizmos to draw the editor grid.
    /// </summary>
    public int width = 50;
    public int height = 50;

    public int GridSize = 12;
    /// <summary>
    /// The pending one-frame Deselection routine, or null. It is kept so that a window opening can
    /// stop it, and so that only one runs at a time.
    /// </summary>
    private Coroutine deselectRoutione;

    protected GameCamera gameCamera {
        get { return GameCamera.instance; }
    }

    /// <summary>
    /// GameCamera.instance must already exist here, because its drag-end event is hooked directly.
    /// </summary>
    void Awake() {
        instance = this;
        GUIManager.OnWindowClosed += TimeoutDeselect;
        GUIManager.OnWindowOpened += CancelDeselect;
        GameCamera.instance.onDragEnd += onDragEnd;
        Player.OnBeforeLoad += Reset;
    }

    /// <summary>
    /// Runs before a player's data loads. A first load of the current player leaves the map as it
    /// is. Any other load cancels an open drag, which handlers may still veto since the cancel is
    /// not forced, then drops the selection and wipes every node's owner and penalty.
    /// </summary>
    void Reset(Player _player, bool _isFirstLoad) {
        if (_player.IsCurrent() && _isFirstLoad) {
            return;
        }

        DragCancel();
        DeselectCurrentMapObject(null);
        Clear();
    }

    /// <summary>
    /// Stops a pending Deselection when any window opens, so the highlights it would hide stay up.
    /// </summary>
    void CancelDeselect(WindowBase _windowBase) {
        if (deselectRoutione != null) {
            StopCoroutine(deselectRoutione);
            deselectRoutione = null;
        }
    }

    /// <summary>
    /// Runs when a window closes and no other window is open, and schedules the highlights to be
    /// hidden. A routine already pending is left to run.
    /// </summary>
    void TimeoutDeselect(WindowBase _windowBase) {
        if (deselectRoutione != null) {
            return;
        }

        if (GUIManager.Instance.AnyWindowsOpened(true)) {
            return;
        }

        deselectRoutione = StartCoroutine(Deselection());
    }

    /// <summary>
    /// Waits one frame before hiding, so a window opened in that frame can still stop it through
    /// CancelDeselect.
    /// </summary>
    IEnumerator Deselection() {
        yield return null;

        SelectionHighlight.instance.Hide();
        RoadHighlight.instance.Hide();

        deselectRoutione = null;
    }

    /// <summary>
    /// InitNav runs one frame after Start, and the grid is filled a frame later once Normal mode is
    /// set. ApplyTownUnitsToGrid relies on the sceneBounds that InitNav sets.
    /// </summary>
    IEnumerator Start() {
        yield return null;

        InitNav();
        yield return null;
        initialized = true;
        NormalMode();
        ApplyTownUnitsToGrid();
    }

    void OnDestroy() {
        instance = null;
        Player.OnBeforeLoad -= Reset;
    }

    public void InitNav() {
        // Bounds extents are half-sizes, so sceneBounds spans twice the graph's node counts: a 100
        // × 80 graph gives a 200 × 160 box around the graph centre.
        var gridGraph = AstarPath.active.astarData.graphs[0] as GridGraph;
        sceneBounds = new Bounds();
        sceneBounds.extents = new Vector3(gridGraph.Width, 1, gridGraph.Depth);
        sceneBounds.center = gridGraph.center;

        // When MapBorders is set, its box is what onGridUpdate listeners receive, with its sizes
        // truncated to whole units.
        var ceilBounds = MapBorders != null ? new Bounds(MapBorders.center, MapBorders.size) : sceneBounds;

        if (onGridUpdate != null) {
            onGridUpdate(ceilBounds.center, (int)ceilBounds.size.x, (int)ceilBounds.size.z);
        }
    }
	
    /// <summary>
    /// Any previous selection is deselected with force first, so its drag ends even if handlers
    /// would veto it.
    /// </summary>
    public virtual void SelectMapObject(MapObject mapObject) {
        if (currentMapObject) {
            DeselectCurrentMapObject(null, true);
        }

        if (onObjectSelect != null) {
            onObjectSelect(mapObject);
        }

        // Only draggable objects get the camera drag hooks, and DeselectCurrentMapObject removes
        // all of them again.
        if (mapObject.Draggable) {
            gameCamera.onTryObjectDrag += OnTryObjectDrag;
            gameCamera.onDragCellProgress += OnObjectDragProgress;
            gameCamera.onDragEnd += OnObjectDragEnd;
            // The click handler is a named method, so DeselectCurrentMapObject can remove it.
            GameCamera.OnClick -= OnClickDeselect;
            // Removing first keeps the click handler from being added twice if it is still
            // attached from an earlier selection.
            GameCamera.OnClick += OnClickDeselect;
        }

        // Assigned after the old object is deselected, so ShowBubble works on the new one and, in
        // Drag mode, draws its collision overlay.
        currentMapObject = mapObject;
        ShowBubble(currentMapObject);
    }

    /// <summary>
    /// Has the Transform signature of a click handler and runs an unforced deselect through the
    /// overload below.
    /// </summary>
    public void DeselectCurrentMapObject(Transform _target) {
        DeselectCurrentMapObject(_target, false);
    }

    /// <summary>
    /// Ignores clicks while the camera restricts them. Otherwise, a click on anything but the
    /// selected object or its children deselects with force.
    /// </summary>
    private void OnClickDeselect(Transform _target) {
        var isActive = (GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0;
        if (!isActive) {
            return;
        }

        DeselectCurrentMapObject(_target, true);
    }

    /// <summary>
    /// Does nothing when nothing is selected, or when the target is the selected object or one of
    /// its children. The drag is accepted first. If that returns false, meaning a vetoed cancel is
    /// waiting on its confirm bubble, the selection stays.
    /// </summary>
    public virtual void DeselectCurrentMapObject(Transform _target, bool _forced) {
        if (!currentMapObject || (_target != null && (_target == currentMapObject.transform || _target.IsChildOf(currentMapObject.transform)))) {
            return;
        }

        if (!DragAccept(_forced)) {
            return;
        }

        // DragAccept may already have deselected. In Drag mode, DragFinalize calls NormalMode and
        // then a nested unforced deselect, which clears currentMapObject.
        if (!currentMapObject) {
            return;
        }

        currentMapObject.Deselect();

        if (onObjectDeselect != null) {
            onObjectDeselect(currentMapObject);
        }

        gameCamera.onTryObjectDrag -= OnTryObjectDrag;
        gameCamera.onDragCellProgress -= OnObjectDragProgress;
        gameCamera.onDragEnd -= OnObjectDragEnd;
        // Removing a handler that was never added has no effect, so both click handlers are
        // removed unconditionally.
        GameCamera.OnClick -= DeselectCurrentMapObject;
        GameCamera.OnClick -= OnClickDeselect;
        currentMapObject = null;
    }

    /// <summary>
    /// Resets every node of the grid graph, not only those inside sceneBounds, to no owner and zero
    /// penalty. Safety zones and the objects' own node lists are left as they are.
    /// </summary>
    protected void Clear() {
        var graph = AstarPath.active.astarData.gridGraph;

        foreach (var node in graph.nodes) {
            node.mapObject = null;
            node.Penalty = 0;
        }
    }

    /// <summary>
    /// Rebuilds node ownership from scratch. Nodes inside sceneBounds are reset, then every object
    /// except yard units and free walkers claims its ceiled box with override, so later objects in
    /// MapObject.objectList win overlaps. The exeption object claims only free nodes, so it yields
    /// to objects applied before it, and objects after it override it.
    /// </summary>
    protected void ApplyTownUnitsToGrid(MapObject exeption = null) {
        if (AstarPath.active == null || AstarPath.active.astarData == null) {
            Debug.LogError("AstarPath is inactive");
            return;
        }

        var gridGraph = AstarPath.active.astarData.gridGraph;

        if (gridGraph == null) {
            Debug.LogError("No GripGraph found for AstarPath");
            return;
        }

        var nodes = gridGraph.GetNodesInArea(sceneBounds);

        if (nodes == null || nodes.Count == 0) {
            Debug.LogError("No nodes found.");
            return;
        }

        foreach (var node in nodes) {
            node.mapObject = null;
            node.Penalty = 0;
        }

        foreach (var mo in MapObject.objectList) {
            var type = mo.ObjectType;

            if (type == MapObject.Type.YardUnit || type == MapObject.Type.FreeWalker) {
                continue;
            }

            ApplyNavArea(mo.BoundingBoxCeiled, mo, exeption != mo);
        }
    }

    /// <summary>
    /// Tests a placement without moving the object. The ceiled box at _position must cover exactly
    /// MapSize.x × MapSize.z nodes, and each of them must pass NodeIsAvailable. Any other count
    /// fails, as when part of the box lies off the grid. An object with no entity view never fits.
    /// </summary>
    public static bool CheckFreeSpace(MapObject _object, Vector3 _position) {
        EntityView entityView = _object.data.Entity.ViewObject;

        if (entityView == null) {
            return false;
        }

        var gridGraph = AstarPath.active.astarData.gridGraph;
        var nodes = gridGraph.GetNodesInArea(_object.BoundingBoxCeiledFor(_position));
        var result = true;

        if ((int) _object.MapSize.x * (int) _object.MapSize.z != nodes.Count) {
            result = false;
        } else {
            foreach (var graphNode in nodes) {
                if (!NodeIsAvailable(_object, graphNode)) {
                    result = false;
                    break;
                }
            }
        }

        return result;
    }
	
	/// <summary>
	/// Camera hook that replaces the dragged transform only when a drag of the selected object
	/// starts or continues, and otherwise leaves the camera's own choice.
	/// </summary>
	protected void OnTryObjectDrag(ref Transform _draggedObject) {
		Transform newDragObject = OnTryObjectDrag(false);
		if (newDragObject != null)
			_draggedObject = newDragObject;
	}
	
    /// <summary>
    /// Works only in Drag mode with an object selected. When the active player is not the current
    /// one, it hands back the transform without touching the grid or the drag state. Otherwise,
    /// non-fence objects re-claim the free nodes under their ceiled box. The drag then begins
    /// either at once (_noRaycast, as StartDrag uses it) or only if the object is among those under
    /// the screen point. A null result means neither happened.
    /// </summary>
    protected Transform OnTryObjectDrag(bool _noRaycast) {
        if (!currentMapObject || currentMode != MapControlMode.Drag) {
            return null;
        }

        if (!Player.Active.IsCurrent()) {
            return currentMapObject.transform;
        }

        var currBuilder = currentMapObject.data.Entity as EntityBuilder;
        // For an EntityBuilder, the category comes from its Entity rather than from the placed
        // entity's data.
        var entityCategory = currBuilder != null ? currBuilder.Entity.Category : currentMapObject.data.Entity.EntityData.Category;

        if (entityCategory != EntityCategory.Fence) {
            ApplyNavArea(CurrenltyDragged.BoundingBoxCeiled, CurrenltyDragged);
        }

        if (_noRaycast) {
            _OnTryObjectDrag();
            return currentMapObject.transform;
        } else {
            GameObject[] objects = GameCamera.instance.GetScreenPointObjects();
			foreach (var go in objects) {
                if (go != currentMapObject.gameObject) {
                    continue;
                }

                _OnTryObjectDrag();
                return currentMapObject.transform;
            }
        }

        return null;
    }

    /// <summary>
    /// objectOrigin is where the drag began and where a cancel puts the object back.
    /// lastAllowedPoint is the last position that passed the placement check. allow holds that
    /// check's result. dragInProgress is set by the first drag step and cleared by DragFinalize.
    /// </summary>
    Vector3 objectOrigin;
    Vector3 lastAllowedPoint;
    bool allow;
    bool dragInProgress;

    /// <summary>
    /// The first call of a drag records the start position, and every call re-runs the placement
    /// check.
    /// </summary>
    void _OnTryObjectDrag() {
        if (!dragInProgress) {
            objectOrigin = lastAllowedPoint = currentMapObject.transform.position;
            dragInProgress = true;
        }

        OnObjectDragProgress();
    }

    /// <summary>
    /// Re-checks placement at the object's current position and updates the overlays. The footprint
    /// test matches CheckFreeSpace, and decorations may not cross a house fence either. On a pass,
    /// non-fence objects claim the free nodes under them without override, while a fence highlights
    /// the house it would attach to. A house being moved drags its fence along.
    /// </summary>
    protected bool OnObjectDragProgress() {
        if (currentMapObject == null) {
            return false;
        }

        var gridGraph = AstarPath.active.astarData.gridGraph;
        var nodes = gridGraph.GetNodesInArea(currentMapObject.BoundingBoxCeiled);
        var entityView = currentMapObject.data.Entity.ViewObject;

        var curBuilder = currentMapObject.data.Entity as EntityBuilder;
        var entityCategory = curBuilder != null ? curBuilder.Entity.Category : entityView.Entity.EntityData.Category;
        
        var isSpecialRules = entityCategory == EntityCategory.Factory ||
                             entityCategory == EntityCategory.Farm ||
                             entityCategory == EntityCategory.House;

        CollisionHighlight.instance.ShowCollisions(currentMapObject, nodes, isSpecialRules);

        allow = true;
        if ((int) currentMapObject.MapSize.x * (int) currentMapObject.MapSize.z != nodes.Count) {
            allow = false;
        } else {
            // check safety bonus nodes and nav area
            foreach (var graphNode in nodes) {
                if (!NodeIsAvailable(currentMapObject, graphNode)) {
                    allow = false;
                    break;
                }
            }
            
            if (entityCategory == EntityCategory.Decoration) {
                allow = allow && !HouseFenceBuilder.Instance.CheckCrossFence(currentMapObject);
            }
        }

        if (allow) {
            lastAllowedPoint = currentMapObject.transform.position;
        }

        if (!allow) {
            SoaringText.instance.Init(Language.Get("DragNotAllowed"));
            SelectionHighlight.instance.Hide();
        } else {
            if (entityCategory != EntityCategory.Fence) {
                ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, false, false);
            } else {
                // The house is looked up at the first node of the fence's box, as that node's
                // owner or else as the owner of the safety ring containing it. The highlight is
                // the house footprint plus one cell on each side, so a 3 × 3 house gives 5 × 5.
                var safeZMO = nodes.First().mapObject;
                if (safeZMO == null || safeZMO.data.Entity.EntityData.Category != EntityCategory.House) {
                    safeZMO = nodes.First().GetMapObjectBySafetyNode();
                }
                if (safeZMO != null) {
                    SelectionHighlight.instance.ShowHighlight(safeZMO.transform.position, new Vector2(safeZMO.MapSize.x+2, safeZMO.MapSize.z+2));
                }
            }
            
            SoaringText.instance.Hide();
        }

        if (entityCategory == EntityCategory.House) {
            HouseFenceBuilder.Instance.DragFence(currentMapObject.data.Entity.ID);
        }

        return allow;
    }

    bool DragAccept() {
        return DragAccept(false);
    }

    /// <summary>
    /// Ends a drag at the new position if it can. It returns false only when the object cannot be
    /// placed, a BeforeDragCancel handler vetoes and the call is not forced; the confirm bubble is
    /// then shown and the drag stays open. A BeforeDragConfirm veto also keeps the drag open but
    /// returns true, so a caller such as DeselectCurrentMapObject carries on.
    /// </summary>
    bool DragAccept(bool _forced) {
        if ((!dragInProgress) || currentMapObject == null) {
            return true; // already accepted
        }

        if (!allow && currentMapObject != null) {
            var pos = currentMapObject.transform.position;
            // A failing spot gets one more try. FindFreeSpace reports whether it found a position,
            // starting from the current one, and if so the object moves there.
            allow = FindFreeSpace(currentMapObject, pos, out pos);
            if (allow) {
                currentMapObject.transform.position = pos;
            }
        }

        var isAllow = true;

        if (!allow && currentMapObject != null) {
            if (BeforeDragCancel != null) {
                BeforeDragCancel(ref isAllow, true);
            }

            if (!isAllow && !_forced) {
                Bubbles.ShowConfirm(currentMapObject.BubbleNode, DragCancel);

                return false;
            }

            // Cancelling after a failed accept returns the object to its last valid position, not
            // to where the drag began. Inside DragCancel, BeforeDragCancel is raised again, this
            // time with false.
            objectOrigin = lastAllowedPoint;
            DragCancel(_forced);

            return true;
        }

        if (BeforeDragConfirm != null) {
            BeforeDragConfirm(ref isAllow);
        }

        if (!isAllow && !_forced) {
            return true;
        }

        DragFinalize();

        if (OnDragConfirm != null) {
            OnDragConfirm();
        }

        OnDragConfirm = null;
        OnDragCancel = null;

        return true;
    }

    void DragCancel() {
        DragCancel(false);
    }

    /// <summary>
    /// Does nothing outside a drag. An unforced cancel can be vetoed by BeforeDragCancel; otherwise
    /// the object goes back to objectOrigin and is finalized there.
    /// </summary>
    void DragCancel(bool _forced) {
        if (!dragInProgress) {
            return;
        }

        var isAllowed = true;

        if (BeforeDragCancel != null) {
            BeforeDragCancel(ref isAllowed, false);  
        }

        if (!isAllowed && !_forced) {
            return;
        }

        if (currentMapObject != null) {
            currentMapObject.transform.position = objectOrigin;
        }

        DragFinalize();

        if (OnDragCancel != null) {
            OnDragCancel();
        }

        OnDragConfirm = null;
        OnDragCancel = null;
    }

    /// <summary>
    /// Commits the drag and tears down its UI. The object is kept in actioningObject because
    /// finalizing in Drag mode deselects it, yet OnDragFinalize must still receive it.
    /// </summary>
    protected void DragFinalize() {
        if (CollisionHighlight.instance) {
            CollisionHighlight.instance.HideCollisions();
        }

        SoaringText.instance.Hide();

        var actioningObject = currentMapObject;
        EntityBase handedFence = null;

        if (currentMapObject != null) {
            HideBubble();

            if (dragInProgress) {
                var curBuilder = currentMapObject.data.Entity as EntityBuilder;
                var curCategory = curBuilder != null ? curBuilder.Entity.Category : currentMapObject.data.Entity.EntityData.Category;

                // Non-fence objects take their box with override. A fence is handed to a house
                // only if the last check passed and, when it is a builder, the builder is
                // confirmed. Its entity is destroyed after OnDragFinalize has run.
                if (curCategory != EntityCategory.Fence) {
                    ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, true, false);
                } else if (allow && (curBuilder == null || curBuilder.IsConfirmed) && HandFence(currentMapObject)) {
                    handedFence = currentMapObject.data.Entity;
                }
            }

            // Road links are requested only while the sale window is closed. For factories, farms,
            // houses and administration buildings, the target is the object's position. If the
            // settings specify an entrance, that target is offset by the pre-entrance point when
            // it is non-zero, and by the entrance point otherwise.
            if (!GUIManager.Instance.GetWindow<UISaleBuilding>().IsOpened) {
                var entityCategory = currentMapObject.data.Entity.EntityData.Category;

                var isConnectableBuilding =
                    entityCategory == EntityCategory.Factory ||
                    entityCategory == EntityCategory.Farm ||
                    entityCategory == EntityCategory.House;

                var isAdministrationBuilding = entityCategory == EntityCategory.Administration;

                if (isConnectableBuilding || isAdministrationBuilding) {
                    var setts = currentMapObject.data.Settings;
                    Vector3 requirePathPos = currentMapObject.transform.position;
                    
                    if (setts.SpecifyEntrance) {
                        requirePathPos += setts.PreEntrancePosition != Vector3.zero ? setts.PreEntrancePosition : setts.EntrancePosition;
                    }
                    
                    StartCoroutine(Mimenia.SDK.Road.Path.Instance.BuildPathForHouse(currentMapObject.Nodes, requirePathPos));
                }
            }

            HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);
            // Cleared before NormalMode, so the DragAccept inside NormalMode returns true at once
            // instead of finalizing a second time.
            dragInProgress = false;
            if (currentMode == MapControlMode.Drag) {
                NormalMode();
                DeselectCurrentMapObject(null);
            }
        }

        if (OnDragFinalize != null) {
            OnDragFinalize(actioningObject);
        }

        if (handedFence != null) {
            handedFence.Destroy();
        }
    }

    /// <summary>
    /// A fence put down by a house (on its cells or its safety ring) is handed to the fence builder,
    /// which draws and keeps it; the placed object then goes. A bought one is handed once it is paid
    /// (EntityBuilder.Confirm).
    /// </summary>
    public bool HandFence(MapObject _fence) {
        var node = AstarPath.active.astarData.gridGraph.GetNodesInArea(_fence.BoundingBoxCeiled).First();
        var house = node.mapObject;
        if (house == null || house.data.Entity.EntityData.Category != EntityCategory.House) {
            house = node.GetMapObjectBySafetyNode();
        }
        if (house == null) {
            return false;
        }
        var builder = _fence.data.Entity as EntityBuilder;
        HouseFenceBuilder.Instance.AddFence(builder != null ? builder.Entity : _fence.data.Entity.EntityData, house.data.Entity.ID);
        return true;
    }

    protected void OnObjectDragEnd() {
        if (OnDragEnd != null) {
            OnDragEnd(currentMapObject);
        }
    }

    /// <summary>
    /// Draws only the collision overlay, and only in Drag mode. It uses the plain BoundingBox, not
    /// the ceiled one that drag steps use.
    /// </summary>
    void ShowBubble(MapObject mapObject) {
        if (mapObject == null) {
            return;
        }

        if (currentMode == MapControlMode.Drag) {
            var gridGraph = AstarPath.active.astarData.gridGraph;
            var nodes = gridGraph.GetNodesInArea(mapObject.BoundingBox);
            var entityView = mapObject.GetComponent<EntityView>();

            var isSpecialRules = false;

            if (entityView != null && entityView.Entity != null && entityView.Entity.EntityData != null) {
                var entityCategory = entityView.Entity.EntityData.Category;
                isSpecialRules = entityCategory == EntityCategory.Factory || entityCategory == EntityCategory.Farm || entityCategory == EntityCategory.House;
            }

            CollisionHighlight.instance.ShowCollisions(mapObject, nodes, isSpecialRules);
        }
    }

    /// <summary>
    /// Removes the confirm bubble that DragAccept or onDragEnd may have shown.
    /// </summary>
    void HideBubble() {
        if (currentMapObject != null) {
            Bubbles.HideConfirm(currentMapObject.BubbleNode);
        }
    }

    /// <summary>
    /// Treats the list as a square grid in row order and removes its four corners. Removals go from
    /// highest to lowest index so that earlier ones don't shift later targets. For 9 nodes the
    /// width is 3, and it removes index 8, then 8 - 3 + 1 = 6, then 2, then 0.
    /// </summary>
    protected void CutCorners(List<GraphNode> nodes) {
        if (nodes == null || nodes.Count == 0) {
            return;
        }

        var width = (int) Mathf.Sqrt(nodes.Count);
        nodes.RemoveAt(nodes.Count - 1);
        nodes.RemoveAt(nodes.Count - width + 1);
        nodes.RemoveAt(width - 1);
        nodes.RemoveAt(0);
    }

    /// <summary>
    /// The mode is set before DragAccept, so the DragFinalize it may run neither re-enters
    /// NormalMode nor deselects. After that, selection passes, a long press switches to Drag mode
    /// and then selects the object, and empty clicks or scrolls hide the highlights.
    /// </summary>
    public void NormalMode() {
        currentMode = MapControlMode.Normal;
		
        DragAccept();

        MapObject.onMapObjectSelect = delegate(MapObject mapObject) { return true; };

        MapObject.onMapObjectLongPress = delegate(MapObject mapObject) {
            DragMode();
            SelectMapObject(mapObject);
            return true;
        };

        SetupBuildingLongPress();

        GameCamera.instance.onEmptySpaceClick = delegate {
            SelectionHighlight.instance.Hide();
            RoadHighlight.instance.Hide();
        };
        
        GameCamera.instance.onScroll = delegate {
            SelectionHighlight.instance.Hide();
            RoadHighlight.instance.Hide();
        };
    }

    /// <summary>
    /// Selection passes and long presses are swallowed. The camera long-press hooks are removed and
    /// empty clicks do nothing. An open drag is not accepted here.
    /// </summary>
    public void TutorialMode() {
        currentMode = MapControlMode.Tutorial;

        MapObject.onMapObjectSelect = delegate(MapObject mapObject) { return true; };

        MapObject.onMapObjectLongPress = delegate(MapObject mapObject) { return true; };

        GameCamera.instance.onLongPressStart = null;

        GameCamera.instance.onLongPressCharging = null;

        GameCamera.instance.onLongPressBreak = null;

        GameCamera.instance.onEmptySpaceClick = delegate { };
    }

    /// <summary>
    /// Starts a drag from code, forcing a deselect only when a different object was selected. Drag
    /// mode must be on before SelectMapObject so the overlay is drawn, and before OnTryObjectDrag,
    /// which does nothing outside Drag mode. Snapping first makes the first placement check run at
    /// a grid-aligned spot.
    /// </summary>
    public void StartDrag(MapObject _object, Action _onDragConfirm = null, Action _onDragCancel = null) {
        if (_object != currentMapObject) {
            DeselectCurrentMapObject(null, true);
        }

        DragMode(_onDragConfirm, _onDragCancel);
        SelectMapObject(_object);
        SnapToNavGrid(_object);
        OnTryObjectDrag(true);
        GameCamera.instance.GrabMapObject(_object);
        _object.Select();
    }

    /// <summary>
    /// DragModeTimer marks when Drag mode began, for the quick-release check in onDragEnd. While
    /// dragging, tapping another object selects it, and SelectMapObject deselects the old one with
    /// force. Long presses are ignored, and an empty click returns to Normal mode, which accepts
    /// the drag, then deselects.
    /// </summary>
    public void DragMode(Action _onDragConfirm = null, Action _onDragCancel = null) {
        currentMode = MapControlMode.Drag;
        OnDragConfirm = _onDragConfirm;
        OnDragCancel = _onDragCancel;
        DragModeTimer = Time.time;
        ShowBubble(currentMapObject);

        MapObject.onMapObjectSelect = delegate(MapObject mapObject) {
            SelectMapObject(mapObject);
            return false;
        };

        MapObject.onMapObjectLongPress = delegate(MapObject mapObject) { return false; };

        GameCamera.instance.onLongPressStart = null;

        GameCamera.instance.onLongPressCharging = null;

        GameCamera.instance.onLongPressBreak = null;

        GameCamera.instance.onEmptySpaceClick = delegate {
            NormalMode();
            DeselectCurrentMapObject(null);
        };
    }

    /// <summary>
    /// Row-major lookup (index x + y × Width) that gives null off the grid, so ring walks near the
    /// edge simply skip those cells.
    /// </summary>
    private static GridNode GetNode(GridGraph _gg, int x, int y) {
        if (x < 0 || x >= _gg.Width || y < 0 || y >= _gg.Depth) {
            return null;
        }
        return _gg.nodes[x + y * _gg.Width];
    }

    /// <summary>
    /// Assigns the nodes in bounds to mapObject. Nodes the object held before are released first,
    /// but only those it still owns. Nodes in the box are then taken if free, or all of them with
    /// _override. A null mapObject clears free nodes, or all nodes with _override. mapObject.Nodes
    /// receives every node in the box, claimed or not. For NormalWithSafety objects, the safety
    /// ring and bonus nodes are rebuilt afterwards.
    /// </summary>
    public static void ApplyNavArea (Bounds bounds, MapObject mapObject = null, bool _override = false, bool _forceClear = false) {
        if (AstarPath.active == null) {
            return;
        }

        bounds.extents = new Vector3(bounds.extents.x + 0.05f, bounds.extents.y, bounds.extents.z + 0.05f);

        var gridGraph = AstarPath.active.astarData.gridGraph;
        
        if (mapObject != null) {
            if (OnApplyNavArea != null) {
                OnApplyNavArea(mapObject);
            }
            
            // Yard units and free walkers never get a safety ring, and they change nodes only when
            // _forceClear is set; otherwise the call ends right after the event.
            if (mapObject.ObjectType == MapObject.Type.YardUnit || mapObject.ObjectType == MapObject.Type.FreeWalker) {
                if (_forceClear) {
                    var walkerNodes = gridGraph.GetNodesInArea(bounds);
                    
                    if (walkerNodes == null) {
                        return;
                    }

                    foreach (var node in mapObject.Nodes) {
                        if (node.mapObject == mapObject) {
                            node.mapObject = null;
                            node.Penalty = basePenalty;
                        }
                    }
                    
                    foreach (GridNode node in walkerNodes) {
                        if (node.mapObject == null || _override) {
                            node.mapObject = mapObject;
                            node.Penalty = mapObject ? (uint) mapObject.Penalty : basePenalty;
                        }
                    }

                    mapObject.Nodes = walkerNodes;
                }
              
                return;
            }
        }
    
        var nodes = gridGraph.GetNodesInArea(bounds);
		
        if (nodes == null) {
            return;
        }

        // The minimum and maximum grid indices are taken over claimed nodes only, and they give
        // the object's corner cells for the ring walk below.
        int minId = int.MaxValue;
        int maxId = int.MinValue;

        if (mapObject != null) {
            foreach (var node in mapObject.Nodes) {
                if (node.mapObject == mapObject) {
                    node.mapObject = null;
                    node.Penalty = basePenalty;
                }
            }
        }

        foreach (GridNode node in nodes) {
            if (node.mapObject == null || _override) {
                node.mapObject = mapObject;
                node.Penalty = mapObject ? (uint) mapObject.Penalty : basePenalty;
                //need this to get safety nodes from map object
                if (node.NodeInGridIndex < minId) {
                    minId = node.NodeInGridIndex;
                }

                if (node.NodeInGridIndex > maxId) {
                    maxId = node.NodeInGridIndex;
                }
            }
        }

        // A null owner means plain clearing, so there is no node list or ring to keep.
        if (mapObject == null) {
            return;
        }

        mapObject.Nodes = nodes;

        if (mapObject.ObjectType != MapObject.Type.NormalWithSafety) {
            return;
        }

        // Converts grid indices back to coordinates. With Width 100 and an object on x 10..11, z
        // 20..21, minId 2010 and maxId 2111 give minX 10, maxX 11, minZ 20 and maxZ 21, so each
        // side takes 11 - 10 + 3 = 4 steps.
        int minX = minId % gridGraph.Width;
        int maxX = maxId % gridGraph.Width;
        int minZ = minId / gridGraph.Width;
        int maxZ = maxId / gridGraph.Width;

        var orgStepsX = maxX - minX + 3;
        var orgStepsZ = maxZ - minZ + 3;

        // The sides run +x, +z, -x and -z. Each counts the cells of the one-cell ring around the
        // object, both corners included.
        steps[0] = orgStepsX;
        steps[1] = orgStepsZ;
        steps[2] = orgStepsX;
        steps[3] = orgStepsZ;

        // The object is taken out of its old ring's SafetyZones, and any list left empty is set
        // back to null.
        foreach (var node in mapObject.SafetyNodes) {
            node.SafetyZones.Remove(mapObject);

            if (node.SafetyZones.Count == 0) {
                node.SafetyZones = null;
            }
        }

        mapObject.SafetyNodes.Clear();
        mapObject.BonusNodes.Clear();

        // The walk starts at the outside corner diagonally next to the object's lowest cell, (9,
        // 19) in the example.
        int x = minX - 1;
        int z = minZ - 1;

        var i1 = 0;

        do {

            int step = 0;

            // A side's last cell is not stepped past, so it is also the next side's first cell,
            // and the Contains check keeps corners from being added twice. The 2 × 2 example makes
            // 16 visits but collects 12 distinct cells.
            while (step++ < steps[i1]) {
                var n1 = GetNode(gridGraph, x, z);
                // side[i] is dirs[i] turned one step back, which points away from the object, so
                // n2 is the cell just outside the ring. These outer cells count as bonus nodes
                // only while no fence exists for the object's entity.
                var n2 = GetNode(gridGraph, x + gridGraph.neighbourXOffsets[side[i1]], z + gridGraph.neighbourZOffsets[side[i1]]);

                if (n2 != null && !HouseFenceBuilder.Instance.FenceExists(mapObject.data.Entity.ID)) {
                    mapObject.BonusNodes.Add(n2);
                }

                // Each ring cell becomes both a safety node and a bonus node, and records this
                // object in its SafetyZones.
                if (n1 != null && !mapObject.SafetyNodes.Contains(n1)) {
                    mapObject.BonusNodes.Add(n1);
                    mapObject.SafetyNodes.Add(n1);
                    
                    if (n1.SafetyZones == null) {
                        n1.SafetyZones = new List<MapObject>(4);
                    }

                    n1.SafetyZones.Add(mapObject);
                }
               
                if (step != steps[i1]) {
                    x += gridGraph.neighbourXOffsets[dirs[i1]];
                    z += gridGraph.neighbourZOffsets[dirs[i1]];
                }
            }

            i1++;
        } while (i1 < 4);
    }

    /// <summary>
    /// Direction indices into the grid graph's neighbour offsets, one per side of the ring walk.
    /// </summary>
    static int[] dirs = new int[] {
        1,
        2,
        3,
        0
    };

    /// <summary>
    /// (d + 3) % 4 is d - 1 modulo 4, so with dirs 1, 2, 3, 0 this gives 0, 1, 2, 3.
    /// </summary>
    static int[] side = new int[] {
        (dirs[0] + 3) % 4,
        (dirs[1] + 3) % 4,
        (dirs[2] + 3) % 4,
        (dirs[3] + 3) % 4
    };

    /// <summary>
    /// Per-side step counts, shared by ApplyNavArea and GetSafetyNodes and rewritten at each call.
    /// </summary>
    static int[] steps = new int[4];

    /// <summary>
    /// Returns the one-cell ring around the nodes in _bounds, using the same walk as ApplyNavArea
    /// but changing no node or object. If no grid graph exists yet, the data is woken and scanned
    /// first. The result is null when there is no pathfinder, still no graph, or no node in the
    /// box.
    /// </summary>
    public static List<GridNode> GetSafetyNodes(Bounds _bounds) {
        if (AstarPath.active == null || AstarPath.active.astarData == null) {
            return null;
        }

        if (AstarPath.active.astarData.gridGraph == null) {
            AstarPath.active.astarData.Awake();
            AstarPath.active.Scan();
        }

        GridGraph gridGraph = AstarPath.active.astarData.gridGraph;

        if (gridGraph == null) {
            return null;
        }

        int minId = int.MaxValue;
        int maxId = int.MinValue;

        List<GraphNode> nodes = gridGraph.GetNodesInArea(_bounds);

        if (nodes == null || nodes.Count == 0) {
            return null;
        }

        foreach (GridNode node in nodes) {
            if (node.NodeInGridIndex < minId) {
                minId = node.NodeInGridIndex;
            }

            if (node.NodeInGridIndex > maxId) {
                maxId = node.NodeInGridIndex;
            }
        }

        int minX = minId % gridGraph.Width;
        int maxX = maxId % gridGraph.Width;
        int minZ = minId / gridGraph.Width;
        int maxZ = maxId / gridGraph.Width;

        var orgStepsX = maxX - minX + 3;
        var orgStepsZ = maxZ - minZ + 3;

        steps[0] = orgStepsX;
        steps[1] = orgStepsZ;
        steps[2] = orgStepsX;
        steps[3] = orgStepsZ;

        int x = minX - 1;
        int z = minZ - 1;

        int i1 = 0;

        // The capacity covers the 2 × (X + Z) visits plus four. The ring itself has 2 × (X + Z) -
        // 4 distinct cells, e.g. 12 of a capacity of 20 for the 2 × 2 case.
        var res = new List<GridNode>(orgStepsX * 2 + orgStepsZ * 2 + 4);

        do {
            int step = 0;

            while (step++ < steps[i1]) {

                var n1 = GetNode(gridGraph, x, z);
                if (n1 != null && !res.Contains(n1)) {
                    res.Add(n1);
                }

                if (step != steps[i1]) {
                    x += gridGraph.neighbourXOffsets[dirs[i1]];
                    z += gridGraph.neighbourZOffsets[dirs[i1]];
                }
            }
            i1++;
        } while (i1 < 4);

        return res;
    }

    /// <summary>
    /// Shows a bonus bubble over each decoration that owns one of the object's bonus nodes, and
    /// adds its bonus to allBonus: the goods bonus for farms and the coin bonus otherwise. A
    /// decoration owning several bonus nodes is counted once for each. The fence coin bonus is
    /// added last, and the returned transforms are the ones HideBonusBubble takes.
    /// </summary>
    List<Transform> ShowDecorBonus(ComponentMapObjectData map, ref float allBonus) {
        var res = new List<Transform>();
        
        var isFarm = map.Entity.EntityData.Category == EntityCategory.Farm;
        
        foreach (var node in map.mapObject.BonusNodes) {
            
            if (node.mapObject == null) {
                continue;
            }
            
            EntityDecoration dec = node.mapObject.data.Entity as EntityDecoration;
            
            if (dec == null) {
                continue;
            }
            
            var bt = dec.BubbleNode;
            var bV = isFarm ? dec.GoodsBonus : dec.CoinBonus;
            allBonus += bV;
            Bubbles.ShowCustom(bt, "bonus", Bubbles.BText(bV));
            res.Add(bt);
        }

        allBonus += HouseFenceBuilder.Instance.GetCoinBonus(map.Entity.ID);

        return res;
    }

    public void HideBonusBubble(List<Transform> transforms) {
        if (transforms == null) {
            return;
        }

        foreach (var t in transforms) {
            Bubbles.Hide(t, "bonus", 0);
        }
    }

    /// <summary>
    /// A long press on a draggable object drives a progress bubble and, once fully charged, a hint.
    /// Non-draggable targets get no charging or break handlers.
    /// </summary>
    void SetupBuildingLongPress() {
        GameCamera.instance.onLongPressStart = delegate(Transform _longPressTarget) {

            var mos = _longPressTarget.GetComponent<MapObject>();
            if (mos == null || !mos.Draggable) {
                GameCamera.instance.onLongPressCharging = null;
                GameCamera.instance.onLongPressBreak = null;
                return;
            }

            ProgressBubble pb = null;

            GameCamera.instance.onLongPressCharging = delegate(Transform a, float progress) {
                if (mos == null) {
                    return;
                }

                // At full charge the progress bubble goes and a hint appears. A decoration shows
                // its coin bonus, or its goods bonus when coins are zero or less, with the
                // matching icon; factories, farms and houses show a house hint.
                if (progress >= 1) {
                    Bubbles.Hide(mos.BubbleNode, "longpress", 0);

                    if (progress < 1) {
                        return;
                    }

                    var oView = _longPressTarget.GetComponent<EntityView>();
                    
                    if (oView == null) {
                        return;
                    }

                    EntityCategory cat = oView.Entity.EntityData.Category;
                    EntityDecoration decor = oView.Entity as EntityDecoration;
                    
                    if (decor == null) {
                        if (cat == EntityCategory.Factory || cat == EntityCategory.Farm || cat == EntityCategory.House) {
                            Bubbles.ShowCustom(mos.BubbleNode, "househint", Bubbles.BHint(oView));
                        }

                        return;
                    }
                    
                    var bt = decor.BubbleNode;
                    var bV = decor.CoinBonus > 0 ? decor.CoinBonus : decor.GoodsBonus;
                    var i1 = decor.CoinBonus > 0 ? Icons.coinIcon : Icons.goodsIcon;

                    Bubbles.ShowCustom(bt, "decorhint", 0f, Bubbles.BItem(bV, i1));
                    return;
                }
            
                // The bubble appears past 20% and shows the remaining charge rescaled to 0..1, so
                // progress 0.6 gives (0.6 - 0.2) × 1.25 = 0.5. It is created once per press and
                // kept in pb.
                if (progress > 0.2f) {
                    if (pb == null) {
                        pb = Bubbles.BProgress();
                        Bubbles.ShowCustom(mos.BubbleNode, "longpress", pb);
                    }
                    pb.Set((progress - 0.2f) * 1.25f);
                }
            };

            // Only a press that got far enough to create the bubble has one to hide.
            GameCamera.instance.onLongPressBreak = delegate () {
                if (pb && mos != null) {
                    Bubbles.Hide(mos.BubbleNode, "longpress", 0);
                }
            };
        };
    }

    /// <summary>
    /// The time Drag mode was entered, or -1 after the first drag end since then.
    /// </summary>
    float DragModeTimer;

    /// <summary>
    /// A drag released within 0.25 s of entering Drag mode shows the confirm bubble instead of
    /// deselecting, and BeforeDragEnd handlers may change that choice. Deselecting runs DragAccept,
    /// so a later release commits or rolls back the drag. With DragMode at 10.0 s, a release at
    /// 10.2 s shows the bubble and one at 10.3 s deselects.
    /// </summary>
    void onDragEnd() {
        if (currentMode != MapControlMode.Drag || !currentMapObject) {
            return;
        }

        var showConfirm = DragModeTimer > 0 && Time.time <= DragModeTimer + 0.25f;
        if (BeforeDragEnd != null) {
            BeforeDragEnd(ref showConfirm);
        }
        HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);

        if (!showConfirm) {
            DeselectCurrentMapObject(null);
        } else {
            Bubbles.ShowConfirm(currentMapObject.BubbleNode, DragCancel);
        }

        // Reset so that only the first release after DragMode can count as quick.
        DragModeTimer = -1;
    }

    /// <summary>
    /// The area must exist, be unlocked and be in mode 0. Fences need only a house-owned node or
    /// any safety-ring node. Other objects need tag 0 or 3, and then the object's own
    /// NodeIsAvailable callback decides, if one is set. Without a callback, the node must be
    /// walkable and free or owned by this object, and must lie in no safety ring but this object's
    /// own, unless the object is a road.
    /// </summary>
    public static bool NodeIsAvailable(MapObject mo, GraphNode node) {
        var area = AreaManager.GetArea(node.area);
        if (area == null) {
            return false;
        }
        
        bool isLocked = !area.Unlocked || area.Mode != 0;
        if (isLocked) {
            
            return false;
        }

        var curBuilder = mo.data.Entity as EntityBuilder;
        var curCategory = curBuilder != null ? curBuilder.Entity.Category : mo.data.Entity.EntityData.Category;

        if (curCategory == EntityCategory.Fence) {
            if (node.mapObject != null && node.mapObject.data.Entity.EntityData.Category == EntityCategory.House ||
                node.GetMapObjectBySafetyNode() != null) {
                return true;
            }

            return false;
        }
        
        bool isNodeUnavailable = node.Tag != 0 && node.Tag != 3; //DEFAULT || TOWN LAND
        if (isNodeUnavailable) {
            return false;
        }

        if (mo.NodeIsAvailable != null) {
            return mo.NodeIsAvailable(mo, mo.data.Entity.EntityData, node);
        }

        bool isAllowed;

        if (!node.Walkable) {
            isAllowed = false;
        } else if ((node.SafetyZones.CountSafe() == 0) ||
                     ((node.SafetyZones.Count == 1) && node.SafetyZones.Contains(mo)) ||
                     (curCategory == EntityCategory.Road)) {
            isAllowed = (node.mapObject == null) || node.mapObject == mo;
        } else {
            isAllowed = false;
        }

        return isAllowed;
    }

    /// <summary>
    /// Odd sizes centre on a cell (floor + 0.5), while even sizes sit on a cell edge, truncated
    /// toward zero; height becomes 0. For example, p.x 3.7 with size 2 gives 3 and with size 3
    /// gives 3.5, and a size of 2.4 ceils to 3 and counts as odd.
    /// </summary>
    public static Vector3 SnapToNavGrid(Vector3 p, Vector3 _size) {
        p.y = 0;
        p.x = Mathf.CeilToInt(_size.x) % 2 == 0 ? (int) p.x : Mathf.FloorToInt(p.x) + 0.5f;
        p.z = Mathf.CeilToInt(_size.z) % 2 == 0 ? (int) p.z : Mathf.FloorToInt(p.z) + 0.5f;

        return p;
    }

    /// <summary>
    /// Moves the object onto the snapped position and returns it, or returns Vector3.zero for null.
    /// </summary>
    public static Vector3 SnapToNavGrid(MapObject mapObject) {
        if (mapObject != null) {
            var pos = SnapToNavGrid(mapObject.transform.position, mapObject.MapSize);
            mapObject.transform.position = pos;

            return pos;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Draws an editor grid of GridSize cells over width × height, both rounded down to a multiple
    /// of GridSize and centred on the origin, nudged one unit toward the camera. With width 50 and
    /// GridSize 12, 50 / 12 × 12 / 2 = 24, giving lines at -24, -12, 0, 12 and 24.
    /// </summary>
    void OnDrawGizmos() {
        Vector3 cameraOffset = -Camera.main.transform.forward;

        var w = width / GridSize * GridSize / 2;
        var h = height / GridSize * GridSize / 2;

        Gizmos.color = new Color(1, 1, 1, 0.5f);

        for (int x = -w; x <= w; x += GridSize) {
            Gizmos.DrawLine(new Vector3(x, 0, -h) + cameraOffset, new Vector3(x, 0, h) + cameraOffset);
        }

        for (int y = -h; y <= h; y += GridSize) {
            Gizmos.DrawLine(new Vector3(-w, 0, y) + cameraOffset, new Vector3(w, 0, y) + cameraOffset);
        }
    }
}
