/*
 * Copies its Draggable flag onto the MapObject on the same object at Start, then removes itself
 * either way.
 */
using UnityEngine;

public class MapObjectSettings : MonoBehaviour
{
    private MapObject target;
    public bool Draggable = true;

    void Start()
	{
		target = GetComponent<MapObject>();
		if (target == null)
		{
            Debug.LogError("MapObject not found. Too bad");
			Destroy(this);
			return;
		}
        target.Draggable = Draggable;
        Destroy(this);
	}
}
