using System;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// Sorts direct children by distance to Point in the editor whenever a value changes, closest child
/// first in sibling order.
/// </summary>
public class SortByDistance : MonoBehaviour
{
	[VectorPositioner]
	public Vector3 Point;
	private void OnValidate()
	{
		var tmp = new List<Transform>(transform.childCount);
		foreach (Transform t in transform)
		{
			tmp.Add(t);
		}

		tmp.Sort((Transform l, Transform r) =>
				 {
					 var lv = (l.position - Point).sqrMagnitude;
					 var rv = (r.position - Point).sqrMagnitude;
					 if (lv > rv) return 1;
					 if (lv < rv) return -1;
					 return 0;
				 }
		);

		// Setting indices from the end leaves the low indices set last, so the final order matches
		// the sorted list.
		for (var i = tmp.Count - 1; i >= 0; i--)
		{
			tmp[i].SetSiblingIndex(i);
		}
	}
}

public class ScrollingUVs : MonoBehaviour
{
	public int materialIndex;
			
	/*
	 * Texture scroll speed.
	 */
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	
	/*
	 * Texture name.
	 */
	public string textureName = "_MainTex";	

	Vector2 uvOffset = Vector2.zero;
	
	private Renderer renderer;

	void Awake()
	{
		renderer = GetComponent<Renderer>();
	}

	/*
	 * Update the offset of texture.
	 */
	void OnBecameVisible() 
	{
		// Stopping first keeps repeated visibility events from stacking a second scroll loop.
		StopCoroutine("UpdateRoutine");
		StartCoroutine("UpdateRoutine");
	}

	void OnBecameInvisible() 
	{
		StopCoroutine("UpdateRoutine");
	}

	System.Collections.IEnumerator UpdateRoutine() 
	{
		while(true) 
		{
			yield return new WaitForEndOfFrame();
			
			/*
			 * Offset is changing everytime user
			 * can see the object.
			 */
			uvOffset += ( uvAnimationRate * Time.deltaTime );

			/*
			 * If the offset is bigger than 1 it is
			 * shifted back by 2.
			 */
			if (uvOffset.x > 1) uvOffset.x -= 2;
			// Each axis stays in the range -1..1, a whole texture period either way, to keep float
			// precision from drifting.
			if (uvOffset.y > 1) uvOffset.y -= 2;
			
			/*
			 * Set the offset to the material.
			 */
			renderer.materials[materialIndex].SetTextureOffset( textureName, uvOffset );
		}
	}
}
