/*
 * Hands out random item drops when the player collects from houses, garbage, farms and factories
 * or clicks clickers, and works out which sources can drop each item. ToolsDropper owns one
 * DropSettings table per source. In the editor, OnEnable syncs each table's keys with the entity
 * database and clicker manager and caches per-item source info; in play mode it hooks static event
 * handlers that route each event to a Drop overload. DropSettings maps a key to a DropSetting and
 * combines it with its default list according to the default list's mode. Roll chances are
 * percentages compared with Random.value * 100, while derived KeyInfo chances are fractions from 0
 * to 1.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;
using Item = Mimenia.SDK.Items.Item;
using ProcessMethod = Mimenia.SDK.Items.ProcessMethod;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class ToolsDropper : MonoBehaviour
{
	private static ToolsDropper _instance;

	/// <summary>
	/// Falls back to a scene search when nothing is assigned; the event handlers read every table
	/// through this property at call time, not through the object that subscribed.
	/// </summary>
	public static ToolsDropper Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<ToolsDropper>();
			}
			return _instance;
		}
		set
		{
			_instance = value;
		}
	}

	/// <summary>
	/// Static, so the static event handlers are added once even if the dropper is enabled again or
	/// replaced by another instance.
	/// </summary>
	private static bool subscribed = false;
	[Tooltip("Выпадение предметов при клике на дома")]
	[SerializeField]
	private DropSettings HouseDrops = new DropSettings();
	[Tooltip("Выпадение предметов при сборе мусора")]
	[SerializeField]
	private DropSettings GarbageDrops = new DropSettings();
	[Tooltip("Выпадение предметов при сборе c ферм")]
	[SerializeField]
	private DropSettings FarmDrops = new DropSettings();
	[Tooltip("Выпадение предметов при сборе c бизнесов")]
	[SerializeField]
	private DropSettings FactoryDrops = new DropSettings();

	/// <summary>
	/// Compared with used storage over storage size: 45 items in a size-50 storage is 0.9, which
	/// passes 1 but not 0.8. A negative value turns the check off.
	/// </summary>
	[Tooltip("Процент заполненности склада, после которого кликеры перестают давать предметы.")]
	[Range(-1, 1)]
	public float ClickerStorageRate = 1;

	[Tooltip("Количество выпадаемого с кликера опыта")]
	public int ClickerExperienceGain = 1;
	[Tooltip("Получения предметов при клике на кликеры.")]
	[SerializeField]
	private DropSettings ClickerDrops = new DropSettings();

	/// <summary>
	/// This order sets the order of the KeyInfo entries that FindKeys returns.
	/// </summary>
	private DropSettings[] All
	{
		get
		{
			return new DropSettings[]
			{
				HouseDrops,
				GarbageDrops,
				FactoryDrops,
				FarmDrops,
				ClickerDrops
			};
		}
	}
	/// <summary>
	/// Indexed by item id. CacheData fills it only outside play mode, so in play mode the
	/// serialized values are only read.
	/// </summary>
	[SerializeField]
	private ItemKeys[] item2Keys = new ItemKeys[] { };

	/// <summary>
	/// Syncs table keys with the current sources: entity names for houses, collectables, farms and
	/// factories, and for clickers a group index, or "index_postfix" for each clicker with a
	/// postfix. Does nothing if either database is missing; without a clicker manager the four
	/// entity tables are still updated.
	/// </summary>
	private void InitDrop()
	{
		if (EntityDatabase.instance == null || ItemDatabase.instance == null)
			return;

		var entries = EntityDatabase.instance.GetByCategory(EntityCategory.House);
		HouseDrops.Init(ToStrings(entries));

		entries = EntityDatabase.instance.GetByBehaviour<EntityCollectable>();
		GarbageDrops.Init(ToStrings(entries));

		entries = EntityDatabase.instance.GetByCategory(EntityCategory.Farm);
		FarmDrops.Init(ToStrings(entries));

		entries = EntityDatabase.instance.GetByCategory(EntityCategory.Factory);
		FactoryDrops.Init(ToStrings(entries));

		if (ClickerManager.Instance == null)
		{
			Debug.LogWarning("Clicker manager is not assigned!");
			return;
		}
		var itemGroups = new List<string>((ClickerManager.Instance.groups.Count + ClickerManager.Instance.temps.Count) * 3);
		var itemGroupNames = new List<string>(itemGroups.Capacity);

		foreach (ClickerManager.EntityGroup _g in ClickerManager.Instance.groups)
		{
			itemGroups.Add(_g.Index.ToString());
			itemGroupNames.Add(_g.Name);
		}
		foreach (ClickerManager.PrefabGroup _g in ClickerManager.Instance.temps)
		{
			itemGroups.Add(_g.Index.ToString());
			itemGroupNames.Add(_g.Name);
			foreach (ClickerManager.ClickerObjectInfo _c in _g.Clickers)
			{
				if (string.IsNullOrEmpty(_c.Postfix))
					continue;
				// A group with index 4 and postfix "gold" gives key "4_gold" and display name
				// "<group name>: gold".
				itemGroups.Add(_g.Index + "_" + _c.Postfix);
				itemGroupNames.Add(_g.Name + ": " + _c.Postfix);
			}
		}
		ClickerDrops.Init(itemGroups
			, itemGroupNames
		);

		// Second pass: a clicker whose object is an ItemData gets that item added to its key's
		// list with weight 1, unless the item is already there. The entry then stops using
		// defaults so its own list is rolled.
		foreach (ClickerManager.PrefabGroup _g in ClickerManager.Instance.temps)
		{
			foreach (ClickerManager.ClickerObjectInfo _c in _g.Clickers)
			{
				if (_c.ObjectMode != ClickerManager.ClickerObjectInfo.Mode.Item || !(_c.Object is ItemData))
					continue;


				// Must build the key exactly as the first pass did, or no entry matches.
				var key = string.IsNullOrEmpty(_c.Postfix) ? _g.Index.ToString() : _g.Index + "_" + _c.Postfix;

				foreach (var _drop in ClickerDrops.DropChance)
				{
					if (_drop.Key != key)
						continue;

					{
						var contains = false;
						foreach (var _item in _drop.Items)
						{
							if (_item.Item.Data != (ItemData)_c.Object)
								continue;
							contains = true;
							break;
						}

						if (contains)
							continue;

						// Items is an array, so a new array with the appended item replaces it.
						var newSetting = new List<DropSetting.ItemDropSetting>(_drop.Items);
						newSetting.Add(new DropSetting.ItemDropSetting()
						{
							Chance = 1,
							Item = new Item((ItemData)_c.Object, 1)
						});
						_drop.Items = newSetting.ToArray();
						_drop.UseDefaults = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only factory and farm categories are handled; other categories change nothing. The entry for
	/// entityName, created if absent, is replaced by a single item with weight 1. CustomChance is
	/// set before Init, so the entry keeps its own Chance (100 for a new one) and Init rebuilds the
	/// running totals GetRandomItem needs.
	/// </summary>
	public void ForceAddDrop(EntityCategory category, string entityName, Item drop)
	{
		DropSettings settings = null;
		switch (category)
		{
			case EntityCategory.Factory:
				settings = FactoryDrops;
				break;
			case EntityCategory.Farm:
				settings = FarmDrops;
				break;
		}

		if (settings != null)
		{
			var ds = settings.DropChance.Find(_x => _x.Key == entityName);
			if (ds == null)
			{
				ds = new DropSetting(entityName);
				settings.DropChance.Add(ds);
			}
			ds.UseDefaults = false;
			ds.CustomChance = true;
			ds.Items = new[] { new DropSetting.ItemDropSetting() { Item = drop } };
			ds.Init(settings.DropChanceDefault.Chance);
		}
	}

	/// <summary>
	/// Collectables use the garbage table with Discard. Producers pick a table by category, and any
	/// category other than house, factory or farm drops nothing.
	/// </summary>
	private void Subscribe()
	{
		EntityCollectable.OnCollect += (_collectable, _b) => Drop(_collectable, Instance.GarbageDrops, _b, method: ProcessMethod.Discard);
		EntityProducer.OnCollect += _collectable =>
		{
			DropSettings settings;
			switch (_collectable.EntityData.Category)
			{
				case EntityCategory.House:
					settings = Instance.HouseDrops;
					break;
				case EntityCategory.Factory:
					settings = Instance.FactoryDrops;
					break;
				case EntityCategory.Farm:
					settings = Instance.FarmDrops;
					break;
				default:
					settings = null;
					break;
			}

			if (settings != null)
				Drop(_collectable, settings);
		};

		ClickerManager.OnClicked += (_group, _element, _go) =>
		{
			// Experience below is granted whether or not this storage check passes or the group is
			// null.
			if (Instance.ClickerStorageRate < 0 || (float)Player.Current.Items.totalCount() / Player.Current.Items.Size <= Instance.ClickerStorageRate)
			{
				if (_group != null)
				{
					var key = _group.Index.ToString();
					var info = _element as ClickerManager.ClickerObjectInfo;
					if (info != null && !string.IsNullOrEmpty(info.Postfix))
					{
						key = key + "_" + info.Postfix;
					}
					Mimenia.SDK.Plugins.StatisticTag pTag = Mimenia.SDK.Plugins.StatisticTag.CLICKER;
					Drop(Player.Current, Instance.ClickerDrops, key, _go, pTag, noStorageDialogue: true, method: ProcessMethod.Discard);
				}
			}

			Player.Current.Items.AddItem(Player.Current.Items.Experience.id, Instance.ClickerExperienceGain, _go, StatisticTag.CLICKER_EXPERIENCE, ProcessMethod.Forced, global::Mimenia.SDK.Items.DisplayType.Normal);
			return true;
		};
	}

	/// <summary>
	/// The array index is the item id. An item is listed when its cached TotalChance is positive
	/// and it has at least one producer of any type.
	/// </summary>
	public List<int> GetAllItems()
	{
		List<int> allitems = new List<int>();
		for (int i = 0; i < item2Keys.Length; i++)
		{
			if (item2Keys[i].TotalChance > 0 && ItemDatabase.instance[i].GetProducers(Extensions.ProducerType.Everything).Count > 0)
			{
				allitems.Add(i);
			}
		}
		return allitems;
	}
	public static List<int> GetAllDropItems()
	{
		return Instance.GetAllItems();
	}

	/// <summary>
	/// Lists every item a plain group-index key could drop, without rolling: the entry's own list,
	/// or the default list when it uses defaults. Returns null for an unknown key; postfixed keys
	/// are not reached.
	/// </summary>
	public static global::Mimenia.SDK.Items.Item[] GetAllDropItems(int _index)
	{
		return Instance.ClickerDrops.GetAllItem(_index.ToString());
	}
	
	/// <summary>
	/// Uses the cache when the id is in its range, otherwise resolves sources directly. A null item
	/// from the database yields an empty result.
	/// </summary>
	[NotNull]
	public static ItemKeys GetDropperInfo(int _itemId)
	{
		if (Instance == null) return new ItemKeys();
		if (Instance.item2Keys.IsInRange(_itemId))
			return Instance.item2Keys[_itemId];

		return new ItemKeys(Instance.FindKeys(ItemDatabase.instance[_itemId]).ToArray());
	}

	public static string[] GetDropperKeys(ItemData _item)
	{
		return GetDropperInfo(_item != null ? _item.id : -1).Keys;
	}

	public static EntityData[] GetDroppers(ItemData _item)
	{
		return GetDropperInfo(_item != null ? _item.id : -1).Entities;
	}

	/// <summary>
	/// One source that can drop an item: its key, the entity with that name, and the derived
	/// per-roll chance as a fraction.
	/// </summary>
	[Serializable]
	public class KeyInfo
	{
		public string Key;
		public EntityData Entity;
		public float Chance;

		public KeyInfo(string _key, EntityData _entiy, float _chance)
		{
			Key = _key;
			Entity = _entiy;
			Chance = _chance;
		}

		public KeyInfo(string _key, float _chance)
		{
			Key = _key;
			Entity = EntityDatabase.instance[Key];
			Chance = _chance;
		}
	}

	/// <summary>
	/// Keys has one entry per KeyInfo in order, while Entities holds only keys that resolve to an
	/// entity, so the two arrays can differ in length and position.
	/// </summary>
	[Serializable]
	public class ItemKeys
	{
		public float TotalChance;
		public KeyInfo[] Info = new KeyInfo[0];
		public string[] Keys = new string[0];
		public EntityData[] Entities = new EntityData[0];

		public ItemKeys() { }
		public ItemKeys(KeyInfo[] _names)
		{
			Info = _names;
			Keys = new string[_names.Length];
			var entities = new List<EntityData>(_names.Length);
			for (int i = 0; i < Info.Length; i++)
			{
				Keys[i] = Info[i].Key;
				TotalChance = Info[i].Chance;
				var ent = EntityDatabase.instance[Info[i].Key];
				if (ent != null)
				{
					entities.Add(ent);
				}
			}
			Entities = entities.ToArray();
		}
	}

	/// <summary>
	/// Only the current player gets loot; for any other player it returns true without rolling.
	/// With noStorageDialogue the whole loot is checked first, and nothing is added if it doesn't
	/// fit, returning false. _forced swaps the method for NoCheck. Items below the Equipment
	/// category display as normal, the rest as special.
	/// </summary>
	private static bool Drop(Player _player, DropSettings _setting, string _key, GameObject _object, global::Mimenia.SDK.Plugins.StatisticTag pStatisticsTag, bool _forced = false, bool noStorageDialogue = false, ProcessMethod method = ProcessMethod.Reject)
	{
		if (!_player.IsCurrent())
			return true;
		Item[] loot = _setting.GetItem(_key);
		if (loot != null)
		{
			if (noStorageDialogue)
			{
				if (!_player.Items.CanAddItems(loot, _forced ? ProcessMethod.NoCheck : method))
					return false;
			}
			foreach (Item _item in loot)
			{
				_player.Items.AddItem(_item, _object, pStatisticsTag, _forced ? ProcessMethod.NoCheck : method, _item.Category < global::Mimenia.SDK.Items.ItemCategory.Equipment ? global::Mimenia.SDK.Items.DisplayType.Normal : global::Mimenia.SDK.Items.DisplayType.Special);
			}
		}
		return true;
	}

	/// <summary>
	/// Keys the table by the entity data's name, matching the keys InitDrop set, and picks the
	/// statistics tag from the category.
	/// </summary>
	private static bool Drop(EntityBase _entity, DropSettings _settings, bool _forced = false, bool noStorageDialogue = false, ProcessMethod method = ProcessMethod.Reject)
	{
		global::Mimenia.SDK.Plugins.StatisticTag pStatisticsTag = Mimenia.SDK.Plugins.Statistics.GetTagForCat(Mimenia.SDK.Plugins.StatisticTag.HARVEST, _entity.EntityData.Category);
		return Drop(_entity.Player, _settings, _entity.EntityData.name, _entity.ViewGameObject, pStatisticsTag, _forced, noStorageDialogue, method);
	}

	/// <summary>
	/// This overload always uses Discard.
	/// </summary>
	private static bool Drop(iComponentData _cmp, DropSettings _settings, bool _forced = false, bool noStorageDialogue = false)
	{
		return Drop(_cmp.Entity, _settings, _forced, noStorageDialogue, ProcessMethod.Discard);
	}

	void OnEnable()
	{
		// In play mode the dropper only subscribes to the game events, once in all. In the
		// editor it rebuilds the tables and the per-item cache instead.
		if (Application.isPlaying)
		{
			// Set on every play-mode enable so the handlers use the latest dropper.
			Instance = this;
			if (!subscribed)
			{
				Subscribe();
				subscribed = true;
			}
		}
		else
		{
			InitDrop();
			CacheData();
		}
	}

	/// <summary>
	/// Builds one ItemKeys per id from 0 to maxID. It reads the tables, so they must be initialised
	/// first, as OnEnable does.
	/// </summary>
	void CacheData()
	{
		item2Keys = new ItemKeys[ItemDatabase.instance.maxID + 1];
		for (int i = item2Keys.Length - 1; i >= 0; i--)
		{
			item2Keys[i] = new ItemKeys(FindKeys(ItemDatabase.instance[i]).ToArray());
		}
	}

	List<KeyInfo> FindKeys(ItemData _item)
	{
		var list = new List<KeyInfo>();
		if (_item == null)
			return list;
		foreach (var _setting in All)
		{
			list.AddRange(_setting.GetAllKeys(_item));
		}

		return list;
	}

	private string[] ToStrings(List<DatabaseEntry> _entries)
	{
		var array = new string[_entries.Count];
		for (int i = array.Length - 1; i >= 0; i--)
		{
			array[i] = _entries[i].name;
		}
		return array;
	}
}

/// <summary>
/// Настройки системы дропа
/// </summary>
[Serializable]
public class DropSettings : ISerializationCallbackReceiver
{
	/// <summary>
	/// Built from DropChance on first read and not rebuilt afterwards. Keys must be unique, since
	/// Dictionary.Add throws on a repeat; Init leaves them unique.
	/// </summary>
	private Dictionary<string, DropSetting> _elems;
	private Dictionary<string, DropSetting> elems {
		get
		{
			if(_elems == null)
			{
				_elems = new Dictionary<string, DropSetting>(DropChance.Count);
				foreach(DropSetting _s in DropChance)
				{
					_elems.Add(_s.Key, _s);
				}
			}
			return _elems;
		}
	}

	/// <summary>
	/// Настройки дефолтного списка.
	/// </summary>
	public DropSetting DropChanceDefault = new DropSetting();

	/// <summary>
	/// Эти списки могут замещать дефолтный список, пополнять его, или выпадать независимо.
	/// </summary>
	public List<DropSetting> DropChance = new List<DropSetting>();

	/// <summary>
	/// The mode always comes from the default list. Chance is the entry's own with CustomChance,
	/// else the default's. Override: one item from the entry's list, or the default list if it uses
	/// defaults. DropBoth: the default and the entry roll separately, giving zero, one or two
	/// items, and an entry using defaults adds nothing.
	/// </summary>
	[CanBeNull]
	public global::Mimenia.SDK.Items.Item[] GetItem(DropSetting _info)
	{
		float chance = _info.CustomChance ? _info.Chance : DropChanceDefault.Chance;
		switch (DropChanceDefault.Mode)
		{
			case DropSetting.DropMode.Override:
				if (Random.value * 100 > chance) return null;
				var picked = _info.UseDefaults ? DropChanceDefault.GetRandomItem() : _info.GetRandomItem();
				return picked != null ? new global::Mimenia.SDK.Items.Item[] { picked } : null;
			case DropSetting.DropMode.DropBoth:
				var def = Random.value * 100 <= DropChanceDefault.Chance ? DropChanceDefault.GetRandomItem() : null;
				var special = (!_info.UseDefaults && Random.value * 100 <= chance) ? _info.GetRandomItem() : null;
				if (def != null && special != null) return new[] { def, special };
				if (def != null) return new[] { def };
				if (special != null) return new[] { special };
				return null;
			case DropSetting.DropMode.Merge:
				if (_info.UseDefaults)
				{
					if (Random.value * 100 > chance) return null;
					return new[] { DropChanceDefault.GetRandomItem() };
				}

				// Picks the default list or the entry's list in proportion to their weight sums,
				// then rolls that list's own chance. A roll equal to the default sum picks the
				// entry's list.
				int random = Random.Range(0, DropChanceDefault.ChanceSum + _info.ChanceSum);
				return (random < DropChanceDefault.ChanceSum)
					? (Random.value * 100 <= DropChanceDefault.Chance) ? new[] { DropChanceDefault.GetRandomItem() } : null
					: (Random.value * 100 <= chance) ? new[] { _info.GetRandomItem() } : null;
		}

		// Reached only for a mode value outside the three.
		return null;
	}

	[CanBeNull]
	public global::Mimenia.SDK.Items.Item[] GetItem(string _key)
	{
		DropSetting info;
		if (elems.TryGetValue(_key, out info))
		{
			return GetItem(info);
		}
		return null;
	}

	/// <summary>
	/// Like GetAllItems but by key; returns null for an unknown key.
	/// </summary>
	public global::Mimenia.SDK.Items.Item[] GetAllItem(string _key)
	{
		DropSetting info;
		if (elems.TryGetValue(_key, out info))
		{
			return GetAllItems(info);
		}
		return null;
	}

	public global::Mimenia.SDK.Items.Item[] GetAllItems(DropSetting _info)
	{
		return (_info.UseDefaults ? DropChanceDefault.GetAllItems() : _info.GetAllItems());
	}

	/// <summary>
	/// Chance that one roll yields the item from _settings' list, gated by _settingsChance.Chance
	/// percent. Weights 1 and 3 at chance 50 give a unit of 0.5 / 4 = 0.125, so the second item
	/// gets 0.375. Repeated entries of the item add up. It relies on the last running total, so
	/// Init must have run.
	/// </summary>
	private static float CalculateChance(DropSetting _settings, DropSetting _settingsChance, ItemData _item)
	{
		float chance = 0;
		float unitChance = _settings.Items.Length > 0 ? _settingsChance.Chance * 0.01f / _settings.Items[_settings.Items.Length - 1].ChanceSum : 0;
		foreach (DropSetting.ItemDropSetting _f in _settings.Items)
		{
			if (_f.Item.Data != _item)
				continue;
			chance += _f.Chance * unitChance;
		}
		return chance;
	}

	/// <summary>
	/// Follows GetItem's three modes to give the fractional chance that one roll of this entry
	/// yields the item, or null when it is zero. DropBoth combines the two separate rolls as 1 - (1
	/// - a)(1 - b): 0.2 and 0.5 give 0.6.
	/// </summary>
	private static ToolsDropper.KeyInfo MakeInfo(DropSetting _set, DropSetting _setDefaults, ItemData _item)
	{
		float realChance = 0;
		var _setDefChance = _set.CustomChance ? _set : _setDefaults;

		switch (_setDefaults.Mode)
		{
			case DropSetting.DropMode.Override:
				realChance = CalculateChance(_set.UseDefaults ? _setDefaults : _set, _setDefChance, _item);
				break;

			case DropSetting.DropMode.DropBoth:
				realChance = CalculateChance(_setDefaults, _setDefaults, _item);
				if (!_set.UseDefaults)
				{
					realChance = 1f - ((1f - realChance) * (1f - CalculateChance(_set, _setDefChance, _item)));
				}
				break;

			case DropSetting.DropMode.Merge:
				if (_set.UseDefaults)
				{
					realChance = CalculateChance(_setDefaults, _setDefChance, _item);
				}
				else
				{
					float chanceSum = (_setDefaults.ChanceSum + _set.ChanceSum);
					realChance = CalculateChance(_setDefaults, _setDefaults, _item) * _setDefaults.ChanceSum / chanceSum;
					realChance += CalculateChance(_set.UseDefaults ? _setDefaults : _set, _setDefChance, _item) * _setDefChance.ChanceSum / chanceSum;
				}
				break;
		}

		if (realChance <= 0) return null;

		return new ToolsDropper.KeyInfo(_set.Key, realChance);
	}

	/// <summary>
	/// One KeyInfo per entry with a positive chance. Entries sharing a key are combined as
	/// independent rolls.
	/// </summary>
	public List<ToolsDropper.KeyInfo> GetAllKeys(ItemData _item)
	{
		var list = new List<ToolsDropper.KeyInfo>(DropChance.Count + 1);
		foreach (var _info in DropChance)
		{
			var keyInfo = MakeInfo(_info, DropChanceDefault, _item);
			if (keyInfo != null)
			{
				var key = list.Find(t => t.Key == keyInfo.Key);
				if (key == null)
				{
					list.Add(keyInfo);
				}
				else
				{

					key.Chance = 1f - ((1f - key.Chance) * (1f - keyInfo.Chance));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Keeps entries whose key is still passed, removing each matched key once so repeats collapse,
	/// and drops the rest. It appends entries for new keys and sorts them into the order of _keys,
	/// so existing settings survive. Display names apply by position, so only when their count
	/// equals the key count; otherwise names are cleared and Name falls back to Key.
	/// </summary>
	public void Init(IList<string> _keys, IList<string> _displayNames = null)
	{
		var keys = new List<string>(_keys);

		for (int i = DropChance.Count - 1; i >= 0; i--)
		{
			if (keys.Contains(DropChance[i].Key))
			{
				keys.Remove(DropChance[i].Key);
			}
			else
			{
				DropChance.RemoveAt(i);
			}
		}

		foreach(var _key in _keys)
		{
			string key = _key;
			if(DropChance.Find(_setting => _setting.Key == key) == null)
			{
				DropChance.Add(new DropSetting(key));
			}
		}
		DropChance.Sort((s1, s2) => _keys.IndexOf(s1.Key) - _keys.IndexOf(s2.Key));

		// Gives entries without a custom chance the default chance and rebuilds every running
		// total.
		OnAfterDeserialize();
		
		if (_displayNames != null && _displayNames.Count == _keys.Count)
		{
			for (int i = 0; i < DropChance.Count; i++)
			{
				DropChance[i].Name = _displayNames[i];
			}
		}
		else
		{
			foreach (var _dropSetting in DropChance)
			{
				_dropSetting.Name = null;
			}
		}
	}

	#region ISerializationCallbackReceiver implementation
	public void OnBeforeSerialize()
	{
	}

	/// <summary>
	/// Per-item running totals and the cached sum are not serialized, so they are rebuilt here
	/// after Unity loads the object.
	/// </summary>
	public void OnAfterDeserialize()
	{
		DropChanceDefault.Init(DropChanceDefault.Chance);

		for (int i = DropChance.Count - 1; i >= 0; i--)
		{
			DropChance[i].Init(DropChanceDefault.Chance);
		}
	}
	#endregion
}
/// <summary>
/// Настройки дропа с определенных объектов, производимых этим объектом предметах и их количестве.
/// </summary>
[System.Serializable]
public class DropSetting
{
	/// <summary>
	/// Указывает, как будет использоваться этот набор.
	/// </summary>
	public enum DropMode
	{
		Override,
		Merge,
		DropBoth,
	}

	/// <summary>
	/// A percentage compared with Random.value * 100; at 100 the roll always passes.
	/// </summary>
	[Range(0, 100)]
	public byte Chance;

	/// <summary>
	/// Chance here is a relative weight, not a percentage; ChanceSum is the running total up to and
	/// including this item, set by DropSetting.Init.
	/// </summary>
	[Serializable]
	public class ItemDropSetting
	{
		public Item Item;
		[NonSerialized]
		public int ChanceSum;
		public byte Chance = 1;
	}

	public ItemDropSetting[] Items;
	public bool CustomChance = false;

	/// <summary>
	/// Override: Уникальные списки предметов будут замещать собой общий список.
	/// <para>Merge: Списки будут совмещены.</para>
	/// <para>DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.</para>
	/// </summary>
	[Tooltip("Override: Уникальные списки предметов будут замещать собой общий список.Merge: Списки будут совмещены.DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.")]
	public DropMode Mode;


	[SerializeField]
	private string name;

	/// <summary>
	/// When true, the entry's own Items are ignored and the default list is rolled instead.
	/// </summary>
	public bool UseDefaults = true;

	public string Key = string.Empty;
	/// <summary>
	/// -1 means not yet computed; the getter then sums the weights once, and Init recomputes it.
	/// </summary>
	private int chanceSum = -1;

	public DropSetting()
	{
		Chance = 100;
		Items = new ItemDropSetting[0];
	}

	public DropSetting(string _key) : this()
	{
		Key = _key;
	}

	public string Name
	{
		get
		{
			return string.IsNullOrEmpty(name) ? Key : name;
		}
		set
		{
			name = value;
		}
	}

	public int ChanceSum
	{
		get
		{
			if (chanceSum >= 0)
				return chanceSum;
			chanceSum = 0;
			for (int i = 0; i < Items.Length; i++)
			{
				chanceSum += Items[i].Chance;
			}
			return chanceSum;
		}
		private set
		{
			chanceSum = value;
		}
	}

	/// <summary>
	/// Must run again after Items changes. Only entries without CustomChance take the given chance.
	/// </summary>
	public void Init(byte _defaultChance)
	{
		if (!CustomChance) Chance = _defaultChance;
		ChanceSum = 0;
		for (int i = 0; i < Items.Length; i++)
		{
			ChanceSum += Items[i].Chance;
			Items[i].ChanceSum = ChanceSum;
		}
	}

	public Item GetRandomItem()
	{
		// Items[i].ChanceSum holds running totals, so with chances 2 and 3 (totals 2, 5) a roll in
		// 0..4 gives the first item for 0..1 and the second for 2..4. Init must run first, since
		// the per-item totals are not serialized.
		int random = Random.Range(0, ChanceSum);
		for (int i = 0; i < Items.Length; i++)
		{
			if (Items[i].ChanceSum > random)
				return Items[i].Item;
		}
		return null;
	}

	public Item[] GetAllItems()
	{
		var items = new Item[Items.Length];
		for (int i = 0; i < Items.Length; i++)
		{
			items[i] = Items[i].Item;
		}
		return items;
	}

	public bool Contains(ItemData _item)
	{
		foreach (var _itemSetting in Items)
		{
			if (_itemSetting.Item.Data == _item)
				return true;
		}
		return false;
	}
}
