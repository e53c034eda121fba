/*
 * Holds a group of bubbles and scales itself with the camera zoom, listening to GameCamera.OnZoom
 * only while enabled; Hide hands the group to Bubbles.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleGroup : MonoBehaviour
{
	public Bubble[] bubbles;

	Transform trans;

	public void Hide(float _time=0)
	{
		Bubbles.Hide (this, _time);
	}

	void OnEnable()
	{
		GameCamera.OnZoom += UpdateScale;
	}
	void OnDisable()
	{
		GameCamera.OnZoom -= UpdateScale;
	}

	void Awake()
	{
		trans = GetComponent<Transform> ();
	}

	public List<T> GetBubbles<T>() where T : Bubble
	{
		List<T> list = new List<T> ();
		// Walks the array backwards, so matching bubbles come out in reverse order.
		for (int i = bubbles.Length - 1; i >= 0; i--)
		{
			T bubble = bubbles [i] as T;
			if (bubble != null)
				list.Add (bubble);
		}
		return list;
	}

	void Start()
	{
		UpdateScale (GameCamera.instance.zoom);
	}

	void UpdateScale(float _zoom)
	{
		// A zoom of zero or below gives scale 0.8, and a zoom of 1 gives 2.0.
		_zoom = 0.8f + 1.2f * Mathf.Max (0, _zoom);
		trans.localScale = new Vector3 (_zoom, _zoom, _zoom);
	}
}
