/*
 * Saves and restores which zones were opened: only zones unlocked beyond their default are written
 * as ids under "o", and nothing is written when there are none. Loading resets each zone to its
 * default, reopens each listed id that has a zone, then reapplies all states once.
 */
using Mimenia.SDK;
using JetBrains.Annotations;

public class AreaSavedata : PlayerStored
{
	public const string NameShort = "zn";
	public const string NameFull = "Zones";

	public override void Deserialize(JsonObject _data)
	{
		foreach (var area in AreaManager.instance.Areas) area.Set(area.UnlockedByDefault, false);

		var opened = _data.Get<JsonArray>("o");
		if (opened != null)
		{
			for (var i = opened.Count - 1; i >= 0; i--)
			{
				var area = AreaManager.instance[opened[i].Cast(-1)];
				if (area != null) area.Set(true, false);
			}
		}

		AreaManager.instance.Apply();
	}

	public override JsonObject Serialize()
    {
		var opened = new JsonArray();
        foreach (var area in AreaManager.instance.Areas)
        {
			if (area.Unlocked && !area.UnlockedByDefault) opened.Add(area.Index);
		}
		if (opened.Count == 0) return null;
		var result = new JsonObject();
		result["o"] = opened;
		return result;
	}
}
