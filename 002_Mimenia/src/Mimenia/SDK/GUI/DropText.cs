/*
 * Shows floating text labels pinned to a GameObject and reuses them through a static stack shared
 * by all instances. Instantiate pops a pooled label or creates one from the prefab. Initialize
 * sets the text and the anchor, and Destroy hides the label and pushes it back onto the stack. An
 * anchor on layer 5 gets a fixed local offset once; any other anchor is followed every LateUpdate
 * by projecting its world position to the screen.
 */
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.GUI {

    public class DropText : MonoBehaviour {

        private const float RANDOM_OFFSET = 20f;

        [SerializeField]
        private Text dropText;

        private GameObject anchorGameObject;
        private Vector3 randomOffset;

        private static Stack<DropText> dropTextPool;

        public static DropText Instantiate(DropText dropTextPrefab) {
            // Unity's overloaded null check treats a pooled label whose object was destroyed as
            // null, so such entries are dropped until a live one or an empty pool is reached.
            while(dropTextPool != null && dropTextPool.Count > 0) {
                var pooled = dropTextPool.Pop();
                if(pooled != null) {
                    return pooled;
                }
            }
            return UnityEngine.Object.Instantiate<DropText>(dropTextPrefab);
        }

        public void Initialize(string text, GameObject go) {
            if(go != null) { 
                dropText.text = text;
                dropText.gameObject.SetActive(true);

                anchorGameObject = go;
                // Each axis gets a value between -20 and 20, which spreads labels that share one
                // anchor.
                randomOffset = new Vector3(Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET),
                    Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), 0f);

                if (anchorGameObject.layer == 5) {
                    transform.localPosition = randomOffset;
                }
            }
            else {
                Destroy();
            }
        }

        public void Destroy() {
            if (dropTextPool == null) {
                dropTextPool = new Stack<DropText>();
            }
            // Only the Text child is hidden, and Initialize turns it back on when the label is
            // reused.
            dropText.gameObject.SetActive(false);
            dropTextPool.Push(this);
        }

        private void LateUpdate() {
            if(anchorGameObject != null && anchorGameObject.layer != 5) {
                transform.position = randomOffset + Camera.main.WorldToScreenPoint(anchorGameObject.transform.position);
            }
        }

    }

}
