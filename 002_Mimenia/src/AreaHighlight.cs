using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

// The outline of the selected area of the map: the grid cells of the area are shown while it is
// selected (Area.ToggleHighlight) and hidden again when it is deselected.
public class AreaHighlight : MonoBehaviour
{
	public static AreaHighlight instance;

	public bool IsShown { get; private set; }
	// The highlighted cells; empty while hidden.
	public readonly List<GridNode> Nodes = new List<GridNode>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void ShowHighlight(List<GridNode> _nodes)
	{
		Nodes.Clear();
		if (_nodes != null)
			Nodes.AddRange(_nodes);

		if (Nodes.Count == 0)
		{
			HideHighlight();
			return;
		}

		// The frame covers the cells' bounds on the ground.
		var min = (Vector3)Nodes[0].position;
		var max = min;
		foreach (var node in Nodes)
		{
			var position = (Vector3)node.position;
			min = new Vector3(Mathf.Min(min.x, position.x), 0f, Mathf.Min(min.z, position.z));
			max = new Vector3(Mathf.Max(max.x, position.x), 0f, Mathf.Max(max.z, position.z));
		}
		transform.position = new Vector3((min.x + max.x) * 0.5f, 0f, (min.z + max.z) * 0.5f);
		transform.localScale = new Vector3(max.x - min.x + 1f, 1f, max.z - min.z + 1f);

		IsShown = true;
		gameObject.SetActive(true);
	}

	public void HideHighlight()
	{
		Nodes.Clear();
		IsShown = false;
		gameObject.SetActive(false);
	}
}
