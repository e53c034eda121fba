/*
 * MonoBehaviour base class whose Start and Update do nothing.
 */
using UnityEngine;

public class MonoBase : MonoBehaviour 
{
	

	void Start () {
	
	}
	

	void Update () {
	
	}
}
