/*
 * UI component that exposes the Image used for a dropped resource.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI {
    public class DropResource : MonoBehaviour {
        public Image image;
    }
}
