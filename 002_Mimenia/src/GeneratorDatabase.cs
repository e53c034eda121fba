/*
 * Database of quest generators. Category settings per quest type bound element and request counts,
 * set bonus probability and reward visibility, and scale money and experience. Lookups filter
 * entries by quest type or find generators whose special rewards name an item.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Quests;

public class GeneratorDatabase : Database
{
	/// <summary>
	/// The flags combine, so a value of 3 sets both Visible and Free.
	/// </summary>
	[Flags]
	public enum SpecialPickMode
	{
		Visible = 0x01,
		Free = 0x02
	}

	[Serializable]
	public class CategorySettings
	{
		public QuestType category;

		public QuestTaskType taskType;
		public byte minElements;
		public byte maxElements;
		public byte minRequestCount = 1;
		public byte maxRequestCount = 4;
		public bool allowSameItems;
		public bool multyTasking;
		public byte bonusProb;
		public QuestRewardVisibility showSpecReward;
		public SpecialPickMode PickMode;

		public float MoneyKoef = 1.0f;
		public float ExpKoef = 1.0f;
	}

	public List<CategorySettings> categorySettings = new List<CategorySettings>();

	public GeneratorData this[int id]
	{
		get
		{
			return (GeneratorData)base[id];
		}
	}

	public List<DatabaseEntry> GetByCategory(QuestType cat)
	{
		return entries.FindAll(
			(DatabaseEntry e) => ((GeneratorData)e).Category == cat );
	}

	public List<DatabaseEntry> GetByCategory(params QuestType[] cat)
	{
		return entries.FindAll(
			(DatabaseEntry e) => cat.Contains( ((GeneratorData)e).Category )  );
	}

	/// <summary>
	/// Returns a new list, empty when no generator lists the item's id among its special rewards.
	/// </summary>
	public List<GeneratorData> GetProducers(ItemData _item)
	{
		var returnList = new List<GeneratorData>();

		foreach (var entry in entries)
		{
			GeneratorData genData = (GeneratorData)entry;

			if (genData.specialRewards.Contains( t => t.itemID == _item.id ))
				returnList.Add( genData );
		}

		return returnList;
	}

	public static GeneratorDatabase instance
	{
		get
		{
			return DataManager.generators;
		}
	}

	public override string GetCategory( byte _index )
	{
		return ((QuestType)_index).ToString();
	}
}
