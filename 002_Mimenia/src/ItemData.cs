/*
 * Item definition with category, base price, level, tag bitmask, an optional quest gate and a
 * craft recipe. Tags match by their position in ItemDatabase.Tags. Recipes come from the item
 * itself or from a given entity's job-queue list. CanBeProduced checks the quest gate and recipe
 * level, and optionally whether the current player owns a non-builder producer or dropper.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemData : DatabaseEntry
{
	/// <summary>
	/// Поиск по тегу. Тег должен быть указан в ItemDatabase.tags
	/// </summary>
	/// <param name="_tag">Тег</param>
	/// <returns>Найден</returns>
	public bool GotTag(string _tag)
	{
		// A tag at index 2 tests bit value 4, so a TagMask of 5 (bits 0 and 2) matches it and a
		// mask of 2 does not.
		int index = ItemDatabase.instance.Tags.IndexOf( _tag );
		if (index < 0)
			return false;

		return (this.TagMask & (1 << index)) > 0;
	}

	public ItemCategory Category;
	public int BasicPrice;
	public float ExpOnUse;

	/// <summary>
	/// Маска тегов для выполнения квеста.
	/// Тег должен быть указан в ItemDatabase.tags
	/// </summary>
	public int TagMask;
	public QuestData QuestRequired;
	public bool Weightless;
	public int Level;

	[SerializeField]
	private ItemCraftData recipe;
	
	public ItemCraftData Recipe
	{
		get
		{
			// Creates a one-unit recipe on first read and rebinds its item to this entry on every
			// read.
			if (recipe == null)
			{
				recipe = new ItemCraftData(){
					Item = new Item( this, 1 )
				};
			}

			recipe.Item.Data = this;

			return recipe;
		}
		set
		{
			recipe = value;
		}
	}

	public ItemCraftData GetRecipe()
	{
		return Recipe;
	}

	public ItemCraftData GetRecipe(EntityData _entity)
	{
		var build = _entity.GetSettings<ComponentJobQueueSettings>(); 

		// The fallback is the raw field, which stays null until the Recipe property or setter has
		// assigned it.
		if (build == null)
			return recipe;

		var recipeGot = build.RecipeList.Find( (ItemCraftData t) => t.Item.Data == this );

		return recipeGot != null ? recipeGot: recipe;
	}

	public ItemCraftData GetRecipe(EntityBase _data)
	{
		return GetRecipe( _data.EntityData );
	}

	public ItemCraftData GetRecipe(iComponentData _data)
	{
		return GetRecipe( _data.Entity.EntityData );
	}

	public bool CanBeProduced(Player pPlayer, bool checkProducer = false)
	{
		if (QuestRequired != null)
		{
			bool questAvailable = false;

			foreach (var questBind in pPlayer.Quests.AllQuests)
			{
				// Any quest binding that has completed the quest or holds it active satisfies the
				// gate.
				if (questBind.IsComplete( QuestRequired ) || questBind.GetActive( QuestRequired ))
				{
					questAvailable = true;
					break;
				}
			}

			if (!questAvailable)
				return false;
		}

		if (recipe != null && recipe.Level > pPlayer.level)
			return false;

		// Gathers recipe producers and droppers, then looks each up among Player.Current's
		// entities. A builder entity does not count.
		if (checkProducer)
		{
			var got = false;

			List<EntityData> producers = new List<EntityData>();
			if (EntityDatabase.instance.GetProducers( this.id ) != null)
				producers.AddRange( EntityDatabase.instance.GetProducers( this.id ) );

			producers.AddRange( ToolsDropper.GetDroppers( this ) );


			foreach (var p in producers)
			{
				var producer = Player.Current.Entities.GetEntity( p );
				if (producer != null && !(producer is EntityBuilder))
					got = true;
			}

			return got;
		}

		return true;
	}

	/// <summary> Цена в твердой валюте (наверно) </summary>
	public int hardPrice
	{
		get
		{
			// Rounds up, so a SoftToHard of 0.1 with BasicPrice 25 gives 2.5 and then 3.
			return Mathf.CeilToInt( ItemDatabase.instance.SoftToHard * BasicPrice );
		}
	}

	public bool craftable
	{
		get
		{
			var catSettings = ItemDatabase.instance.categorySettings.Find( (t) => t.category == Category );
			return catSettings != null && catSettings.craftProduct;
		}
	}

	public bool craftUsable
	{
		get
		{
			var catSettings = ItemDatabase.instance.categorySettings.Find( (t) => t.category == Category );
			return catSettings != null && catSettings.craftComponent;
		}
	}

	public override List<ScriptableObject> ComponentList()
	{
		return null;
	}

    public override string GetCategoryKey()
    {
        return Category.ToString();
    }

    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

	public override void SetCategory(byte _categoryID)
	{
        this.Category = (ItemCategory)_categoryID;
	}		
}
