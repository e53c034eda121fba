/*
 * Describes a buildable entity type and answers purchase questions about it for a player. The
 * shopPacks array is searched in two ways. GetPackLast takes the highest-indexed pack whose level
 * the player meets. GetPack takes the first pack, in order, whose count cap and population need
 * the player still fits, and otherwise falls back to GetPackLast. Price, build time, reward and
 * parent all read from the chosen pack, with defaults when none is found. CanBuy combines both
 * lookups and an optional static hook into a set of failure flags.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Items;

[Serializable]
public class EntityData : DatabaseEntry
{
	public delegate void CanBuyDelegate(EntityData _entity, ref bool _canBuy, ref string _message);

	/// <summary>
	/// Success is zero, so a result equals Success only when no failure bit was ORed in.
	/// </summary>
	[Flags]
	public enum CanBuyResult : byte
	{
		Success = 0x0,
		FailNotBuyable = 0x1,
		FailInsufficientLevel = 0x2,
		FailLimitReached = 0x4,
		FailNeedParent = 0x8,
		FailPoplulationLimit = 0x10,
		FailCustom = 0x20,
	}

	public struct CanBuyInfo
	{
		public CanBuyResult Type;
		public string Message;

		public CanBuyInfo(EntityData.CanBuyResult _type, string _msg)
		{
			this.Type = _type;
			this.Message = _msg;
		}

		public CanBuyInfo(EntityData.CanBuyResult _type)
		{
			this.Type = _type;
			this.Message = _type.ToString();
		}

		/// <summary>
		/// Lets CanBuy return bare flags. The message becomes the enum name, and for combined flags
		/// the comma-separated names, for example "FailInsufficientLevel, FailLimitReached".
		/// </summary>
		public static implicit operator CanBuyInfo(EntityData.CanBuyResult _result)
		{
			return new EntityData.CanBuyInfo( _result );
		}

		public static implicit operator CanBuyResult(EntityData.CanBuyInfo _result)
		{
			return _result.Type;
		}
	}

	/// <summary>
	/// A new entity starts with one default pack at level 1, so it is buyable with no setup.
	/// </summary>
	public EntityBuildData[] shopPacks = new EntityBuildData[] 
	{
		new EntityBuildData()
	};

	public Sprite IconGUI;
	public TypeSerialized IndividualBehaviour;
	public int levelCount;
	public GameObject prefab;

	[SerializeField]
	private EntityCategory category;
	public EntityCategory Category
	{
		get
		{
			return category;
		}

		set
		{
			if (category == value)
				return;

			// ComponentList is derived from Category, so the current settings are released before
			// the switch and the entry is flagged changed after it.
			SettingsFree();
			category = value;
			SetChanged();
		}
	}

	public static event CanBuyDelegate OnCanBuy;

	/// <summary>
	/// The entity's own behaviour wins, then the category's custom behaviour, then the database
	/// default.
	/// </summary>
	public Type GetBehaviour()
	{
		var dbCat = EntityDatabase.instance.categorySettings.Find(_c => _c.category == category);

		if (IndividualBehaviour != null)
			return IndividualBehaviour;

		Type behaviour = dbCat.CustomBehaviour != null? dbCat.CustomBehaviour: EntityDatabase.instance.DefaultBehaviour;

		return behaviour;
	}

	public int GetMaximum(Player _player = null)
	{
		var packData = GetPackLast(_player);

		return packData != null ? packData.maxSelfCount : 0;
	}


	/// <summary>
	/// Returns the smallest pack level, or -1 when there are no packs. For example, levels 3, 1 and
	/// 5 give 1.
	/// </summary>
	public int GetMinLevel()
	{
		var search = -1;

		foreach (var pack in this.shopPacks)
		{
			if (search > pack.level || search < 0)
				search = pack.level;
		}

		return search;
	}

	public Item GetPrice(Player _player = null)
	{
		var packData = GetPack(_player);

		return packData != null
			? new Item( packData.itemType, packData.price )
			: new Item( ItemDatabase.instance.basicCurrency, 0 );
	}

	/// <summary>
	/// Uses the owned count minus one, so it picks the pack that applied when the last owned copy
	/// was bought. With three owned and a first pack capped at 3, count 2 still selects that first
	/// pack.
	/// </summary>
	public Item GetSellPrice(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		var packData = GetPack( _player.level, _player.Entities.GetEntities( this ).Count - 1, _player.Population.Value );

		return packData != null
			? new Item( packData.itemType, packData.price )
			: new Item( ItemDatabase.instance.basicCurrency, 0 );
	}

	public int GetBuildTime(Player _player = null)
	{
		var packData = GetPack(_player);

		return packData != null ? packData.time : 0;
	}

	public int GetBuildReward(Player _player = null)
	{
		var packData = GetPack(_player);

		return packData != null ? packData.expOnBuild : 0;
	}

	public EntityData GetParent(Player _player = null)
	{
		var packData = GetPack(_player);

		return packData != null ? packData.Parent: null;
	}

	public int GetParentsRequired(Player _player = null)
	{
		var packData = GetPack( _player );

		return packData != null? packData.minParentCount: 0;
	}

	public CanBuyInfo CanBuy(Player _player = null)
	{
		if (shopPacks.Length == 0)
			return CanBuyResult.FailNotBuyable;

		if (_player == null)
			_player = Player.Current;

		EntityData.CanBuyResult cbr = EntityData.CanBuyResult.Success;
		// Fails with FailInsufficientLevel and returns at once when no pack's level is reached.
		var packBuy = this.GetPackLast( ref cbr, _player );

		if (packBuy == null)
			return cbr;

		// packThis depends on how many copies are already owned, while packBuy depends only on
		// level.
		var packThis = this.GetPack( _player );

		if (packThis != null && _player.Population.Value < packThis.PopulationRequired)
			cbr |= EntityData.CanBuyResult.FailPoplulationLimit;

		// The cap is read from the level-based pack, and zero or negative means no limit.
		if (packBuy.maxSelfCount > 0 && _player.Entities.GetEntities( this ).Count >= packBuy.maxSelfCount)
			cbr |= EntityData.CanBuyResult.FailLimitReached;

		// Every subscriber may clear canBuy. A veto returns at once with FailCustom, any earlier
		// bits, and the message the hook left.
		if (EntityData.OnCanBuy != null)
		{
			bool canBuy = true;
			string msg = EntityData.CanBuyResult.FailCustom.ToString();
			EntityData.OnCanBuy( this, ref canBuy, ref msg );

			if (!canBuy)
				return new CanBuyInfo( cbr | CanBuyResult.FailCustom, msg );
		}

		// Whether a parent is needed comes from packBuy, but the parent counted and the count
		// required come from packThis.
		if (packBuy.Parent == null)
			return cbr;

		if (packThis == null)
			return cbr | EntityData.CanBuyResult.FailNeedParent;

		return _player.Entities.GetEntities( packThis.Parent ).Count >= packThis.minParentCount
			? cbr
			: cbr | EntityData.CanBuyResult.FailNeedParent;
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackLast( _player.level, _player.Population.Value );
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(int _level, int _population)
	{
		EntityData.CanBuyResult cbr = EntityData.CanBuyResult.Success;
		return GetPackLast( ref cbr, _level, _population );
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(ref EntityData.CanBuyResult _result, Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackLast( ref _result, _player.level, _player.Population.Value );
	}

	/// <summary>
	/// Scans from the end and returns the last pack whose level is at most _level. With levels [1,
	/// 5, 10] and level 7, the pack at index 1 is returned. The population argument is passed
	/// through.
	/// </summary>
	[CanBeNull]
	public EntityBuildData GetPackLast(ref EntityData.CanBuyResult _result, int _level, int _population)
	{
		EntityBuildData build = null;
		for (int p = shopPacks.Length - 1; p > -1; --p)
        {
        	build = shopPacks[p];

        	if (_level >= build.level)
        		return build;
        }

        _result |= EntityData.CanBuyResult.FailInsufficientLevel;
        return null;
	}

	[CanBeNull]
	public EntityBuildData GetPack(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPack( _player.level, _player.Entities.GetEntities( this ).Count, _player.Population.Value );
	}

	/// <summary>
	/// Walks forward and stops at the first pack above _level. It skips packs whose non-negative
	/// cap the count has reached and returns the first pack whose population need is met. With
	/// packs {level 1, cap 3} and {level 1, cap -1}, a count of 3 gives the second. If none
	/// qualifies, it falls back to GetPackLast.
	/// </summary>
	[CanBeNull]
	public EntityBuildData GetPack(int _level, int _count, int _population)
	{
		for (int p = 0; p < shopPacks.Length; ++p)
        {
        	var pack = shopPacks[p];

        	if (_level < pack.level)
        		break;

        	if (_count >= pack.maxSelfCount && pack.maxSelfCount >= 0)
        		continue;

			if (pack.PopulationRequired <= _population)
				return pack;
		}

        return GetPackLast( _level, _population );
	}

    /// <summary>
    /// Flags every entry sharing this entry's category as changed.
    /// </summary>
    public void SetChangedCategory()
    {
    	foreach (EntityData ent in EntityDatabase.instance.GetByCategory( this.Category ))
    		ent.SetChanged();
    }

	#region Overrides

	public override List<ScriptableObject> ComponentList()
	{
		return EntityConnections.CategoryComponentList( Category );
	}

	/// <summary>
	/// Category is copied through its setter, which does nothing if the duplicate already has the
	/// same category.
	/// </summary>
	public override DatabaseEntry Duplicate( int _id )
	{
		var newData = base.Duplicate( _id );

		((EntityData)newData).Category = this.Category;

		return newData;
	}

    public override string GetCategoryKey()
    {
        return Category.ToString();
    }

    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

	/// <summary>
	/// Reverses GetCategoryID by casting the byte back to EntityCategory.
	/// </summary>
	public override void SetCategory(byte _categoryID)
	{
        this.Category = (EntityCategory)_categoryID;
	}

	#endregion

}
