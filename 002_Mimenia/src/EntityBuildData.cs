/*
 * Holds one shop pack of an entity: the level it unlocks at, price, build time, experience, parent
 * requirement, population need and a count cap. When no currency is set, the first entry of item
 * category 1 is used, and Item pairs that currency with price.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;

[Serializable]
public class EntityBuildData
{
# pragma warning disable
    [SerializeField]
    [DatabaseEntryFilter( "currency" )]
    private ItemData _itemType;
#pragma warning restore

    public List<Item> FinalizePrice;

	public int level = 1;

	public int price;

	public int expOnBuild;

	public int time;

	public EntityData Parent;
	public int minParentCount;

    /// <summary>
    /// Only values of zero or more limit how many copies GetPack lets this pack serve, and CanBuy
    /// applies the limit only above zero.
    /// </summary>
    public int maxSelfCount = -1;

	public int PopulationRequired;

	public ItemData itemType
	{
		get
		{
			if (_itemType == null)
			{
				var items = ItemDatabase.instance.GetByCategory( 1 );

				if (items.Count > 0)
					_itemType = (ItemData)items[0];
			}

			return this._itemType;
		}
		set
		{
			_itemType = value;
		}
	}
	
	public Item Item
	{
		get
		{
			return new Item( itemType, price );
		}
	}



	public EntityBuildData Clone()
	{
		return (EntityBuildData)MemberwiseClone();
	}
}
