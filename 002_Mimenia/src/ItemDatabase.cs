/*
 * Item table: typed lookups by id or by name over the Database entries, the ids of the currency
 * and experience items, tag names and craft flags for each category.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

public class ItemDatabase : Database
{
	[Serializable]
	public class CategorySettings
	{
		public ItemCategory category;
		public bool craftProduct;
		public bool craftComponent;
	}

	public int basicCurrencyId;
	public int bankCurrencyId;
	public int expId;
	[SerializeField]
	private int secondaryCurrencyId;

	// Gems for one coin.
	public float SoftToHard = 0.1f;

	// Tag n is bit n of ItemData.TagMask.
	public List<string> Tags = new List<string>();
	public List<CategorySettings> categorySettings = new List<CategorySettings>();

	public ItemData basicCurrency
	{
		get
		{
			return this[basicCurrencyId];
		}
	}

	public ItemData secondaryCurrency
	{
		get
		{
			return this[secondaryCurrencyId];
		}
	}

	public ItemData this[int id]
	{
		get
		{
			return (ItemData)base[id];
		}
	}

	public ItemData this[string _name]
	{
		get
		{
			// Gives the first entry whose name matches; when nothing matches, the result is null.
			return (ItemData)entries.Find( (DatabaseEntry e) => e.name == _name );
		}
	}

	public static ItemDatabase instance
	{
		get
		{
			// Not a singleton of its own: it returns whatever DataManager.items holds.
			return DataManager.items;
		}
	}

	public override string GetCategory(byte _index)
	{
		// The byte is read as an ItemCategory value, so a byte with no named member comes back as
		// its number in text form.
		return ((ItemCategory)_index).ToString();
	}
}
