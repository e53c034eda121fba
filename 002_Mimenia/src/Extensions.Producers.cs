using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

// Where an item comes from on the current player's map, for the "show me where to get it"
// buttons of quests and windows. Kept apart from the general helpers because it needs the
// entity, clicker and dropper databases.
public static partial class Extensions
{
	[Flags]
	public enum ProducerType
	{
		// A placed building that has the item's recipe or drops it.
		Entity = 1,
		// A clicker on the map (entity or prefab clicker) whose group yields the item.
		Clicker = 2,
		NPC = 4,
		// The area a prefab clicker group that yields the item spawns in.
		SpawnZone = 8,
		Everything = Entity | Clicker | NPC | SpawnZone,
	}

	public class Producer
	{
		public GameObject Object;
		public ProducerType Type;

		public Producer(GameObject _object, ProducerType _type)
		{
			Object = _object;
			Type = _type;
		}
	}

	public static List<Producer> GetProducers(this Item _item, ProducerType _types)
	{
		return GetProducers(_item != null ? _item.Data : null, _types);
	}

	// Buildings first, then clickers, then spawn zones. No NPC is known to yield an item, so the
	// NPC kind finds nothing.
	public static List<Producer> GetProducers(this ItemData _item, ProducerType _types)
	{
		var result = new List<Producer>();
		if (_item == null) return result;

		if ((_types & ProducerType.Entity) != 0 && Player.Current != null && Player.Current.Entities != null)
		{
			List<EntityData> datas = GetProducerTypes(_item);
			foreach (EntityBase entity in Player.Current.Entities.GetEntities())
			{
				// A building still under construction does not produce.
				if (entity == null || entity is EntityBuilder || !datas.Contains(entity.EntityData)) continue;
				GameObject view = entity.ViewGameObject;
				if (view != null) result.Add(new Producer(view, ProducerType.Entity));
			}
		}

		ClickerManager clickers = ClickerManager.Instance;
		if (clickers == null) return result;

		if ((_types & ProducerType.Clicker) != 0)
		{
			foreach (GameObject clicker in clickers.GetGroupEntities(_item, true))
				if (clicker != null) result.Add(new Producer(clicker, ProducerType.Clicker));
		}

		if ((_types & ProducerType.SpawnZone) != 0)
		{
			foreach (int group in clickers.GetProducer(_item.id))
			{
				var areas = clickers.GetSpawner(group);
				if (areas == null) continue;
				foreach (var area in areas)
				{
					// Only an area that is a scene object can be shown.
					Component zone = (object)area as Component;
					if (zone != null) result.Add(new Producer(zone.gameObject, ProducerType.SpawnZone));
				}
			}
		}
		return result;
	}

	public static List<EntityData> GetProducerTypes(this Item _item)
	{
		return GetProducerTypes(_item != null ? _item.Data : null);
	}

	// The entity kinds that make the item: buildings with its recipe, then those that drop it.
	public static List<EntityData> GetProducerTypes(this ItemData _item)
	{
		var result = new List<EntityData>();
		if (_item == null) return result;
		if (EntityDatabase.instance != null)
		{
			List<EntityData> builders = EntityDatabase.instance.GetProducers(_item.id);
			if (builders != null)
				foreach (EntityData data in builders)
					if (data != null && !result.Contains(data)) result.Add(data);
		}
		EntityData[] droppers = ToolsDropper.GetDroppers(_item);
		if (droppers != null)
			foreach (EntityData data in droppers)
				if (data != null && !result.Contains(data)) result.Add(data);
		return result;
	}
}
