/*
 * Declares the camera's tuning values and the state shared by its scroll, zoom, drag and
 * long-press logic, including the static instance, zoom bounds and levels, scroll and camera
 * offsets and the press flags.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

using Input = Mimenia.SDK.Input;

public partial class GameCamera : MonoBehaviour {

    /// <summary>
    /// Seconds a long press takes; the LongPressRoutine countdown starts at 1 and is clamped to
    /// this.
    /// </summary>
    const float longPressDuration = 1f;

    public static GameCamera instance;

    #region COMMON
    [Serializable]
    public class ZoomInfo
    {
        public float Value;
        [Tooltip("Если выставлен, то параметр будет использоваться при нахождении ближайшего уровня зума для привязки.")]
        public bool UseForSnapping = true;
    }

    #region PRIVATE

    /// <summary>
    /// Perspective distances along forward for zoom 0 and 1; both are negative, so the camera sits
    /// behind the ground point.
    /// </summary>
    [Header("Zoom")]
    [SerializeField] float minZoom = -80;
    [SerializeField] float maxZoom = -270;

    [HideInInspector]
    [RangeAttribute(0f, 1f)]
    public ZoomInfo[] ZoomLevels;

    #region COMMON

    static Camera cameraActive;

    #endregion

    

    /// <summary>
    /// предыдущий уровень зума
    /// </summary>
    float zoomPrev;

    #endregion

    #region PUBLIC
    
    public ZoomLevel DefaultZoomLevel = ZoomLevel.Normal;

    public float ZoomSpeed = 2;
    
    #endregion

    #endregion

    #region CAMERAS SYNCRONIZATION

    [SerializeField] [Header("Audio")] Transform audioListener;

    #endregion

    #region SCROLLING

    #region PRIVATE
    Vector3 scrollMod;
    #endregion

    #region PROTECTED
    Vector3 cameraOffset;
    Vector3 scrollOffset;
    #endregion

    #endregion

    #region TOUCH-INTERACT LOGIC

    Vector3 dragOrigin;
    Vector3 dragStartScreenPoint;

    #endregion

    #region COMMON

    [HideInInspector, SerializeField]
    Vector3 startingPosition;
   
    #region BORDERS

    #region PRIVATE
    [Header("Borders")]
    [SerializeField] Vector2 hardBorder = new Vector2(50, 50);
    [SerializeField] Vector2 borderMod = new Vector2(-15, -15);
    /// <summary>
    /// Set by RefreshCameraConstraints from the grid; ClampScroll keeps scrollOffset around them.
    /// </summary>
    Vector3 ccCenter = Vector3.zero;
    float ccWidth = 50;
    float ccDepth = 50;
    #endregion

    #endregion

    [Header("Quality")]
    public int TargetFPS = 40;

    [SerializeField] float quality = 0.75f;

    #endregion

    /// <summary>
    /// Set by a completed long press to end ScrollDragRoutine.
    /// </summary>
    bool scrollDragFailed;

    /// <summary>
    /// True while a release would still count as a tap.
    /// </summary>
    bool chargingClick;
}
