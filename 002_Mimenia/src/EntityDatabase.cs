/*
 * Looks up EntityData by id or name and filters entries by category or by resolved behaviour type.
 * It finds entities whose job-queue recipes cover an item and builds a report of what a given
 * level introduces. Producer lookups first use the serialized producers array, indexed by item id,
 * and otherwise scan every entry. Per-category settings hold an icon, an optional behaviour type
 * and a component list, which CheckRequiredComponents extends from RequireComponent attributes.
 * The shared instance comes from DataManager.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK;

public class EntityDatabase : Database
{
	[Serializable]
	public class CategorySettings
	{
		public Sprite Icon;
#pragma warning disable
		public TypeSerialized CustomBehaviour;
#pragma warning restore
		public List<ScriptableObject> Components = new List<ScriptableObject>();

		public EntityCategory category;
		public EntityCategory parentCategory;

		/// <summary>
		/// Reads RequireComponent attributes on _script, including inherited ones. Each attribute
		/// carries up to three types, and null slots are skipped. Each required component is
		/// requested from the database and appended only if absent, so repeated calls add no
		/// duplicates.
		/// </summary>
		public static void CheckRequiredComponents(System.Type _script, List<ScriptableObject> _components)
		{
			if (_script == null)
				return;

	        if (!_script.IsDefined(typeof(RequireComponent), true))
	            return;

	        var componentAttributeArray = _script.GetCustomAttributes(typeof(RequireComponent), true);
	        foreach (var componentAttribute in componentAttributeArray)
	        {
	        	var type = (RequireComponent)componentAttribute;
                Type[] requireComponentTypes = new Type[] { type.m_Type0, type.m_Type1, type.m_Type2 };
                foreach (var requireComponentType in requireComponentTypes)
                {
                	if (requireComponentType == null)
                		continue;

                    var componentInstance = (ScriptableObject)EntityDatabase.instance.Components.RequestComponent( requireComponentType );

                    if (_components.IndexOf( componentInstance ) < 0)
                        _components.Add( componentInstance );
                }
            }
		}
	}

	/// <summary>
	/// The implicit conversions let GetProducer and GetProducers share one expression. Converting
	/// to EntityData takes the first list entry, and a null info converts to null.
	/// </summary>
	[Serializable]
	private class ProducerInfo
	{
		public List<EntityData> List = new List<EntityData>();

		public static implicit operator ProducerInfo(List<EntityData> _list)
		{
			return new ProducerInfo(){ List = _list };
		}

		public static implicit operator EntityData(ProducerInfo _info)
		{
			return _info != null ? _info.List.First( null ): null;
		}

		public static implicit operator List<EntityData>(ProducerInfo _info)
		{
			return _info != null ? _info.List: null;
		}
	}

	public class NewsReport
	{
		public struct EntityCapacity
		{
			public EntityData Entity;
			public int Count;

			public EntityCapacity(EntityData _entity, int _count)
			{
				Entity = _entity;
				Count = _count;
			}
		}

		public List<EntityData> NewEntities = new List<EntityData>();
		public List<ItemData> NewReceipes = new List<ItemData>();

		public List<EntityCapacity> IncreasedCapacity = new List<EntityCapacity>();
		public List<EntityBase> Unlocked = new List<EntityBase>();
	}

	public TypeSerialized DefaultBehaviour;
	public int maxRecepies;

	[SerializeField]
	private ProducerInfo[] producers = new ProducerInfo[0];
	public List<CategorySettings> categorySettings = new List<CategorySettings>();
	public int storeId = 1;

	public CategorySettings GetSettings(EntityCategory _category)
	{
		return categorySettings.Find( (CategorySettings t) => t.category == _category );
	}

	/// <summary>
	/// An entity counts as new when its first shop pack's level equals _level. Recipes come from
	/// job-queue settings with a matching level. Unlocks come from the current player's IUnlockable
	/// entities.
	/// </summary>
	public static NewsReport GetNews(int _level)
	{
		NewsReport report = new NewsReport();

		foreach (EntityData entData in instance.entries)
		{

			// нннове здания
			EntityBuildData buildData = entData.shopPacks.Length > 0 ? entData.shopPacks[0]: null;
			if (buildData != null && buildData.level == _level)
				report.NewEntities.Add( entData );

			// ррецепты
			var build = entData.GetSettings<ComponentJobQueueSettings>();
			if (build != null)
			{
				foreach (ItemCraftData item in build.RecipeList)
				{
					if (item.Level == _level)
						report.NewReceipes.Add( item.Item.Data );
				}
			}
		}

		// разблокировки
		var entList = Player.Current.Entities.GetEntities<IUnlockable>();
		foreach (var iEnt in entList)
		{
			if (iEnt.GetUnlockLevel() == _level)
				report.Unlocked.Add( (EntityBase)iEnt );
		}

		return report;
	}

	public EntityData this[int id]
	{
		get
		{
			return (EntityData)base[id];
		}
	}

	/// <summary>
	/// Linear search by name that returns the first match, or null.
	/// </summary>
	public EntityData this[string _name]
	{
		get
		{
			return (EntityData)entries.Find( (DatabaseEntry e) => e.name == _name );
		}
	}

	/// <summary>
	/// An id inside the producers array reads the stored entry. Any other id scans the entries,
	/// giving null for a negative id or when nothing produces the item.
	/// </summary>
	[CanBeNull]
	public EntityData GetProducer(int _itemId)
	{
		return producers.IsInRange( _itemId ) ? producers[_itemId] : FindProducer( _itemId );
	}

	[CanBeNull]
	public List<EntityData> GetProducers(int _itemId)
	{
		return producers.IsInRange( _itemId ) ? producers[_itemId] : FindProducer( _itemId );
	}

	private ProducerInfo FindProducer(int _itemId)
	{
		if (_itemId < 0)
			return null;

		ProducerInfo pInfo = null;

		foreach (EntityData entData in this.entries)
		{
			var build = entData.GetSettings<ComponentJobQueueSettings>();

			if (build != null && build.GotRecipe( _itemId ))
			{
				if (pInfo == null)
					pInfo = new ProducerInfo();

				pInfo.List.Add( entData );
			}
		}

		return pInfo;
	}

	/// <summary>
	/// Always returns a new list, empty when no entry's job queue reports GotRecipe for the id.
	/// </summary>
	public List<EntityData> GetUsers(int itemID)
	{
		List<EntityData> users = new List<EntityData>();

		foreach (EntityData entData in this.entries)
		{
			var build = entData.GetSettings<ComponentJobQueueSettings>();

			if (build != null && build.GotRecipe( itemID ))
			{
				users.Add( entData );
			}
		}

		return users;
	}

	public List<DatabaseEntry> GetByCategory(EntityCategory cat)
	{
		return entries.FindAll(
			(DatabaseEntry e) => ((EntityData)e).Category == cat );
	}

	public List<DatabaseEntry> GetByCategory(params EntityCategory[] cat)
	{
		return entries.FindAll(
			(DatabaseEntry e) => cat.Contains( ((EntityData)e).Category )  );
	}

	/// <summary>
	/// Uses GetBehaviour, so category and default behaviours match as well as individual ones.
	/// </summary>
	public List<DatabaseEntry> GetByBehaviour<TBehaviour>() where TBehaviour: EntityBase
	{
		return entries.FindAll(
			(DatabaseEntry e) => typeof(TBehaviour).IsAssignableFrom( ((EntityData)e).GetBehaviour() ) );
	}

#region Static

	public static EntityDatabase instance
	{
		get
		{
			return DataManager.entities;
		}
	}

	public override string GetCategory(byte _index)
	{
		return ((EntityCategory)_index).ToString();
	}

	public interface IUnlockable
	{
		event Action OnRepaired;
		int GetUnlockLevel();
		bool IsRepaired { get; }
	}


#endregion

}
