using UnityEngine;

// Turns a flat sprite (or a bubble node) to face the camera every frame, the way 2D units and
// buildings stand on the 3D map.
public class Billboard : MonoBehaviour
{
	// Faces away from the camera instead (a mirrored sprite).
	public bool Reverse;

	// Keeps the object upright: only the camera's turn around the vertical axis is copied.
	public bool Vertical;

	private void LateUpdate()
	{
		ApplyBillboardRotation(transform, Camera.main, Reverse, Vertical);
	}

	public static void ApplyBillboardRotation(Transform _transform, Camera _camera, bool _reverse, bool _vertical)
	{
		if (_transform == null || _camera == null) return;

		Quaternion rotation = _camera.transform.rotation;
		if (_vertical) rotation = Quaternion.Euler(new Vector3(0f, rotation.eulerAngles.y, 0f));
		if (_reverse) rotation = rotation * Quaternion.Euler(new Vector3(0f, 180f, 0f));
		_transform.rotation = rotation;
	}
}
