using UnityEngine;

// The frame on the ground under the selected building or fence: placed at a centre and sized in
// map cells (x, z). A dynamic highlight follows its map object while it moves (a drag).
public class SelectionHighlight : MonoBehaviour
{
	public static SelectionHighlight instance;

	public bool IsShown { get; private set; }
	public Vector3 Center { get; private set; }
	public Vector2 Size { get; private set; }
	// The map object followed, or null.
	public MapObject Target { get; private set; }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void ShowHighlight(MapObject _mapObject, bool _dynamic)
	{
		if (_mapObject == null)
		{
			Hide();
			return;
		}

		var size = _mapObject.MapSize;
		ShowHighlight(_mapObject.transform.position, new Vector2(size.x, size.z));
		Target = _dynamic ? _mapObject : null;
	}

	public void ShowHighlight(Vector3 _center, Vector2 _size)
	{
		Target = null;
		Place(_center, _size);
		IsShown = true;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		Target = null;
		IsShown = false;
		gameObject.SetActive(false);
	}

	void LateUpdate()
	{
		if (Target == null)
			return;
		Place(Target.transform.position, Size);
	}

	private void Place(Vector3 _center, Vector2 _size)
	{
		Center = _center;
		Size = _size;
		transform.position = _center;
		transform.localScale = new Vector3(_size.x, 1f, _size.y);
	}
}
