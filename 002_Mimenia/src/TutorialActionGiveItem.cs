/*
 * Adds or removes the configured Items for the current player and then completes at once. The
 * object passed along with the change is the first usable target's view object, or else the first
 * non-null UI target.
 */
using System;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class TutorialActionGiveItem : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Player/Items";

	[Tooltip("Если истина - предметы добавятся игроку. Ложь - отнимутся")]
	public bool AddMode = true;

	[Tooltip("Предметы. Игнорируются любые ограничения или нехватка")]
	public Item[] Items = new Item[1];


	protected override void Begin()
	{
		GameObject go = null;
		foreach(EntityBase e in Owner.Targets)
		{
			if(e != null && e.ViewObject != null)
			{
				go = e.ViewGameObject;
				break;
			}
		}

		if(go == null)
		{
			foreach(GameObject g in Owner.UITargets)
			{
				if(g!= null)
				{
					go = g;
					break;
				}
			}
		}
		if(AddMode)
		{
			Player.Current.Items.AddItems(Items, go, StatisticTag.QUEST_TRANING, ProcessMethod.NoCheck, DisplayType.Normal);
		}
		else
		{
			// In remove mode each count is clamped to what the player owns, so asking for 5 of an
			// item held 3 times removes 3.
			Item[] i = new Item[Items.Length];
			for(int o = i.Length - 1; o >= 0; o--)
			{
				i[o] = new Item(Items[o].id, Mathf.Min(Items[o].Count, Player.Current.Items.ItemCount(Items[o].id)));
			}
			Player.Current.Items.RemoveItems(i, go, StatisticTag.QUEST_TRANING);
		}
		Complete();
	}
}
