/*
 * Runs a single game camera that turns mouse and touch input into map scrolling, pinch zoom,
 * object dragging, taps and long presses, and moves the view to show or follow targets. A
 * coroutine started from OnEnable polls the pointer and hands each press to a drag, scroll or
 * pinch routine. A release without movement becomes a Click on the object picked when the press
 * began. Each LateUpdate rebuilds the position from cameraOffset (zoom), scrollOffset (ground
 * point) and shakeOffset, except while a show or follow routine moves the transform itself. Static
 * Block and Allow calls, and their inverses, keep per-caller entries that combine into one mask
 * gating clicks, zoom, moves and UI raycasts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;

using Mimenia.SDK;
using Mimenia.SDK.Entities;

using Mimenia.SDK.GUI;

using Input = Mimenia.SDK.Input;
using Random = Mimenia.SDK.Random;

[ExecuteInEditMode]
public partial class GameCamera : MonoBehaviour {
    #region COMMON
    
    #region EVENTS
    
    /// <summary>
    /// Receives the long-pressed object and a charge progress from 0 to 1 on each frame of
    /// LongPressRoutine; the tap is cancelled past the progress border only while something is
    /// subscribed here.
    /// </summary>
    public delegate void ChargingLongPressEventHandler(Transform transform, float progress);
    public ChargingLongPressEventHandler onLongPressCharging;
    
    public delegate void EventHandler();
    public delegate bool BoolEventHandler();
    /// <summary>
    /// Subscribers set the ref transform to the object that should be dragged; leaving it null lets
    /// the press scroll the map instead.
    /// </summary>
    public delegate void TransformEventHandler(ref Transform _draggedObject);
    
    public Action<Transform> onLongPressStart;
    public EventHandler onLongPressBreak;
    
    /// <summary>
    /// Raised by Click with the tapped transform before any filtering, or with null for an empty
    /// tap; cleared when a level loads.
    /// </summary>
    public static event Action<Transform> OnClick;
    
    /// <summary>
    /// Object picked under the pointer when a press starts; Click taps it, and
    /// GetScreenPointObjectAuto compares against it to step through stacked objects.
    /// </summary>
    private GameObject prevTarget;
    /// <summary>
    /// How deep into the stack of map objects under the pointer the next pick looks; reset to 0 on
    /// empty taps and collider hits, raised by repeated picks and by completed long presses.
    /// </summary>
    private int currentDepth;
    
    public EventHandler onEmptySpaceClick;
    public EventHandler onScroll;
    
    public static event Action OnEmptyClick;
    public static event Action OnScrollBegin;

    public static event Action<float> OnZoom;
    public static event Action OnStopFollow;

    public event Action<Transform> OnDragStart;
    public event EventHandler onDragEnd;
    public event EventHandler preClick;
    public event EventHandler onCameraReach;
    /// <summary>
    /// Fired each time a dragged object snaps into a new grid cell.
    /// </summary>
    public event BoolEventHandler onDragCellProgress;
    public event TransformEventHandler onTryObjectDrag;
    
    #endregion
    
    /// <summary>
    /// Zoom value of DefaultZoomLevel, filled in Awake; Start eases towards it.
    /// </summary>
    [NonSerialized] public float DefaultZoom;

    /// <summary>
    /// Bounds that ClampZoomRoutine clamps to when no level is marked for snapping.
    /// </summary>
    private float minZoomValue;
    private float maxZoomValue;
    /// <summary>
    /// Values of ZoomLevels marked UseForSnapping, sorted ascending in Awake; pinch zoom settles on
    /// one of them.
    /// </summary>
    private List<float> snapZooms;

    /// <summary>
    /// Flag mask: Map is Clicks | Zoom | Move (7), and Everything adds UI (15).
    /// </summary>
    [Flags] public enum Restrictions : int {
        None = default(int),
        Clicks = 1 << 0,
        Zoom = 1 << 1,
        Move = 1 << 2,
        UI = 1 << 3,
        Map = Clicks | Zoom | Move,
        Everything = Clicks | Zoom | Move | UI
    }

    /// <summary>
    /// Cast to byte to index ZoomLevels, so Close reads entry 0 and Swipe reads entry 3.
    /// </summary>
    public enum ZoomLevel : byte {
        Close,
        Normal,
        Far,
        Swipe
    }
    
    /// <summary>
    /// Horizontal plane through the origin; pointer rays are projected onto it to get ground
    /// points.
    /// </summary>
    private static readonly Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

    /// <summary>
    /// Direction in which a dragged object is pulled away from the pointer over the first 0.15
    /// seconds of a drag.
    /// </summary>
    private static Vector3 timedOffset = new Vector3(-2, 0, -2);
    /// <summary>
    /// Viewport bounds used by ScreenContainsPoint.
    /// </summary>
    private static Rect rect = new Rect(0, 0, 1, 1);

    #region CAMERA PROPERTIES
    /// <summary>
    /// With two or fewer cameras, the cached camera is kept while it is enabled and active;
    /// otherwise the cache is reset to this instance's camera without running the setter. With more
    /// cameras, the last one in Camera.allCameras tagged MainCamera is made active through the
    /// setter, which disables the previous one. If none is tagged, this instance's camera is
    /// returned without being cached.
    /// </summary>
    public static Camera CameraActive {
        get {
            if(Camera.allCamerasCount <= 2) {
                if(cameraActive.enabled && cameraActive.gameObject.activeInHierarchy) return cameraActive;
                return cameraActive = instance.camera;
            }
            
            var cameras = Camera.allCameras;
            for(int i = cameras.Length - 1; i >= 0; --i) {
                var camera = cameras[i];
                if(camera.tag == "MainCamera") {
                    return CameraActive = camera;
                }
            }
            
            return instance.camera;
        }
        // Disables the old camera only when a non-null camera replaces it. The new one is set to
        // orthographic sorting and no depth texture, then enabled and tagged MainCamera so later
        // lookups find it.
        set {
            if(cameraActive == value) return;
            if(cameraActive != null && value != null)
                cameraActive.enabled = false;
            cameraActive = value;
            if(cameraActive != null) {
                cameraActive.transparencySortMode = TransparencySortMode.Orthographic;
                cameraActive.depthTextureMode = DepthTextureMode.None;
                cameraActive.enabled = true;
                cameraActive.tag = "MainCamera";
            }
        }
    }

    public new Camera camera { get; private set; }
    private float _zoom;

    /// <summary>
    /// Normalized zoom, mostly 0 to 1. Writes through this property are ignored while Zoom is
    /// restricted; SetZoom bypasses that check.
    /// </summary>
    public float zoom {
        get { return _zoom; }
        private set {
            if((currentRestrictions & Restrictions.Zoom) > 0) return;
            SetZoom(value);
        }
    }

    /// <summary>
    /// Stores the old value in zoomPrev, which ClampZoomRoutine uses for the snap direction, then
    /// applies the new one. In orthographic mode the size runs from 1 to 12, so 0.5 gives 6.5. In
    /// perspective mode the camera is pushed along its forward axis by LerpUnclamped(minZoom,
    /// maxZoom, z·|z|). With the defaults -80 and -270, zoom 0.5 gives 0.25 and an offset of
    /// -127.5.
    /// </summary>
    private void SetZoom(float _value)
    {
        zoomPrev = _zoom;
        _zoom = _value;
        if(camera.orthographic) {
            camera.orthographicSize = Mathf.Lerp(1f, 12f, _zoom);
        } else {
            // Perspective mode keeps a narrow fixed field of view, so distance alone sets the
            // zoom.
            camera.fieldOfView = 5f;
            cameraOffset = transform.forward * Mathf.LerpUnclamped(minZoom, maxZoom, _zoom * _zoom * Mathf.Sign(_zoom));
        }
        OnZoom.Execute(_value);
    }

    public bool isOrthographic {
        get {
            return camera.orthographic;
        }
    }

    /// <summary>
    /// Scale of the render target against the screen: at 0.75, a 1920x1080 screen gives a 1440x810
    /// target. Without a target texture only the value is stored.
    /// </summary>
    public float Quality {
        get {
            return quality;
        }
        set {
            quality = value;
            if(camera.targetTexture != null) {
                camera.targetTexture.width = Mathf.CeilToInt(Screen.width * quality);
                camera.targetTexture.height = Mathf.CeilToInt(Screen.height * quality);
            }
        }
    }

    #endregion
    
    #region UNITY
    
    /// <summary>
    /// Also runs in the editor because of ExecuteInEditMode. Saves the ground point under the
    /// screen centre as the starting scroll position that Start uses.
    /// </summary>
    void OnValidate() {
        camera = GetComponent<Camera>();
        if(camera != null)
            startingPosition = GetPivot();
    }

    void Awake() {
        instance = this;
        camera = GetComponent<Camera>();
        CameraActive = camera;

        // Turns vertical movement into ground movement. With pitch 45° and yaw 45°, div is cos
        // 45°/tan 45° ≈ 0.707, giving scrollMod (0.707, -1, 0.707). Adding scrollMod·y to a move
        // cancels its y part and spreads it over x and z.
        float div = Mathf.Cos(transform.localEulerAngles.y * Mathf.Deg2Rad) / Mathf.Tan(transform.localEulerAngles.x * Mathf.Deg2Rad);
        scrollMod = new Vector3(div, -1, div);
        
        DefaultZoom = GetZoomValue(DefaultZoomLevel);
        minZoomValue = ZoomLevels.First((_t1, _t2) => _t1.Value < _t2.Value, null).Value;
        maxZoomValue = ZoomLevels.First((_t1, _t2) => _t1.Value > _t2.Value, null).Value;
        
        snapZooms = new List<float>(ZoomLevels.Length);
        foreach(var _level in ZoomLevels)
            if(_level.UseForSnapping)
                snapZooms.Add(_level.Value);
        // Ascending order, so neighbouring indices in ClampZoomRoutine are the next smaller and
        // next larger levels.
        snapZooms.Sort((l, r) => l - r > 0 ? 1 : -1);
        
        // Starting offset, which the first zoom write replaces in perspective mode.
        cameraOffset = -50 * transform.forward;

        // Self-assignment runs the setter so the camera size or offset matches the stored zoom at
        // startup. It has no effect if zoom is already restricted.
        zoom = zoom;
        
        // Keeps the scroll bounds in line with the map grid; the handler is removed again in
        // OnDestroy.
        Map.onGridUpdate += RefreshCameraConstraints;

        
        Application.targetFrameRate = TargetFPS;
        QualitySettings.maxQueuedFrames = 3;

        Quality = quality;
        
        float a = transform.rotation.eulerAngles.x * Mathf.Deg2Rad;
        // Ground distance per unit of height at this pitch, √2·tan(pitch), about 1.414 at 45°;
        // GetCenterOffset divides object height by it.
        heightPerCell = Mathf.Sqrt(2) * (Mathf.Sin(a) / Mathf.Cos(a));
    }

    /// <summary>
    /// Places the view at startingPosition, then eases the zoom from DefaultZoom + 0.25 down to
    /// DefaultZoom over about 1.33 seconds, since weight grows by 0.75 per second. The exact value
    /// is set at the end.
    /// </summary>
    public IEnumerator Start() {
        scrollOffset = startingPosition;
        
        var weight = 0f;
        while(weight < 1) {
            zoom = Mathf.Lerp(DefaultZoom + .25f, DefaultZoom, weight);
            weight += Time.deltaTime * .75f;
            yield return null;
        }

        zoom = DefaultZoom;
    }
    
    /// <summary>
    /// Also called by the show, follow and instant-move code to restart the input loop after
    /// StopAllCoroutines has ended it.
    /// </summary>
    void OnEnable() {
        instance = this;
        StartCoroutine(ScrollControlRoutine());
    }
    
    void OnDestroy() {
        Map.onGridUpdate -= RefreshCameraConstraints;
        // A follow cut short by the camera's end leaves no move block behind.
        Unblock(this);
    }

    #endregion

    /// <summary>
    /// Throws if ZoomLevels has no entry at the level's index.
    /// </summary>
    public float GetZoomValue(ZoomLevel _level) {
        return ZoomLevels[(byte)_level].Value;
    }

    /// <summary>
    /// Drops drag and click subscribers when a level loads, including the static OnClick, so
    /// handlers added earlier are no longer called.
    /// </summary>
    void OnLevelWasLoaded() {
        onTryObjectDrag = null;
        onDragCellProgress = null;

        OnClick = null;
        preClick = null;
    }

    /// <summary>
    /// Grid width and depth become half-extents at a quarter of their size: a 200 by 100 grid gives
    /// ±50 and ±25 around center for ClampScroll.
    /// </summary>
    public void RefreshCameraConstraints(Vector3 center, int width, int depth)
    {
        ccCenter = center;
        ccWidth = width * 0.25f;
        ccDepth = depth * 0.25f;
    }

    #region TOGGLES

    /// <summary>
    /// Restrictions per caller; UpdateRestrictions ORs them all into currentRestrictions.
    /// </summary>
    private static readonly Dictionary<UnityEngine.Object, Restrictions> MapRestrictions = new Dictionary<UnityEngine.Object, Restrictions>();
    /// <summary>
    /// Exemptions per caller, applied after the restrictions, together with the entities and UI
    /// objects that stay usable.
    /// </summary>
    private static readonly Dictionary<UnityEngine.Object, Permissions> MapPermissions = new Dictionary<UnityEngine.Object, Permissions>();
    private class Permissions {
        public Restrictions Perm;
        public IEnumerable<EntityBase> AllowedObjects;
        public IEnumerable<GameObject> AllowedUI;

        public Permissions(Restrictions _perm, IEnumerable<EntityBase> _allowedObjects, IEnumerable<GameObject> _allowedUI) {
            Perm = _perm;
            AllowedObjects = _allowedObjects;
            AllowedUI = _allowedUI;
        }
    }

    /// <summary>
    /// Stores the caller's full mask and replaces its earlier one, so a caller adds or drops a
    /// single bit through GetRestrictions(this), as doZoom does. None removes the entry. Other
    /// callers' entries are unaffected.
    /// </summary>
    public static void Block(UnityEngine.Object _caller, Restrictions _rectrictions) {
        if(_rectrictions != Restrictions.None)
            MapRestrictions.Replace(_caller, _rectrictions);
        else MapRestrictions.Remove(_caller);
        UpdateRestrictions();
    }

    /// <summary>
    /// Uses the camera instance as the caller; forced first wipes every caller's entry.
    /// </summary>
    public static void Block(Restrictions _rectrictions, bool _forced = false) {
        if (_forced) MapRestrictions.Clear();

        Block(instance, _rectrictions);
    }

    public static Restrictions GetRestrictions() {
        return currentRestrictions;
    }

    public static Restrictions GetRestrictions(UnityEngine.Object _caller) {
        return MapRestrictions.ContainsKey(_caller) ? MapRestrictions[_caller] : Restrictions.None;
    }

    /// <summary>
    /// Keeps one permission entry per caller and replaces it on each call; null lists allow no
    /// specific objects.
    /// </summary>
    public static void Allow(UnityEngine.Object _caller, Restrictions _permissions, IEnumerable<EntityBase> _allowedObjects = null, IEnumerable<GameObject> _allowedUI = null) {
        MapPermissions.Replace(_caller, new Permissions(_permissions, _allowedObjects, _allowedUI));
        UpdateRestrictions ();
    }

    public static void Disallow(UnityEngine.Object _caller) {
        MapPermissions.Remove(_caller);
        UpdateRestrictions ();
    }

    public static void Unblock(UnityEngine.Object _caller) {
        MapRestrictions.Remove(_caller);
        UpdateRestrictions();
    }

    /// <summary>
    /// Uses the camera instance as the caller; forced first wipes every caller's restriction entry.
    /// </summary>
    public static void Unblock(bool _forced = false) {
        if (_forced) MapRestrictions.Clear();

        Unblock(instance);
    }

    static Restrictions currentRestrictions = 0;

    /// <summary>
    /// Rebuilds the mask from scratch: first the OR of all restrictions, then each permission
    /// clears its bits, since ~(~r | p) equals r &amp; ~p. Example: Map (7) with a Clicks (1)
    /// permission leaves Zoom | Move (6). The allowed lists are refilled from every permission.
    /// BlockUI is hooked to UI raycasting only when the UI bit changes, so it is never added twice.
    /// </summary>
    public static void UpdateRestrictions()
    {
        currentRestrictions = Restrictions.None;

        foreach (var _restriction in MapRestrictions.Values)
            currentRestrictions |= _restriction;

        AllowedEntities.Clear();
        AllowedUI.Clear();
        foreach(var _permission in MapPermissions.Values) {
            currentRestrictions = ~(~currentRestrictions | _permission.Perm);
            if(_permission.AllowedObjects != null)
                AllowedEntities.AddRange(_permission.AllowedObjects);
            if(_permission.AllowedUI != null)
                AllowedUI.AddRange(_permission.AllowedUI);
        }

        bool a = (currentRestrictions & Restrictions.UI) > 0;
        if(a != UIBlocked) {
            UIBlocked = a;
            if(UIBlocked)
                GraphicRaycasterEx.OnRaycast += BlockUI;
            else GraphicRaycasterEx.OnRaycast -= BlockUI;
        }
    }
    
    /// <summary>
    /// Filter chain run by CheckClickedObject: each handler gets the transform and whether the
    /// press is long, and returns a replacement or null to reject it.
    /// </summary>
    public static event Func<Transform, bool, Transform> OnClickEntity;
            
    private static readonly List<EntityBase> AllowedEntities = new List<EntityBase>();
    private static readonly List<GameObject> AllowedUI = new List<GameObject>();
    
    private static bool UIBlocked = false;
    
    /// <summary>
    /// Returns true when a raycast result should be dropped. It returns false only for an allowed
    /// UI object or a child of one. A null entry met before a match returns true.
    /// </summary>
    public static bool CheckUI(GameObject _obj)
    {
        if(_obj == null) return true;
        foreach(var _allowed in AllowedUI) {
            if(_allowed == null) return true;
            if(_allowed == _obj || _obj.transform.IsChildOf(_allowed.transform)) return false;
        }
        return true;
    }

    /// <summary>
    /// Like CheckUI, but only exact matches are kept, not children.
    /// </summary>
    public static bool CheckUINoChild(GameObject _obj)
    {
        if (_obj == null) return true;
        foreach (var _allowed in AllowedUI)
            if (_allowed == _obj) return false;
        return true;
    }

    /// <summary>
    /// Hooked into UI raycasting while UI is restricted. With no allowed objects every hit is
    /// removed; otherwise hits that CheckUI rejects are removed, walking backwards so RemoveAt
    /// keeps the indices valid.
    /// </summary>
    private static void BlockUI(List<RaycastResult> _raycastResults, PointerEventData _data)
    {
        if(AllowedUI.Count == 0) _raycastResults.Clear();
        else for(int i = _raycastResults.Count - 1; i >= 0; --i)
                if(CheckUI(_raycastResults[i].gameObject))
                    _raycastResults.RemoveAt(i);
    }
    
    /// <summary>
    /// Forwards subscriptions straight to GraphicRaycasterEx.OnRaycast, so these handlers see
    /// raycast results alongside BlockUI.
    /// </summary>
    public static event Action<List<RaycastResult>, PointerEventData> OnClickUI
    {
        add { GraphicRaycasterEx.OnRaycast += value; }
        remove { GraphicRaycasterEx.OnRaycast -= value; }
    }

    #endregion

    #region UPDATE
    
    /// <summary>
    /// Skipped while show is set, because ShowRoutine and FollowRoutine move the transform
    /// themselves. Otherwise it clamps scrollOffset and rebuilds the position from the zoom, scroll
    /// and shake offsets; the audio listener sits at the ground point.
    /// </summary>
    void LateUpdate() {
        if(show) return;
        ClampScroll();
        transform.position = cameraOffset + scrollOffset + shakeOffset;
        audioListener.position = scrollOffset;
    }
    
    #endregion
    
    #region SCROLL CONTROL

    /// <summary>
    /// Any result from any raycaster counts as UI. With no EventSystem the pointer is treated as
    /// over UI, so presses never scroll.
    /// </summary>
    private bool IsPointerOverUIObject() {
        if(EventSystem.current == null) return true;
        var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Loops until this component's coroutines are stopped. Each press is passed to one nested
    /// routine, and the loop waits for that routine to finish.
    /// </summary>
    private IEnumerator ScrollControlRoutine() {

        bool isPressed = false;
        bool isDraggable = false;

        WaitForFixedUpdate fx = null;
        
        while(true) {
            
            // Any touch counts as a press, not only the first mouse button.
            bool isPressedNow = Input.GetMouseButton(0) || Input.touchCount > 0;

            // Whether a press can drag is decided once, on the press edge, so moving onto UI
            // during the press does not end a scroll.
            if(isPressedNow && !isPressed) {
                isDraggable = !IsPointerOverUIObject();
            }

            isPressed = isPressedNow;
            
            // While road editing is open, subscribers are asked on every pressed frame, and
            // onDragEnd fires on every unpressed frame.
            if(UIRoadEditInterface.Instance != null && UIRoadEditInterface.Instance.isActiveAndEnabled) {
                if(isPressedNow) {
                    Transform _draggedObject = null;
                    if(onTryObjectDrag != null) onTryObjectDrag(ref _draggedObject);
                } else if(onDragEnd != null) onDragEnd();
            }
            
            if (isPressed && isDraggable) {
                /// preClick!
                if((currentRestrictions & Restrictions.Clicks) == 0 && preClick != null)
                    preClick();
                
                // Subscribers may nominate an object to drag. It must also pass
                // CheckClickedObject; then ObjectDragRoutine runs instead of a scroll.
                if (onTryObjectDrag != null) {
                    Transform _draggedObject = null;
                    onTryObjectDrag(ref _draggedObject);

                    if(_draggedObject && CheckClickedObject(ref _draggedObject, true)) {
                        yield return StartCoroutine(ObjectDragRoutine(_draggedObject));
                        continue;
                    }
                }
			
                yield return StartCoroutine(ScrollDragRoutine());
			
                // Asked again after the scroll ends, so a drag can begin from the same press.
                if (onTryObjectDrag != null) {
                    Transform _draggedObject = null;
                    onTryObjectDrag(ref _draggedObject);

                    if(_draggedObject && CheckClickedObject(ref _draggedObject, true)) {
                        yield return StartCoroutine(ObjectDragRoutine(_draggedObject)); 
                        continue;
                    }
                }
            }

            // fx is null, so this waits one frame.
            yield return fx;
        }
    }

    /// <summary>
    /// Ground point under the pointer as seen by this camera; GetGroundPoint does the same with
    /// Camera.main.
    /// </summary>
    Vector3 GetGroundPlaneHit() {
        float dist;
        var ray = Extensions.MouseRay(camera);
        groundPlane.Raycast(ray, out dist);
        return ray.GetPoint(dist);
    }

    public static Vector3 GetGroundPoint() {
        float dist;
        var ray = Extensions.MouseRay(Camera.main);
        groundPlane.Raycast(ray, out dist);
        return ray.GetPoint(dist);
    }
    
    
    /// <summary>
    /// Only MapObjects move: without one the loop ends at once, and onDragEnd still fires. The grab
    /// offset keeps the object where it was taken relative to the pointer. The position is written
    /// only when the snapped cell changes.
    /// </summary>
    private IEnumerator ObjectDragRoutine(Transform draggedObject) {
        
        if(draggedObject == null) yield break;

        if(OnDragStart != null) OnDragStart(draggedObject);

        var mo = draggedObject.GetComponent<MapObject>();

        Vector3 dragOffset = draggedObject.position - GetGroundPlaneHit();

        var currentPosition = Map.SnapToNavGrid(mo);

        Vector3 mapSize = mo != null ? mo.MapSize : Vector3.one;
        
        float time = Time.time;
        // Pull-away scaled by footprint. For MapSize (1,1,1) the dot with (-2,0,-2) is -4, giving
        // (-2,0,-2) - (4,0,4) = (-6,0,-6). After the 0.15 second ramp the object sits
        // (-0.9,0,-0.9) from the grab point.
        var endOffset = timedOffset * 1 - timedOffset * Vector3.Dot(mapSize, timedOffset) / 2;
        
        
        while(Input.GetMouseButton(0)) {
            if(mo == null) break;
            var hit = GetGroundPlaneHit();

            // Grows with the time since the grab, capped at 0.15 seconds.
            Vector3 offset = dragOffset + endOffset * Math.Min(Time.time - time, .15f);

            var nextPosition = Map.SnapToNavGrid(hit + offset, mapSize);
            
            if(nextPosition != currentPosition) {

                currentPosition = draggedObject.GetComponent<MapObject>().transform.position = nextPosition;
                
                if (onDragCellProgress != null) onDragCellProgress();
            }

            // Near the viewport edges, in the outer 10%, the map scrolls at 5 units per second so
            // an object can be carried past the screen.
            Vector3 p = Extensions.MouseViewport(Camera.main);
            int scrollSpeed = 5;
            if (p.y > .9f)
                scrollOffset += new Vector3(transform.forward.x, 0, transform.forward.z) * Time.deltaTime * scrollSpeed;
            if (p.y < .1f)
                scrollOffset -= new Vector3(transform.forward.x, 0, transform.forward.z) * Time.deltaTime * scrollSpeed;
            if (p.x > .9f)
                scrollOffset += transform.right * Time.deltaTime * scrollSpeed;
            if (p.x < .1f)
                scrollOffset -= transform.right * Time.deltaTime * scrollSpeed;

            yield return null;
        }

        if(onDragEnd != null) onDragEnd();
    }

    public void GrabMapObject(MapObject mo) {
        GrabMapObject(mo.transform);
    }

    /// <summary>
    /// Lets subscribers swap the transform through the ref parameter, then starts the drag by name
    /// without the press check or CheckClickedObject.
    /// </summary>
    public void GrabMapObject(Transform _transform) {
        StopCoroutine("ScrollControlRoutine");
        StopCoroutine("ScrollDragRoutine");
        
        if(onTryObjectDrag != null) onTryObjectDrag(ref _transform);
        StartCoroutine("ObjectDragRoutine", _transform);
    }

    /// <summary>
    /// Handles a press that does not drag an object. It keeps the ground point first pressed under
    /// the pointer, so the map follows the finger, and at release chooses between a tap and an
    /// inertial scroll. chargingClick stays true until the pointer moves or a long press passes its
    /// border; only then does the release skip Click.
    /// </summary>
    private IEnumerator ScrollDragRoutine() {
        var ray = Extensions.MouseRay(Camera.main);
        float dist;
        groundPlane.Raycast(ray, out dist);
        Vector3 dragOrigin = ray.GetPoint(dist);

        // Remembered so that a change of first finger ends the routine without a tap.
        int fingerId = -1;
        if(Input.touchCount > 0)
            fingerId = Input.GetTouch(0).fingerId;

        Vector3 scrollVelocity = Vector3.zero;

        chargingClick = false;

        dragStartScreenPoint = Input.mousePosition;

        scrollDragFailed = false;

        if(Input.GetMouseButton(0)) {

            // Only the current player gets long presses. Otherwise the object under the pointer is
            // still picked into prevTarget for the tap.
            if(Mimenia.SDK.Player.Active.IsCurrent()) {
                StartLongPress();
            } else {
                GameObject obj = GetScreenPointObjectAuto();
                if(obj == null) currentDepth = 0;
            }
            
            chargingClick = true;
        }
        
        if(onScroll != null) onScroll();
        OnScrollBegin.Execute();
        
        while(Input.GetMouseButton(0)) {
            if(chargingClick) {
                // Compares squared pixels with dpi: at 400 dpi, a move of just over 20 px cancels
                // both the tap and the long press.
                if((Input.mousePosition - dragStartScreenPoint).sqrMagnitude > Screen.dpi) {
                    BreakLongPress();
                    chargingClick = false;
                }
            }

            // A second touch turns the gesture into pinch zoom, which runs to completion and ends
            // this press.
            if(Input.touchCount > 1) {
                BreakLongPress();
                yield return StartCoroutine(PitchZoomRoutine());
                yield break;
            }

            if((currentRestrictions & Restrictions.Move) == 0) {
                
                ray = Extensions.MouseRay(Camera.main);
                groundPlane.Raycast(ray, out dist);
                Vector3 currentPos = ray.GetPoint(dist);

                // Moving scroll by the origin minus the current hit brings the first pressed
                // ground point back under the pointer. Both hits lie on the ground plane, so y is
                // near zero and scrollMod affects only what remains.
                Vector3 movePos = dragOrigin - currentPos;

                Vector3 newScrollOffset = scrollOffset + movePos + scrollMod * movePos.y;

                // Velocity is smoothed towards this frame's speed and capped at 150 units per
                // second for the release fling.
                scrollVelocity = Vector3.ClampMagnitude(Vector3.Lerp(scrollVelocity,
                            (newScrollOffset - scrollOffset) / Time.deltaTime, Time.deltaTime * 30f), 150f);

                scrollOffset = newScrollOffset;
            }

            yield return null;

            // Set by a completed long press. The press then ends with no tap, and because
            // chargingClick is cleared, it ends with inertia.
            if(scrollDragFailed) {
                chargingClick = false;
                break;
            }

            // A change of first finger ends the press with no tap and no fling.
            if(Input.touchCount > 0) {
                if(fingerId != Input.GetTouch(0).fingerId) {
                    BreakLongPress();
                    yield break;
                }
            }
        }

        BreakLongPress();

        if(chargingClick) {
            Click();
        } else StartCoroutine(ScrollVelocity(scrollVelocity));
    }

    /// <summary>
    /// Stops any snap in progress. Each frame it zooms by the ratio of old to new finger distance
    /// around the finger midpoint. When the pinch ends or a finger changes, it snaps to a zoom
    /// level.
    /// </summary>
    IEnumerator PitchZoomRoutine() {

        StopCoroutine("ClampZoomRoutine");

        Vector2?[] oldTouchPositions = { null, null };
        float oldTouchDistance = 0f;

        var touchIDs = new int[]{ Input.GetTouch(0).fingerId, Input.GetTouch(1).fingerId };

        while(Input.touchCount > 1) {
            if(touchIDs[0] != Input.GetTouch(0).fingerId) break;
            if(touchIDs[1] != Input.GetTouch(1).fingerId) break;

            // The first frame only records the fingers.
            if(oldTouchPositions[1] == null) {
                oldTouchPositions[0] = Input.GetTouch(0).position;
                oldTouchPositions[1] = Input.GetTouch(1).position;
                var oldTouchVector = oldTouchPositions[0] - oldTouchPositions[1];
                oldTouchDistance = oldTouchVector.Value.magnitude;
            } else {

                Vector2 screen = new Vector2(camera.pixelWidth, camera.pixelHeight);

                var newTouchPositions = new [] {
                    Input.GetTouch(0).position,
                    Input.GetTouch(1).position
                };

                var newTouchVector = newTouchPositions[0] - newTouchPositions[1];
                float newTouchDistance = newTouchVector.magnitude;


                // (p0 + p1 - screen)/height is twice the midpoint's offset from the screen centre,
                // in screen heights. Times orthographicSize, which is half the view height, it
                // becomes that offset in world units. Adding the old midpoint offset before the
                // zoom and subtracting the new one after keeps the world point between the fingers
                // in place.
                var movePos = transform.TransformDirection((((oldTouchPositions[0] + oldTouchPositions[1] - screen) / screen.y * camera.orthographicSize)).Value);
                scrollOffset += movePos + movePos.y * scrollMod;

                // Spreading the fingers from 200 to 400 px halves the zoom, for example from 0.6
                // to 0.3, a closer view. The setter ignores this while Zoom is restricted.
                zoom = Mathf.Clamp01(zoom * oldTouchDistance / newTouchDistance);

                movePos = transform.TransformDirection((((newTouchPositions[0] + newTouchPositions[1] - screen) / screen.y * camera.orthographicSize)));
                scrollOffset -= movePos + movePos.y * scrollMod;

                oldTouchPositions[0] = newTouchPositions[0];
                oldTouchPositions[1] = newTouchPositions[1];
                oldTouchDistance = newTouchDistance;
            }

            yield return null;
        }

        ClampZoom();

    }

    #region LONG PRESS

    /// <summary>
    /// Picks the object under the pointer, which also updates prevTarget and the depth. Restarts
    /// the charge for it by name so BreakLongPress can stop it.
    /// </summary>
    public void StartLongPress() {
        GameObject gameObject = GetScreenPointObjectAuto();
        if(gameObject != null) {
            StopCoroutine("LongPressRoutine");
            StartCoroutine("LongPressRoutine", gameObject.transform);
        }
        else currentDepth = 0;
    }

    /// <summary>
    /// Notifies listeners on every call, even when no charge is running.
    /// </summary>
    public void BreakLongPress()
    {
        if(onLongPressBreak != null) onLongPressBreak();

        StopCoroutine("LongPressRoutine");
    }

    /// <summary>
    /// Passes the object through each OnClickEntity handler in order; any one may substitute the
    /// transform or return null to reject it. With clicks restricted, only objects whose EntityView
    /// entity is in AllowedEntities pass, and none pass when that list is empty.
    /// </summary>
    private bool CheckClickedObject(ref Transform _transform, bool _isLongPress) {
        
        
        if (OnClickEntity != null) {
            var _invokeList = OnClickEntity.GetInvocationList();
            for (int i = 0; i < _invokeList.Length; i++) {
                _transform = (Transform)_invokeList[i].DynamicInvoke(_transform, _isLongPress);
                if(_transform == null) return false;
            }
        }
        
        if((currentRestrictions & Restrictions.Clicks) > 0) {
            if(AllowedEntities.Count > 0) {
                var view = _transform.GetComponent<EntityView>();
                if (view == null) return false;
                if (!AllowedEntities.Contains(view.Entity)) return false;
            } else return false;
        }
        return true;
    }

    /// <summary>
    /// Charges for one second while the object stays alive and active. Nothing happens in drag mode
    /// or if CheckClickedObject rejects the object.
    /// </summary>
    private IEnumerator LongPressRoutine(Transform _transform) {
        
        if(!CheckClickedObject(ref _transform, true)) yield break;

        if (Map.instance.currentMode == Map.MapControlMode.Drag) yield break;

        Extensions.Execute(onLongPressStart, _transform);
        
        // Starts at 1 and is clamped to 0..longPressDuration, so progress runs from 0 to 1 over
        // one second.
        float duration = 1;

        while(_transform && _transform.gameObject.activeInHierarchy) {
            duration = Mathf.Clamp(duration - Time.deltaTime, 0, longPressDuration);

            if(onLongPressCharging != null) {
                float progress = 1 - duration / longPressDuration;
                // Past this border the release no longer taps. The border is at least 0.2 and
                // rises with slow frames, to about 0.4 at 30 fps.
                float border = Mathf.Max(.2f * Time.smoothDeltaTime * 60, .2f);
                if(progress > border) chargingClick = false;
                onLongPressCharging(_transform, progress);
            }

            // Completion stops the scroll drag through scrollDragFailed and makes the next pick go
            // one level deeper. It then sends OnLongPress to IClickChargeable handlers on the
            // object.
            if(duration <= 0) {
                scrollDragFailed = true;
                currentDepth++;
                ExecuteEvents.Execute<IClickChargeable>(_transform.gameObject, null,
                (_handler, _data) => _handler.OnLongPress());
                yield break;
            }
            yield return null;
        }
    }

    #endregion

    /// <summary>
    /// Fling after a scroll: the speed shrinks by about 10·deltaTime of itself each frame and stops
    /// once its squared length is 0.5 or less.
    /// </summary>
    private IEnumerator ScrollVelocity(Vector3 scrollVelocity) {

        while (scrollVelocity.sqrMagnitude > .5f) {
            scrollOffset += scrollVelocity * Time.deltaTime;
            scrollVelocity = Vector3.Lerp(scrollVelocity, Vector3.zero, Time.deltaTime * 10f);
            yield return null;
        }
    }

    /// <summary>
    /// Restarts the snap by name so only one snap runs at a time.
    /// </summary>
    private void ClampZoom() {
        StopCoroutine("ClampZoomRoutine");
        StartCoroutine("ClampZoomRoutine");
    }

    /// <summary>
    /// Returns the snap value nearest to _zoom, or _zoom itself when no level is marked for
    /// snapping.
    /// </summary>
    private float GetNearestZoomLevel(float _zoom)
    {
        int level = GetNearestZoomLevelIndex(_zoom);
        return level >= 0 ? snapZooms[level] : _zoom;
    }

    /// <summary>
    /// Scans from the end with a strict comparison, so on a tie the higher index wins; returns -1
    /// for an empty list.
    /// </summary>
    private int GetNearestZoomLevelIndex(float _zoom)
    {
        float minDelta = float.MaxValue;
        int index = -1;
        for (int i = snapZooms.Count - 1; i >= 0; --i)
        {
            var delta = Mathf.Abs(snapZooms[i] - _zoom);
            if (delta < minDelta)
            {
                minDelta = delta;
                index = i;
            }
        }
        return index;
    }

    public float ClampZoom(float _zoom)
    {
        return Mathf.Clamp01(_zoom);
    }

    /// <summary>
    /// Snaps to the neighbouring snap level in the direction of the last zoom change; zoomPrev is
    /// read before the clamp below overwrites it. Example with levels 0.2, 0.5 and 0.8: a last step
    /// from 0.5 down to 0.4 starts at index 1, steps by -1 and eases to 0.2. A step past either end
    /// stays on the starting level. Without snap levels the zoom is clamped between minZoomValue
    /// and maxZoomValue.
    /// </summary>
    private IEnumerator ClampZoomRoutine() {
        var zoomStart = zoomPrev;
        zoom = Mathf.Clamp01(zoom);

        yield return null;
        
        float targetZoom;

        if(snapZooms.Count == 0) {
            targetZoom = Mathf.Clamp(zoom, minZoomValue, maxZoomValue);
        } else {
            var startZoom = GetNearestZoomLevelIndex(zoomStart);
            var dif = (int) Mathf.Sign(zoom - zoomStart);
            if(dif == 0) dif = 1;
            var target = startZoom + dif;
            targetZoom = snapZooms.IsInRange(target) ? snapZooms[target] : snapZooms[startZoom];
        }

        // Eases at ZoomSpeed until within 0.001, then sets the target exactly.
        while(Mathf.Abs(targetZoom - zoom) >= .001f) {
            zoom = Mathf.Lerp(zoom, targetZoom, Time.deltaTime * ZoomSpeed);
            yield return null;
        }

        zoom = targetZoom;
    }

    /// <summary>
    /// Applies a hard limit, then a soft pull-back. Both borders are lerped by zoom between their x
    /// and y components. With ccWidth 50, hardBorder 50 and borderMod -15, x is hard-clamped to
    /// center ±115, then eased towards center ±65 at 2·deltaTime per frame. y is reset to 0 on
    /// every call.
    /// </summary>
    private void ClampScroll() {
        float hBorder = Mathf.Lerp(hardBorder.x, hardBorder.y, zoom);
        float bMod = Mathf.Lerp(borderMod.x, borderMod.y, zoom);
        Vector3 offset = Vector3.zero;
        
        offset.x = Mathf.Clamp(scrollOffset.x, ccCenter.x - ccWidth - hBorder + bMod, ccCenter.x + ccWidth + hBorder - bMod);
        offset.z = Mathf.Clamp(scrollOffset.z, ccCenter.z - ccDepth - hBorder + bMod, ccCenter.z + ccDepth + hBorder - bMod);
        scrollOffset = offset;

        if(hBorder == 0) return;
        
        Vector3 offset2 = Vector3.zero;	
        offset2.x = Mathf.Clamp(scrollOffset.x, ccCenter.x - ccWidth + bMod, ccCenter.x + ccWidth - bMod);
        offset2.z = Mathf.Clamp(scrollOffset.z, ccCenter.z - ccDepth + bMod, ccCenter.z + ccDepth - bMod);
        scrollOffset = Vector3.Lerp(scrollOffset, offset2, Time.deltaTime * 2);
    }

    #endregion

    #region GAME CONTROL

    #region CLICK
    
    /// <summary>
    /// Taps prevTarget, the object picked when the press began. OnClick is raised before
    /// CheckClickedObject, so listeners also hear taps that are then rejected; only accepted taps
    /// reach IClickable.OnTap. An empty tap resets the depth and always raises OnClick(null); it
    /// raises the empty-space events only when clicks are allowed.
    /// </summary>
    private void Click() {
        var allowed = (currentRestrictions & Restrictions.Clicks) == 0;
        var _target = prevTarget;
        if (_target != null) {
            Transform _transform = _target.transform;
            OnClick.Execute(_transform);
            if(!CheckClickedObject(ref _transform, false)) return;

            ExecuteEvents.Execute<IClickable>(_target, null,
                                              (_handler, _data) => _handler.OnTap());
        } else {
            currentDepth = 0;
            if(allowed && onEmptySpaceClick != null) onEmptySpaceClick();
            OnClick.Execute(null);
            if(allowed) OnEmptyClick.Execute();
        }
    }
    
    #endregion

    #region SCREEN POINT
    
    /// <summary>
    /// Steps through overlapping objects on repeated picks at one spot. A collider hit different
    /// from prevTarget wins; the same collider picked twice falls through to map objects. Map
    /// objects are searched from currentDepth, going deeper while the hit equals prevTarget. With
    /// map objects A at depth 0 and B at depth 1 and no collider, picks return A, B, A, B. When the
    /// stack runs out the depth resets, and the result comes from GetScreenPointObject at depth 0
    /// or else the collider.
    /// </summary>
    public GameObject GetScreenPointObjectAuto() {
        var ray = Extensions.MouseRay(camera);
        
        GameObject res = null;
        
        var collider = GetScreenPointCollider(ray);
        if(collider != null) {
            currentDepth = 0;
            if(prevTarget != collider) {
                prevTarget = collider;
                return collider;
            } else prevTarget = null;
        }
        
        int iterations = 0;
        while(true) {
            
            // Gives up after 101 lookups and returns the last result.
            if(iterations++ > 100) {
                Debug.LogError("Infinite loop detected...");
                return res;
            }

            res = GetScreenPointMapObject(ray, currentDepth);
            if(res == prevTarget && res != null) currentDepth++;
            else if(res == null) {
                prevTarget = GetScreenPointObject(ray, currentDepth = 0);
                return prevTarget ?? collider;
            } 
            else {
                prevTarget = res;
                return res;
            }
        }
    }
    
    public GameObject GetScreenPointCollider() {
        return GetScreenPointCollider(Extensions.MouseRay(camera));
    }
    
    public GameObject GetScreenPointMapObject(int _depth = 0) {
        return GetScreenPointMapObject(Extensions.MouseRay(camera), _depth);
    }
    
    /// <summary>
    /// The clicker layer within 500 units takes priority over the clickable and area layers within
    /// 2000.
    /// </summary>
    public GameObject GetScreenPointCollider(Ray _ray) {
        RaycastHit hit;
        
        if(Physics.Raycast(_ray, out hit, 500, (int)LayersManager.clicker)) 
            return hit.collider.gameObject;
        
        if(Physics.Raycast(_ray, out hit, 2000, (int)(LayersManager.clickable | LayersManager.area))) 
            return hit.collider.gameObject;
        
        return null;
    }
    
    public GameObject GetScreenPointMapObject(Ray _ray, int _depth = 0) {
        float dist;
        groundPlane.Raycast(_ray, out dist);

        var _mapObject = MapSimple.Instance.GetObject(_ray.GetPoint(dist), _depth);

        if(_mapObject != null) 
            return _mapObject.gameObject;
        
        return null;
    }
    
    public GameObject GetScreenPointObject(int _depth = 0) {
        return GetScreenPointObject(Extensions.MouseRay(camera), _depth);
    }
    
    /// <summary>
    /// Like GetScreenPointCollider, but when the second raycast misses it falls back to the map
    /// object at _depth on the ground point.
    /// </summary>
    public GameObject GetScreenPointObject(Ray _ray, int _depth = 0) {
        
        RaycastHit hit;
        
        if(Physics.Raycast(_ray, out hit, 500, (int)LayersManager.clicker)) 
            return hit.collider.gameObject;
        
        bool complete = Physics.Raycast(_ray, out hit, 2000, (int)(LayersManager.clickable | LayersManager.area));
        if(!complete) {
            float dist;
            groundPlane.Raycast(_ray, out dist);
            var _mapObject = MapSimple.Instance.GetObject(_ray.GetPoint(dist), _depth);
            if(_mapObject != null)
                return _mapObject.gameObject;
        } else return hit.collider.gameObject;
        return null;
    }
    
    /// <summary>
    /// Physics hits on the clickable layer within 500 units come first, in RaycastAll order,
    /// followed by the map objects at _depth.
    /// </summary>
    public GameObject[] GetScreenPointObjects(int _depth = 0) {
        var ray = Extensions.MouseRay(camera);
        
        float dist;
        groundPlane.Raycast(ray, out dist);
        var _objList = MapSimple.Instance.GetObjects(ray.GetPoint(dist), _depth);
        
        var _hits = Physics.RaycastAll(ray, 500, (int)LayersManager.clickable);
        GameObject[] res = new GameObject[_hits.Length + _objList.Count];
        int i = 0;
        foreach(var _hit in _hits)
            res[i++] = _hit.transform.gameObject;

        foreach(var _obj in _objList)
            res[i++] = _obj.gameObject;

        return res;
    }

    /// <summary>
    /// True when go's own collider is among the clickable hits within 500 units.
    /// </summary>
    public bool PointRayContainsObject(GameObject go) {
        var ray = Extensions.MouseRay(camera);
        var hits = Physics.RaycastAll(ray, 500, (int)LayersManager.clickable);
        for(int i = 0; i < hits.Length; i++) {
            if(hits[i].collider.gameObject == go) return true;
        }
        return false;
    }
    
    #endregion
    
    #region CONVERTING
   
    public Vector3 ScreenPointToNavCoord() {
        return ScreenPointToNavCoord(Input.mousePosition);
    }
    
    /// <summary>
    /// Converts pixels to viewport coordinates by dividing by the screen size, then projects onto
    /// the ground plane and zeroes y. Defaults to this camera.
    /// </summary>
    public Vector3 ScreenPointToNavCoord(Vector2 _screenPoint, Camera _camera = null) {
        if(_camera == null) _camera = camera;
        
        float dist;
        var ray = _camera.ViewportPointToRay(new Vector3(_screenPoint.x / Screen.width, _screenPoint.y / Screen.height));
        groundPlane.Raycast(ray, out dist);

        var res = ray.GetPoint(dist);
        res.y = 0;
        return res;
    }
    
    /// <summary>
    /// Ground point at the screen centre; also the reference point for FindNearest.
    /// </summary>
    public Vector3 GetPivot() {
        float dist;
        Ray ray = camera.ViewportPointToRay(new Vector3(.5f, .5f, 0));
        groundPlane.Raycast(ray, out dist);
        return ray.GetPoint(dist);
    }

    /// <summary>
    /// Nearest by squared distance to the pivot; null for an empty list.
    /// </summary>
    public T FindNearest<T>(IList<T> _list) where T : EntityBase {
        var pos = GetPivot();
        T res = null;
        float minDist = float.MaxValue;
        foreach(var _subj in _list) {
            float dist = (pos - _subj.ViewObjectWorldPosition).sqrMagnitude;
            if(dist < minDist) {
                res = _subj;
                minDist = dist;
            }
        }
        return res;
    }

    /// <summary>
    /// Same as the generic version, but null entries are skipped.
    /// </summary>
    public GameObject FindNearest(IList<GameObject> _list) {
        var pos = GetPivot();
        GameObject res = null;
        float minDist = float.MaxValue;
        foreach(var _subj in _list) {
            if(_subj == null) {
                continue;
            }
            float dist = (pos - _subj.transform.position).sqrMagnitude;
            if(dist < minDist) {
                res = _subj;
                minDist = dist;
            }
        }
        return res;
    }
    #endregion

    #region CAMERA SHAKE
    /// <summary>
    /// Shared end time for every running CameraShake, so stacked shakes all stop together.
    /// </summary>
    static float shakeEndTime;
    Vector3 prevShake;
    
    /// <summary>
    /// Without stacking, running shakes and the fade are stopped first. With stacking, each call
    /// adds another routine that drives the same shakeOffset.
    /// </summary>
    public static void SetCameraShake(float force, bool stackShake, float duration) {
        shakeEndTime = Time.time + duration;
        if(!stackShake) instance.InterruptShakeRoutines();
        instance.StartCoroutine ("CameraShake", force);
    }

    void InterruptShakeRoutines() {
        StopCoroutine("CameraShakeFadeAway");
        StopCoroutine("CameraShake");
        shakeFadeDone = true;
    }

    /// <summary>
    /// Eases shakeOffset towards Perlin noise of roughly ±0.05 on x and z at a rate set by force.
    /// At the end, a fade starts only if none is running.
    /// </summary>
    IEnumerator CameraShake(float force) {
        while(Time.time < shakeEndTime) {
            shakeOffset = Vector3.Lerp (
                shakeOffset, new Vector3 (
                    (Mathf.PerlinNoise(0, Time.time * force) * .1f - .05f), 
                    0, 
                    (Mathf.PerlinNoise(Time.time * force, Time.time * force) * .1f - .05f)), 
                Time.deltaTime * force);

            ApplyCurrentShake ();
            yield return null;
        }
        if(shakeFadeDone) StartCoroutine("CameraShakeFadeAway");
    }

    /// <summary>
    /// True when no fade is running; prevents a second fade from starting.
    /// </summary>
    bool shakeFadeDone = true;
    IEnumerator CameraShakeFadeAway() {
        shakeFadeDone = false;
        while(shakeOffset.sqrMagnitude > .001f) {
            shakeOffset = Vector3.Lerp(shakeOffset, Vector3.zero, Time.deltaTime);
            ApplyCurrentShake ();
            yield return null;
        }
        shakeOffset = Vector3.zero;
        shakeFadeDone = true;
    }

    /// <summary>
    /// Removes the last applied shake before adding the current one, so shaking never leaves the
    /// transform displaced.
    /// </summary>
    void ApplyCurrentShake () {
        if(prevShake != Vector3.zero) {
            transform.position -= prevShake;
            prevShake = Vector3.zero;
        }

        if(shakeOffset != Vector3.zero) {
            transform.position += shakeOffset;
            prevShake = shakeOffset;
        }
    }

    /// <summary>
    /// A short fixed shake of 0.33 seconds: shakeOffset jumps to a new direction of length 0.25
    /// every three fixed steps, then returns to zero.
    /// </summary>
    public void Shake () {
        StopCoroutine ("ShakeRoutine");
        StartCoroutine ("ShakeRoutine");
    }

    IEnumerator ShakeRoutine () {
        var shakeEndTime = Time.time + .33f;

        while (Time.time < shakeEndTime) {
            shakeOffset = Random.insideUnitCircle.normalized * 0.25f;
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForFixedUpdate();
        shakeOffset = Vector3.zero;
    }
    #endregion

    #region SHOW OBJECT

    /// <summary>
    /// Only the viewport x and y are tested against 0..1.
    /// </summary>
    public static bool ScreenContainsPoint(Vector3 point) {
        return rect.Contains(instance.camera.WorldToViewportPoint(point));
    }

    public delegate bool ShowEventHandler(out Vector3 position);

    /// <summary>
    /// Moves the camera just enough for a HUD rect to fit on screen. The borders are the rect's
    /// half size in pixels: on a 1920-wide screen, a rect half the HUD width gives 480. A rect
    /// centred at x 200 is clamped to 480, so the screen centre shifts by -280 to 680. The ground
    /// point there becomes the camera target. Nothing happens if the rect already fits.
    /// </summary>
    public void Show(RectTransform rect)
    {
        float xScale = rect.rect.width / HUD.rect.rect.width;
        float yScale = rect.rect.height / HUD.rect.rect.height;

        float xBorder = Screen.width * xScale * .5f;
        float yBorder = Screen.height * yScale * .5f;

        if(camera.orthographic)
        {
            Vector2 rectPoint = RectTransformUtility.WorldToScreenPoint(HUD.Camera, rect.position);
            Vector2 dstPoint = rectPoint;

            dstPoint.x = Mathf.Clamp(dstPoint.x, xBorder, Screen.width - xBorder);
            dstPoint.y = Mathf.Clamp(dstPoint.y, yBorder, Screen.height - yBorder);

            if (dstPoint == rectPoint) return;

            Vector2 screenPoint = new Vector2(Screen.width * .5f,  Screen.height * .5f);
            screenPoint += rectPoint - dstPoint;

            var ray = UnityEngine.Camera.main.ScreenPointToRay(screenPoint);

            float dist;
            groundPlane.Raycast(ray, out dist);

            Show(ray.GetPoint(dist), null);
        } else {
            // In perspective mode the target is recomputed on every step from the rect's current
            // screen position, and the move ends once the rect fits.
            Show(Vector3.zero, delegate(out Vector3 position) {
                var rectPoint = RectTransformUtility.WorldToScreenPoint(HUD.Camera, rect.position);
                var dstPoint = rectPoint;

                dstPoint.x = Mathf.Clamp(dstPoint.x, xBorder, Screen.width  - xBorder);
                dstPoint.y = Mathf.Clamp(dstPoint.y, yBorder, Screen.height - yBorder);

                if (dstPoint == rectPoint)
                {
                    position = Vector3.zero;
                    return false;
                }

                Vector2 screenPoint = new Vector2(Screen.width * 0.5f,  Screen.height * 0.5f);
                screenPoint += rectPoint - dstPoint;

                var ray = UnityEngine.Camera.main.ScreenPointToRay(screenPoint);

                float dist;
                groundPlane.Raycast(ray, out dist);

                position = ray.GetPoint(dist);
                return true;
            });
        }
    }
    
    public void Zoom(ZoomLevel _level, bool _instant = false) {
        Zoom(GetZoomValue(_level), _instant);
    }
    
    /// <summary>
    /// Clamped to 0..1. An instant zoom calls SetZoom and so ignores a Zoom restriction. Otherwise
    /// any running animation is restarted by name.
    /// </summary>
    public void Zoom(float _level, bool _instant = false) {
        _level = ClampZoom(_level);
        StopCoroutine("doZoom");
        if(!_instant) StartCoroutine("doZoom", _level);
        else SetZoom(_level);
    }
    
    /// <summary>
    /// Blocks Zoom for this caller while animating, so pinch input cannot fight it. The animation
    /// eases from the current zoom through SetZoom, which bypasses that block. Only the Zoom bit is
    /// added and removed, so this caller's other bits are kept.
    /// </summary>
    private IEnumerator doZoom(float _level) {
        Block(this,
            GetRestrictions(this) | Restrictions.Zoom
        );
        
        float prog = 0;
        var zoomStart = zoom;
        while(prog < 1) {
            SetZoom(Easing.Equations.easeInOutSine(zoomStart, _level, prog));
            prog += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        SetZoom(_level);
        
        Block(this,
            GetRestrictions(this) & ~Restrictions.Zoom
        );
    }
    
    [Header("Show Curves")]
    [SerializeField] private AnimationCurve showApproachCurve;

    [HideInInspector] public Transform showThis;
    
    /// <summary>
    /// True while ShowRoutine or FollowRoutine drive the transform; LateUpdate stands aside
    /// meanwhile.
    /// </summary>
    private bool show;

    [SerializeField] private float showDuration = .85f;

    /// <summary>
    /// Clears this component's own restriction entry and stops every coroutine on it, including the
    /// input loop, any zoom and any shake. If a show was already running, scrollOffset is first
    /// synced from where that show left the camera.
    /// </summary>
    public void Show(Vector3 point, ShowEventHandler onShowPositionCalculate = null) {
        Unblock(this);

        StopAllCoroutines();

        if(show) scrollOffset = transform.position - cameraOffset - shakeOffset;
        
        StartCoroutine(ShowRoutine(point, onShowPositionCalculate));
    }

    /// <summary>
    /// Targets the object's base shifted by GetCenterOffset, which grows with the object's height.
    /// </summary>
    public void Show(MapObject _target, ShowEventHandler onShowPositionCalculate = null) {
        if(_target == null) return;
        var pos = _target.transform.position + GetCenterOffset(_target);
        Show(pos, onShowPositionCalculate);
    }

    /// <summary>
    /// Jumps straight to the point, then syncs scrollOffset and restarts the input loop that
    /// StopAllCoroutines ended.
    /// </summary>
    public void ShowInstant(Vector3 point) {
        Unblock(this);

        StopAllCoroutines();

        transform.position = point + cameraOffset;
        scrollOffset = point;

        show = false;
        OnEnable();
    }
    
    /// <summary>
    /// Places the camera and derives the zoom from its ground distance, inverting SetZoom. With
    /// ground distance 126.5, adding one gives 127.5; (-127.5 + 80)/(-190) gives 0.25, and the
    /// signed square root gives 0.5. In perspective mode the offset is reset to that distance.
    /// scrollOffset is rebuilt so LateUpdate keeps the spot, and with _finaliseZoom the value goes
    /// through Zoom for clamping and animation.
    /// </summary>
    public void MoveTo(Vector3 _position, bool _finaliseZoom = true) {
        transform.position = _position;
        
        float dist;
        Ray ray = camera.ViewportPointToRay(new Vector3(.5f, .5f, 0));
        groundPlane.Raycast(ray, out dist);
        dist += 1;
        _zoom = (-dist - minZoom) / (maxZoom - minZoom);
        _zoom = Mathf.Sqrt(Mathf.Abs(_zoom)) * Mathf.Sign(_zoom);
        zoomPrev = _zoom;

        if(!camera.orthographic) {
            camera.fieldOfView = 5;
            cameraOffset = transform.forward * (-dist);
        }

        scrollOffset = _position - cameraOffset - shakeOffset;
        
        OnZoom.Execute(_zoom);

        if(_finaliseZoom) Zoom(_zoom);
    }

    /// <summary>
    /// Clears this component's restriction entry and stops every coroutine, syncs scrollOffset if a
    /// show was running, then tracks the target.
    /// </summary>
    public void Follow(Transform _target) {
        Unblock(this);

        StopAllCoroutines();

        if(show) scrollOffset = transform.position - cameraOffset - shakeOffset;

        StartCoroutine(FollowRoutine(_target));
    }

    /// <summary>
    /// Blocks moves for this caller, then lerps towards the target at each end of frame. The lerp t
    /// grows by deltaTime/showDuration, so the approach speeds up and lands after about
    /// showDuration seconds, or earlier once within 0.5 units. A false from the callback stops the
    /// move early.
    /// </summary>
    private IEnumerator ShowRoutine(Vector3 point, ShowEventHandler onShowPositionCalculate = null) {
        Block(this, 
            GetRestrictions(this) | Restrictions.Move
        );
        
        var curveProgress = 0f;
        show = true;

        yield return null;
        
        while(curveProgress < 1 && (point + cameraOffset - transform.position).sqrMagnitude > .25f) {
            yield return new WaitForEndOfFrame();

            if(onShowPositionCalculate != null && !onShowPositionCalculate(out point)) break;
            
            // Keeps the target on the ground plane.
            point.y = 0;
            
            curveProgress += Time.deltaTime / showDuration;
            
            transform.position = Vector3.Lerp(transform.position, point + cameraOffset , curveProgress) + shakeOffset;
            
        }

        // Syncs scrollOffset so LateUpdate takes over from where the camera stopped. The block is
        // then lifted, input restarts and arrival is reported.
        scrollOffset = transform.position - cameraOffset - shakeOffset;

        Block(this,
            GetRestrictions(this) & ~Restrictions.Move
        );
        
        show = false;
        OnEnable();
        
        if (onCameraReach != null) onCameraReach();
    }    

    private float heightPerCell;
    /// <summary>
    /// Shifts diagonally by half the object's height divided by heightPerCell: at 45° pitch,
    /// MapSize.y 2 gives -0.5·2/1.414 ≈ -0.71 on x and z.
    /// </summary>
    public Vector3 GetCenterOffset(MapObject _object) {

        if(_object == null) return Vector3.zero;

        float f = -.5f * _object.MapSize.y / heightPerCell;
        return new Vector3(f, 0, f);
    }

    /// <summary>
    /// Tracks the target until it is destroyed or, once reached, the user presses while no Map
    /// restriction is set. Arrival is handled once: the move block is lifted, input restarts and
    /// onCameraReach fires, while the camera keeps tracking. If the routine ends before arrival,
    /// the same cleanup runs after the loop. OnStopFollow is raised whenever the target was not
    /// null at the start.
    /// </summary>
    private IEnumerator FollowRoutine(Transform _target) {
        if(_target == null) yield break;
        
        Block(this, 
            GetRestrictions(this) | Restrictions.Move
        );
        
        var curveProgress = 0f;
        show = true;
        
        yield return null;
        
        var transTarget = _target.transform;
        var transSelf = transform;

        var offset = GetCenterOffset(_target.GetComponent<MapObject>());
        bool reached = false;
        
        while(transTarget != null) {
            bool progressCondition = curveProgress >= 1 || (transTarget.position + cameraOffset + offset - transSelf.position).sqrMagnitude < .25f;
            if (progressCondition && !reached) {
                reached = true;
                Block(this, 
                    GetRestrictions(this) & ~Restrictions.Move
                );	
                OnEnable ();
                if (onCameraReach != null) onCameraReach();
            }
            
            if(progressCondition &&	Input.GetMouseButton(0) && (GameCamera.GetRestrictions() & Restrictions.Map) == 0) break;
            
            yield return new WaitForEndOfFrame();
            
            if(transTarget == null) break;
            
            curveProgress = Mathf.Min(1, curveProgress + Time.deltaTime / showDuration);
            
            transform.position = Vector3.Lerp(transform.position, transTarget.position.SetY(0) + cameraOffset + offset, curveProgress) + shakeOffset;
        }

        scrollOffset = transform.position - cameraOffset - shakeOffset;
        
        if(!reached) {
            Block(this,
                GetRestrictions(this) & ~Restrictions.Move
            );
            OnEnable();
        }

        GameCamera.OnStopFollow.Execute();
        
        show = false;
    }

    private Transform target;
    private UnityEngine.Object showOwner;

    /// <summary>
    /// Runs on the given behaviour, so StopAllCoroutines on the camera does not end it. Fires
    /// onDragOver at most once: on the first frame, while the button is held, that the pick under
    /// the pointer is gameObject.
    /// </summary>
    public static void StartDragOverObserving(MonoBehaviour target, GameObject gameObject, EventHandler onDragOver) {
        target.StartCoroutine(DragHandlerRoutine(gameObject, onDragOver));
    }

    private static IEnumerator DragHandlerRoutine(GameObject gameObject, EventHandler onDragOver) {
        while (Input.GetMouseButton(0)) {
            if (gameObject == instance.GetScreenPointObject()) {
                if (onDragOver != null) onDragOver();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Focuses the camera on one object and shows a pointer arrow; any previous show is ended
    /// first. Allow with None lifts no restriction but exempts the target from UI blocking. The
    /// show ends on the next tap anywhere, if clicks are allowed, or when the follow stops;
    /// ClickTarget then restores the earlier zoom.
    /// </summary>
    public void ShowObject(Transform _trans, UnityEngine.Object _owner = null, bool _showVignette = true) {
        if(_owner == null) 
            _owner = this;

        showOwner = _owner;

        GUIManager.Instance.CloseAllWindows(true);

        if(FloatingGUI.GetTarget(_owner) != _trans)
            FloatingGUI.ArrowShow(_owner, _trans, Vector3.up);

        FloatingGUI.SetVisible(_owner, true);

        if (target != null) ClickTarget ();

        target = _trans;

        if (target == null) return;

        zoomBeforeShow = instance.zoom;
        Allow(_owner, Restrictions.None, null, new [] { target.gameObject } );
        OnClick += OnClickAnywhere;
        OnStopFollow += ClickTarget;

        // Follow stops every coroutine on the camera, so the zoom animation must start after it.
        instance.Follow(_trans);
        
        var c = _trans.GetComponent<Collider>();
        if(c != null) {
            // Zoom from the collider footprint: bounds of 4 by 4 give (2.8 + 2.8)·0.05 = 0.28.
            var modZoom = (c.bounds.size.x * .7f + c.bounds.size.z * .7f) * .05f;
            instance.Zoom(modZoom);
        } else {
            instance.Zoom(ZoomLevel.Close);
        }
        
        if(_showVignette)
            GUIVignette.Show(1);
    }

    /// <summary>
    /// The arrow hides on every tap, but the show ends only when clicks are allowed.
    /// </summary>
    private void OnClickAnywhere(Transform _transform) {
        var allowed = (currentRestrictions & Restrictions.Clicks) == 0;
        
        FloatingGUI.SetVisible(showOwner, false);

        if(!allowed) return;
        
        ClickTarget();
    }

    /// <summary>
    /// -1 means there is no zoom to restore.
    /// </summary>
    float zoomBeforeShow = -1;

    /// <summary>
    /// Undoes ShowObject: unsubscribes both end triggers, removes the owner's permission and
    /// restores the saved zoom after 0.15 seconds. It also hides the vignette and arrow. The saved
    /// zoom is copied so the reset to -1 below does not affect the delayed call.
    /// </summary>
    private void ClickTarget() {
        OnStopFollow -= ClickTarget;
        if(showOwner == null) showOwner = this;
        OnClick -= OnClickAnywhere;
        Disallow(showOwner);

        if(zoomBeforeShow >= 0) {
            var value = zoomBeforeShow;
            GUIManager.Instance.CallTimeout(() => {
                instance.Zoom(value);
            }, .15f);
        }
        zoomBeforeShow = -1;
        
        GUIVignette.Hide(1);
        
        FloatingGUI.Hide(showOwner);
        FloatingGUI.SetVisible(showOwner, false);

        target = null;
    }
    #endregion

    /// <summary>
    /// Current shake, added to the position by LateUpdate and by the show routines.
    /// </summary>
    private Vector3 shakeOffset;
    #endregion
    #endregion
}
