/*
 * Base for draggable road flags. While enabled it hooks the camera's drag events, handing each
 * drag to the subclass and clearing the stored mouse position when a drag ends, which subclasses
 * read as having no anchor yet.
 */
using Mimenia.SDK.Buildings;
using Mimenia.SDK.Road;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    public abstract class RoadFlagBase : MonoBehaviour
    {
        protected Vector3 lastMousePosition;
        public Vector3 defaultPosition;

        protected abstract void Drag(ref Transform _draggedObject);
        public abstract void MoveToDefault();

        /// <summary>
        /// Subscribes only if the camera exists at that moment.
        /// </summary>
        public void OnEnable()
        {
            if (GameCamera.instance != null)
            {
                GameCamera.instance.onTryObjectDrag += Drag;
                GameCamera.instance.onDragEnd += EndDrag;
            }
        }
        public void OnDisable()
        {
            if (GameCamera.instance != null)
            {
                GameCamera.instance.onTryObjectDrag -= Drag;
                GameCamera.instance.onDragEnd -= EndDrag;
            }
        }
        private void EndDrag()
        {
            lastMousePosition = Vector3.zero;
        }

    }

}
