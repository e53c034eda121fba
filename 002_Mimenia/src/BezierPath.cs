using UnityEngine;

// A route laid out in the scene as child transforms; iTween runs a curve through the nodes and
// the indexer gives a node's world position.
public class BezierPath : MonoBehaviour
{
	public Transform[] nodes = new Transform[0];

	public int count
	{
		get { return nodes != null ? nodes.Length : 0; }
	}

	public Vector3 this[int _index]
	{
		get { return nodes[_index].position; }
	}

	private void OnDrawGizmos()
	{
		for (int i = 1; i < count; i++)
		{
			if (nodes[i] != null && nodes[i - 1] != null)
				Gizmos.DrawLine(nodes[i - 1].position, nodes[i].position);
		}
	}
}
