/*
 * On Awake, which also runs in the editor, sets the attached Camera to orthographic transparency
 * sorting with no depth texture.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class FakeOrthoCamera : MonoBehaviour {
	
	void Awake() {
		Camera cam = GetComponent<Camera>();
		if(cam != null) {
			cam.transparencySortMode = TransparencySortMode.Orthographic;
			cam.depthTextureMode = DepthTextureMode.None;
		}
		
		// remove itself when playing
		if(Application.isPlaying) {
            // Removes only this component; the camera settings applied above remain.
            Destroy(this);
        }
	}

}
