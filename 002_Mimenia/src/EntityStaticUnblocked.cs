/*
 * Static entity that registers as clickable inside a found area and shows the area's level as
 * floating text when tapped while the player is below it and the area is locked.
 */
#region using

using Mimenia.SDK.Entities;
using UnityEngine;

#endregion

public class EntityStaticUnblocked : EntityStatic
{
	protected override void Init()
	{
		base.Init();
		if (Map != null)
		{
			Area area = AreaManager.FindArea(ViewObjectPosition);
			if (area == null)
			{
				return;
			}
			Map.IsClickableSet(this, true);
			Map.OnSelectFirst += (_b) =>
			{
				// && binds tighter than ||, so a false tap flag shows the text too.
				if (Player.level < area.Level && !area.Unlocked || !_b)
				{
					SoaringText.instance.Init((int) area.Level, 1f);
					return true;
				}
				return false;
			};
		}
	}
}
