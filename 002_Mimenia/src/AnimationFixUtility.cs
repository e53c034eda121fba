/*
 * An empty Unity component with no behaviour of its own.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AnimationFixUtility : MonoBehaviour
{
	public AnimationFixUtility()
	{
	}
}
