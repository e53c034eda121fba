/*
 * Base component for bubbles, with a virtual SetRotation hook that does nothing here.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
	public virtual void SetRotation(float _angleDegrees)
	{

	}
}
