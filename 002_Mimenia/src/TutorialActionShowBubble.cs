/*
 * Shows a timed bubble above the owning tutorial's targets, either a standard icon bubble or an
 * instance of a custom bubble, and completes without waiting for it. Entity targets are visited
 * before UI targets. With FirstTargetOnly, a UI target gets a bubble only when no entity target
 * has a view object. With no targets, no bubble is shown.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionShowBubble : TutorialAction
{
	public const string Name = "Visual/Bubble";
	
	[Tooltip("Иконка для показа стандартного иконного пузырька")]
	public Sprite Icon;

	[Header("Нестандартный пузырек. Icon игнорируются когда он указан")]
	public Bubble CustomBubble;

	[Tooltip("Если не проставлена - иконки появяться над всеми указанными целями")]
	public bool FirstTargetOnly = true;

	[Tooltip("Время жизни пузырька")]
	public float Time = 5f;

	protected override void Begin()
	{
		foreach (var ent in Owner.Targets)
		{
			if (ent == null || ent.ViewObject == null)
			{
				continue;
			}
			ApplyBubble(ent.ViewObjectTransform);
			if (FirstTargetOnly)
			{
				Complete();
				return;
			}
		}

		foreach (var ui in Owner.UITargets)
		{
			ApplyBubble(ui.transform);
			if (FirstTargetOnly)
			{
				Complete();
				return;
			}
		}
		Complete();
	}

	private void ApplyBubble(Transform target)
	{
		if (CustomBubble == null)
		{
			Bubbles.ShowIcon(Bubbles.GetBubbleNode(target), Icon, Time);    
		}
		else
		{
			BubbleGroup cb = Bubbles.ShowCustom(Bubbles.GetBubbleNode(target),Bubbles.BPrefab(CustomBubble.gameObject));  
			// The custom bubble is destroyed after Time seconds, 5 by default.
			UnityEngine.Object.Destroy(cb.gameObject,Time);
		}
		
	}
}
