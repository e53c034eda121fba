/*
 * Base for tutorial stages that act rather than wait. It can filter UI raycasts so that only one
 * chosen object, or nothing, receives clicks. UIBlock and UIUnblock must be paired, because the
 * filter stays attached to the static GameCamera.OnClickUI event until it is unblocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Tutorial
{

    public abstract class TutorialAction : TutorialStage {

        /// <summary>
        /// Guards against attaching UIBlocker twice, and against detaching it when it is not
        /// attached.
        /// </summary>
        private bool isBlocked;

        private GameObject UIBlockException;

        protected void UIBlock(GameObject _allowed = null)
        {
            UIBlockException = _allowed;
            if (isBlocked)
                return;
            GameCamera.OnClickUI += UIBlocker;
            isBlocked = true;
        }

        protected void UIUnblock()
        {
            if (!isBlocked)
                return;

            GameCamera.OnClickUI -= UIBlocker;
            isBlocked = false;
        }

        private void UIBlocker(List<RaycastResult> _raycastResults, PointerEventData _data)  {
            if (UIBlockException == null)
                _raycastResults.Clear();
            else {
                // Walks backwards so that RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = _raycastResults.Count - 1; i >= 0; i--) {
                    if (_raycastResults[i].gameObject != UIBlockException)
                        _raycastResults.RemoveAt(i);
                }
            }
        }

        public override int GetCost() {
            return 0;
        }
    }
}
