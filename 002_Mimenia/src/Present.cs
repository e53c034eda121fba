using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

// A reward box: it opens with its animation, and a tap on it takes the reward.
public class Present : MonoBehaviour, IPointerClickHandler
{
	public event Action OnTakeReward;

	public Animator animator;
	public float OpenTime = 0.5f;

	public bool IsOpened { get; private set; }

	public IEnumerator OpenUp()
	{
		IsOpened = true;
		if (animator != null)
			animator.CrossFade("open", 0);
		yield return new WaitForSeconds(OpenTime);
	}

	public void OnPointerClick(PointerEventData _eventData)
	{
		var handler = OnTakeReward;
		if (handler != null)
			handler();
	}
}
