/*
 * Spins the object about its local Z axis at RotationSpeed degrees per second, but only while it
 * is enabled.
 */
using UnityEngine;
using System.Collections;

public class Rotator : MonoBehaviour
{
	public float	RotationSpeed	= 15.0f;

	// -------------------------------------------------------------------------
	void OnEnable ()
	{
		StartCoroutine("rotation");
	}

	void OnDisable ()
	{
		// The name must match the one used in StartCoroutine.
		StopCoroutine("rotation");
	}


	IEnumerator rotation()
	{
		Transform trans	= GetComponent<Transform>();

		while (true)
		{
			trans.Rotate(0,0,RotationSpeed * Time.deltaTime);
			yield return null;
		}
	}
}
