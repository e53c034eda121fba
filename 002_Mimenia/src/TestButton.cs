/*
 * Hides its own game object on wake, so it starts inactive.
 */
using UnityEngine;

public class TestButton : MonoBehaviour
{
	public TestButton()
	{
	}

	public void Awake()
	{
		base.gameObject.SetActive(false);
	}
}
