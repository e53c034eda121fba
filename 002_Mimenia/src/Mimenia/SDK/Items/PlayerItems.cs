/*
 * Keeps a player's inventory as a list of Item entries, with a storage capacity that grows with an
 * upgrade level. Additions pass capacity checks chosen by ProcessMethod, and removals check counts
 * first. Each change goes through OnItemsUpdate, which raises per-instance events that Awake
 * relays to static global ones, and it can queue visual events between EffectDelayBegin and
 * EffectDelayEnd. Requester components found at Start add per-id request totals into an array
 * sized by the database's maxID. State is saved and loaded under the keys "i", "s" and "lv", and
 * Deserialize allocates shownItems, which AddItem reads.
 */
using System;
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.IAP;

using JetBrains.Annotations;

using UnityEngine;

using Pathfinding.Serialization.JsonFx;

/// Player Class illustrating inventory.
namespace Mimenia.SDK.Items
{
	/// Player Items.
	public class PlayerItems: PlayerStored
	{
		/// <summary>
		/// GetNameShort and GetNameFull return these two constants.
		/// </summary>
		public const string NameShort = "it";
		public const string NameFull = "Items";

		/// <summary>
		/// One flag per item id, allocated by Deserialize with maxID+1 entries; AddItem reads it to
		/// report whether an id is being shown for the first time.
		/// </summary>
		private bool[] shownItems;

		/// <summary>
		/// Static, so shared by every PlayerItems instance: while delayEffects is true,
		/// OnItemsUpdate appends visual events to tempStack instead of raising ItemUpdatedEventEnd.
		/// </summary>
		private static EffectStack tempStack;
		private static bool delayEffects;

		/// <summary>
		/// Invoked by TryUpgrade after the level has been raised, with the owning player and the
		/// new level.
		/// </summary>
		public static Action<Player, int> OnStorageUpgrade = null;
		/// <summary>
		/// items available by default. List Names
		/// </summary>
		[SerializeField, Tooltip("Список ресурсов"), ContextMenuItem("Sort by Names", "SortByName")]
		private List < Item > itemsDefault = new List < Item > ();
		/// <summary>
		/// Items in players inventory. List Names.
		/// </summary>
		private List < Item > items = new List < Item > ();

		/// <summary>
		/// Upgrade prices per storage level, looked up by UpgradePrice through Level.
		/// </summary>
		[Tooltip("Ресурсы необходимые для улучшения склада")]
		public List<StorageUpgradeItems> storageUpgradeItems = new List<StorageUpgradeItems>();
		[Serializable]
		public class StorageUpgradeItems
		{
			public int Level;
			public List<Item> UpgradeItems = new List<Item>();
		}
		/// <summary>
		/// Size is defaultSize plus bonusSize for each storage level; the level is saved and loaded
		/// under "lv".
		/// </summary>
		[Header("Storage upgrade stats")]
		[SerializeField, Tooltip("Начальная вместимость склада")]
		private int defaultSize = 60;
		[SerializeField, Tooltip("Дополнительное место при улучшении")]
		private int bonusSize = 20;
		[SerializeField, Tooltip("Уровень склада")]
		private int storageLevel;
		/// <summary>
		/// Размер склада
		/// </summary>
		public int Size
        {
            get
            {
                // With the defaults at level 2: 60 + 20 * 2 = 100.
                return defaultSize + bonusSize * storageLevel;
            }
        }
        public int NextSize
        {
            get
            {
                // The same formula one level higher: level 2 gives 60 + 20 * 3 = 120.
                return defaultSize + bonusSize*(storageLevel + 1);
            }
        }
        /// <summary>
        /// Builds a new list of new Item objects, so a caller can change the price without touching
        /// the configured entries.
        /// </summary>
        public List<Item> UpgradePrice()
        {
            var price = new List<Item>();


            
            // Find returns null when no entry matches the current level, which selects the scaled
            // fallback below.
            var upgradeItem = storageUpgradeItems.Find(x => x.Level == storageLevel);

            if(upgradeItem != null)
            {
                foreach(var itemToAdd in upgradeItem.UpgradeItems)
                {
                    price.Add(new Item(itemToAdd.id, (int)itemToAdd.Count));
                }
            }
            else
            {
                foreach(var itemToAdd in 
                    storageUpgradeItems.First(null).UpgradeItems)
                {
                    // Fallback price scales the first entry by level: a count of 5 at level 3
                    // costs 1 + 5 * 3 = 16.
                    price.Add(new Item(itemToAdd.id, 1 + 
                        ((int)itemToAdd.Count) * storageLevel));
                }
            }
            return price;
        }
        /// <summary>
        /// RemoveItems checks every count before removing anything, so on false nothing is spent
        /// and the level stays the same.
        /// </summary>
        public bool TryUpgrade()
        {
            if(RemoveItems(UpgradePrice(),null,
                Plugins.StatisticTag.UPGRADE_STORAGE))
            {
                storageLevel++;
                if (PlayerItems.OnStorageUpgrade!=null)
                {
                    OnStorageUpgrade(Player, storageLevel);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Колличество предметов в инентаре и хранилище
        /// </summary>
        public int StorageItemsCount()
        {
            // Counts non-weightless inventory items plus Player.Current's entity storage; the
            // capacity checks in AddItem and CanAddItem compare against this total.
            return this.totalCount() + Player.Current.Entities.storageCount();
        }

		public override bool CanSave()
		{
			return true;
		}

		/// <summary>
		/// Main currency
		/// </summary>
		public Item Coins
		{
			get
			{
				// GetItemForced adds a zero-count entry when the id is missing, so these currency
				// properties never return null, though reading one may grow the items list.
				return GetItemForced(ItemDatabase.instance.basicCurrencyId);
			}
		}

		/// <summary>
		/// optional currency
		/// </summary>
		public Item Goods
		{
			get
			{
				return GetItemForced(ItemDatabase.instance.secondaryCurrency.id);
			}
		}

		/// <summary>
		/// Experience. "exp"
		/// </summary>
		public Item Experience
		{
			get
			{
				return GetItemForced(ItemDatabase.instance.expId);
			}
		}

		/// <summary>
		/// Gems
		/// </summary>
		public Item Gems
		{
			get
			{
				return GetItemForced(ItemDatabase.instance.bankCurrencyId);
			}
		}

		public override string GetNameShort()
		{
			return NameShort;
		}

		/// <returns>"Items"</returns>
		public override string GetNameFull()
		{
			return NameFull;
		}

		/// <summary>
		/// Holds the arguments of one queued visual event so EffectDelayExecute can raise it later.
		/// </summary>
		public class OnItemUpdateStack
		{
			public int ID;
			public int Count;
			public GameObject Object;
			public DisplayType Type;
			public bool IsFirstItem;
			public OnItemUpdateStack(int _id,int _count,GameObject _o,DisplayType _type,bool _isFirstItem)
			{
				ID=_id;
				Count=_count;
				Object=_o;
				Type=_type;
				IsFirstItem=_isFirstItem;
			}
		}
		public class EffectStack
		{
			public List<OnItemUpdateStack> Stack=new List<OnItemUpdateStack>();
		}
		/// <summary>
		/// Implemented by components on the player that report how many of each id they want; their
		/// OnUpdate triggers RefreshRequestList.
		/// </summary>
		public interface IItemRequester
		{
			event Action OnUpdate;
			int GetItemRequested(int _itemId);

		}
		public event PlayerItemsHandler ItemsUpdatedEvent;
		public static event PlayerItemsHandlerGlobal ItemsUpdatedEventGlobal;
		public event PlayerItemsHandlerStat ItemsUpdatedEventStat;
		public event PlayerItemsHandlerVisual ItemUpdatedEventEnd;
		public static event PlayerItemsHandlerVisualGlobal ItemUpdatedEventEndGlobal;

		/// <summary>
		/// Relays the per-instance events to the static global events with the owning Player
		/// attached, so global listeners hear changes from every player.
		/// </summary>
		void Awake()
		{
			this.ItemsUpdatedEvent+=(int _id,int _count)=>
				{
					if(ItemsUpdatedEventGlobal!=null)
						ItemsUpdatedEventGlobal(this.Player,_id,_count);

				};
			this.ItemUpdatedEventEnd +=(int _id,int _count,GameObject _o,DisplayType _type,bool _time)=>
				{
					if(ItemUpdatedEventEndGlobal!=null)
						ItemUpdatedEventEndGlobal(this.Player,_id,_count,_o,_type,_time);
				};
		}

		private int[] requestCount;
		
		private IItemRequester[] requesters;
		void Start()
		{
			// Requesters are collected once here, so components added later are not polled.
			this.requesters=this.Player.GetComponents<IItemRequester>();
			foreach(var l in this.requesters)
			{
				l.OnUpdate+=this.RefreshRequestList;
			}
			// Sized so every item id from 0 to maxID indexes the array directly.
			requestCount=new int[ItemDatabase.instance.maxID+1];

			// Zeroes the request totals before the player loads; OnDestroy removes this handler.
			Player.OnBeforeLoad += ResetRequesters;
		}

		void OnDestroy()
		{
			Player.OnBeforeLoad -= ResetRequesters;
		}

		void ResetRequesters(Player _player, bool _b)
		{
			int length=this.requestCount.Length-1;
			for(int i=length;
				i>=0;
				i--)
			{
				this.requestCount[i]=0;
			}
		}
		/// <summary>
		/// Zeroes every total, then asks each requester about each id, which costs requesters times
		/// (maxID+1) calls.
		/// </summary>
		private void RefreshRequestList()
		{
			int length=this.requestCount.Length-1;
			for(int i=length;
				i>=0;
				i--)
			{
				this.requestCount[i]=0;
			} 


			length=this.requesters.Length-1;

			for(int i=length;
				i>=0;
				i--)
			{
				int length2=this.requestCount.Length-1;
				for(int j=length2;
					j>=0;
					j--)
				{
					this.requestCount[j]+=this.requesters[i].GetItemRequested(j);
				}
			} 

		}
		public int GetItemRequested(int _itemId)
		{
			return requestCount.Get(_itemId,0);
		}
		/// <summary>
		/// Asks one requester directly instead of reading the cached totals.
		/// </summary>
		public int GetItemRequested(IItemRequester _requester,int _itemId)
		{
			return _requester.GetItemRequested(_itemId);
		}

		/// <summary>
		/// Multiply each resource in list on multipleir
		/// </summary>
		public static void MultResources(List<Item> _resources, float _multiplier)
		{
			Item.BoostItems(_resources, _multiplier, false);
		}

		/// <summary>
		/// Merges using the Item == operator and +=; when the destination is null, the new list
		/// holds the input references themselves, otherwise unmatched items are added as clones.
		/// </summary>
		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates(IList<Item> addItems, List<Item> destinationList = null)
		{
			if (addItems == null || addItems.Count == 0)
				return destinationList ?? new List<Item>();

			if (destinationList == null)
			{
				destinationList = new List<Item>();
				destinationList.AddRange(addItems);
			}
			else
			{

				for (int i = 0; i < addItems.Count; ++i)
				{
					var repeat = false;
					for (int j = 0; j < destinationList.Count; j++)
					{
						if (destinationList[j] == addItems[i])
						{
							destinationList[j] += addItems[i];
							repeat = true;
							break;
						}
					}

					if (!repeat)
						destinationList.Add(addItems[i].Clone());
				}
			}
            
			return destinationList;
		}

		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates(Item _item, [CanBeNull] List<Item> _destinationList = null)
		{
			if (_item == null)
				return _destinationList ?? new List<Item>();

			if (_destinationList == null)
			{
				_destinationList = new List<Item> { _item };
			}
			else
			{
				for (int i = 0; i < _destinationList.Count; i++)
				{
					if (_destinationList[i] == _item)
					{
						_destinationList[i] += _item;
						return _destinationList;
					}
				}

				_destinationList.Add(new Item(_item));
			}
            
			return _destinationList;
		}

		/// <summary>
		/// pCount is the signed change (negative on removal), except from SetItemCount, which
		/// passes the new total. The count event fires first, then the statistics event, then the
		/// visual event, either now or queued.
		/// </summary>
		void OnItemsUpdate(int pId, int pCount, string pName, GameObject pObject, Plugins.StatisticTag pStatisticTag, DisplayType _type = DisplayType.Normal, bool _isFirstItem = false)
		{
			if (ItemsUpdatedEvent != null)
				ItemsUpdatedEvent(pId, pCount);

			if (ItemsUpdatedEventStat != null)
				ItemsUpdatedEventStat(pName, pCount, pStatisticTag);

			if (!delayEffects)
			{
				if (ItemUpdatedEventEnd != null)
					ItemUpdatedEventEnd(pId, pCount, pObject, _type, _isFirstItem);
			}
			else
			{
				tempStack.Stack.Add(new OnItemUpdateStack(pId,pCount, pObject, _type, _isFirstItem));
			}
		}
		/// <summary>
		/// The flag and stack are static, so every instance queues until EffectDelayEnd; calling
		/// this again discards a stack that was never collected.
		/// </summary>
		public void EffectDelayBegin()
		{
			tempStack=new EffectStack();
			delayEffects=true;
		}
		/// <summary>
		/// Returns the collected stack and resumes immediate visual events; pass the stack to
		/// EffectDelayExecute to replay it.
		/// </summary>
		public EffectStack EffectDelayEnd()
		{
			var t=tempStack;
			tempStack=null;
			delayEffects=false;
			return t;
		}
		/// <summary>
		/// Replays the queued events in recorded order through this instance's ItemUpdatedEventEnd.
		/// </summary>
		public void EffectDelayExecute(EffectStack _stack)
		{
			if(ItemUpdatedEventEnd!=null)
				foreach(var i in _stack.Stack)
				{
					ItemUpdatedEventEnd(i.ID,i.Count,i.Object,i.Type,i.IsFirstItem);
				}
		}
		/// <summary>
		/// An unknown sku logs an error and grants nothing. NoCheck lets a bought bundle bypass
		/// capacity, then the purchase is recorded, the player saved and the purchase tracked.
		/// </summary>
		public static void purchase(string sku)
		{
			var vg=BankAssets.getBundle(sku);
			if(vg==null)
			{
				Debug.LogError("not found good for "+sku);
				return;
			}
			Player.Current.Items.AddItem(new Item(vg.id, vg.amount),
			                             null,Plugins.StatisticTag.SHOP,
			                             ProcessMethod.NoCheck);
			BankAssets.addBuy(sku);
			Player.Current.Save();
			Plugins.Statistics.TrackPurchase(vg);
		}

		/// <summary>
		/// get item by name.
		/// </summary>
		/// <param name="pName">name of Item to return</param>
		/// <param name="where">list to search. if null - search all.</param>
		/// <returns>reference to Item in {@code where}</returns>
		public Item GetItem(string pName, IList<Item> where = null)
		{
			// A null list means the player's own inventory.
			if (where == null)
				where = items; //Default list

			//Search for it
			foreach (var item in where)
				if (item.name == pName)
					return item;

			Debug.Log("No item " + pName);
			return null;
		}

		/// <summary>
		/// Get Item by its ID
		/// </summary>
		protected Item GetItem(int pId, IList<Item> where = null)
		{
			if (where == null)
				where = items; //Default list
            
			foreach (var item in where)
				if (item.id == pId)
					return item;
			return null;
		}

		/// <summary>
		/// Create item if it is missed
		/// </summary>
		[NotNull]
		protected Item GetItemForced(int pId)
		{
			// Appends a zero-count entry for a missing id, so later lookups find the same object.
			var item = items.Find(t => t.id == pId);
			if (item == null)
			{
				item = new Item(pId, 0);
				items.Add(item);
			}
			return item;
		}

		/// <summary>
		/// Returns all player items according to requested category.
		/// </summary>
		[NotNull]
		public List<Item> GetItemTypesByCategory(ItemCategory category)
		{
			// Returns copies, and only of entries with a positive count.
			var list = new List<Item>();

			for (var i = 0; i < items.Count; ++i)
			{
				if (items[i].Category == category && items[i].Count > 0)
				{
					list.Add(new Item(items[i]));
				}
			}
            
			return list;
		}


		public static int ResourceRubyEquivalent(int pId, int pCount)
		{
			// Returns the count as given; the id does not change the result.
			return pCount;
		}

		/// <summary>
		/// Example with storage at 50, maxCapacity 70, Size 60 and adding 30: the total of 80
		/// exceeds 70, so Reject shows the extend dialog and returns false, Truncate adds 20 and
		/// shows the dialog, and NoCheck adds all 30.
		/// </summary>
		public bool AddItem(int pId, int pCount, GameObject obj, Plugins.StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{

			Item item = GetItemForced(pId);

			// Weightless items skip every capacity check.
			if (!item.IsWeightless)
			{
				var totalCount = StorageItemsCount() + pCount;
                
				if (totalCount > item.maxCapacity)
				{
					if (pMethod == ProcessMethod.Truncate)
					{
						// pCount is overwritten, so the events below report the truncated amount.
						pCount = item.maxCapacity - StorageItemsCount();

						if (pCount > 0)
						{
							item += pCount;

							if (totalCount > this.Size
                                && Player.Current.IsCurrent())
							{
								UIExtendStorageInterface.Show();
							}
						}
						else
						{ //cannot add
							if (Player.Current.IsCurrent())
							{
								UIExtendStorageInterface.Show();
							}
							return false;
						}
					}
					else if (pMethod == ProcessMethod.NoCheck)
					{
						item += pCount;
					}
					else
					{
						if (Player.Current.IsCurrent())
						{
							UIExtendStorageInterface.Show();
						}
						return false;
					}
				}
				else
				{ //Enought place for this item
					item += pCount;
					// Fits within maxCapacity but goes past Size: the items are added and the
					// current player still sees the extend dialog.
					if (totalCount > this.Size
					    && Player.Current.IsCurrent())
					{
						UIExtendStorageInterface.Show();
					}
				}
			}
			else //if we can't store in bag
			{
				item += pCount;
			}

			// The first-time flag is read before the id is marked as shown.
			var firstItem = shownItems.Length <= pId || !shownItems[pId];
			shownItems[pId] = true;
            
			OnItemsUpdate(pId, pCount, item.name, obj, pStatisticTag, _type, firstItem);

			// Experience is checked after the update events have fired.
			if (pId == ItemDatabase.instance.expId)
				PlayerExperience.check();

			return true;
		}

		public bool AddItem(Item item, GameObject obj, Plugins.StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{
			// Count is cast to int before it is passed on.
			return AddItem(item.id, (int)item.Count, obj, pStatisticTag, pMethod, _type);
		}

		/// <summary>
		/// Add list of items in
		/// </summary>
		/// <param name="items">Items.</param>
		/// <param name="obj">Object.</param>
		/// <param name="pMethod">Method to add</param>
		public bool AddItems(IList<Item> items, GameObject obj, Plugins.StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{
			// An empty or null list counts as success.
			if (items == null || items.Count == 0)
				return true;

			// The whole batch is checked before anything is added. On failure the dialog is shown
			// without the current-player check, and a visual event carries the last item's negated
			// count.
			if (!CanAddItems(items, pMethod))
			{
				UIExtendStorageInterface.Show();
				if (this.ItemUpdatedEventEnd != null)
					this.ItemUpdatedEventEnd(items.Last(null).id, -(int)items.Last(null).Count, obj, _type, false);
				return false;
			}

			foreach (var item in items)
			{
				// Null entries and non-positive counts are skipped.
				if (item == null || item.Count <= 0)
					continue;

				AddItem(item.id, (int)item.Count, obj, pStatisticTag, pMethod, _type);
			}

			return true;
		}

		/// <summary>
		/// Removing item from list
		/// </summary>
		/// <returns><c>true</c>, if items was removed, <c>false</c> otherwise.</returns>
		/// <param name="pId">Item ID</param>
		/// <param name="rate">Count to remove.</param>
		/// <param name="obj">Object.</param>
		public bool RemoveItem(int pId, int rate, GameObject obj, Plugins.StatisticTag pStatisticTag)
		{
			// Fails without raising any event when the item is missing or too few are held.
			Item item = GetItem(pId);

			//Cheking for count      
			if (item != null && ItemCount(pId) - rate >= 0)
			{
				//Prepare item for removing
				item -= rate;

				//update it
				OnItemsUpdate(pId, -rate, item.name, obj, pStatisticTag);

				return true;
			}

			return false;
		}

		public bool RemoveItem(ItemData _item, int rate, GameObject obj, Plugins.StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, rate, obj, pStatisticTag);
		}

		public bool RemoveItem(Item _item, int rate, GameObject obj, Plugins.StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, rate, obj, pStatisticTag);
		}

		public bool RemoveItem(Item _item, GameObject obj, Plugins.StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, (int)_item.Count, obj, pStatisticTag);
		}
        
		/// <summary>
		/// Runs two passes, checking every entry before removing any, so a failed check leaves the
		/// inventory unchanged.
		/// </summary>
		public bool RemoveItems(IList<Item> items, GameObject obj, Plugins.StatisticTag pStatisticTag)
		{
			//Проверить на колличество элементов
			foreach (var item in items)
			{
				if (ItemCount(item.id) < (int)item.Count)
					return false;
			}
			//remove em all
			foreach (var item in items)
			{
				RemoveItem(item.id, (int)item.Count, obj, pStatisticTag);
			}
			return true;
		}

		/// <summary>
		/// Number of items in inventory
		/// </summary>
		/// <param name="pId">Item ID</param>
		/// <returns>Number</returns>
		public int ItemCount(int pId)
		{
			// A missing item counts as 0.
			Item item = GetItem(pId);
			if (item != null)
				return (int)item.Count;

			return 0;
		}

		/// <summary>
		/// Number of items in concrete list
		/// </summary>
		/// <param name="pId">Item ID</param>
		/// <param name="where">Items list to count. Null if all items</param>
		/// <returns>Number</returns>
		public int ItemCount(int pId, IList<Item> items)
		{
			Item item = GetItem(pId, items);
			if (item != null)
				return (int)item.Count;

			return 0;
		}

		//Number of items in inventory
		public int itemCount(string pName)
		{
			Item item = GetItem(pName);
			if (item != null)
				return (int)item.Count;

			return 0;
		}

		/// <summary>
		/// Weightless items do not take up storage and are left out.
		/// </summary>
		public int totalCount()
		{
			var count = 0;
			foreach (var item in this.items)
			{
				if (!item.IsWeightless)
					count += (int)item.Count;
			}
			return count;
		}

		/// <summary>
		/// Directly sets new item count, bypassing all requrements.
		/// </summary>
		/// <param name="pId"></param>
		/// <param name="ncount"></param>
		public void SetItemCount(int pId, int ncount)
		{
			// Listeners run before the count is set, with the new total as value and an empty
			// name; GetItemForced creates the entry if it is missing.
			OnItemsUpdate(pId, ncount, string.Empty, null, Plugins.StatisticTag.NONE);
			Item item = GetItemForced(pId);
			if (item != null)
				item.Count = ncount;
		}

		/// <summary>
		/// Checks if there are enought items for current request
		/// </summary>
		/// <returns><c>true</c>, if remove items, <c>false</c> otherwise.</returns>
		/// <param name="items">request</param>
		/// <param name="rate">Multiplie price</param>
		public bool CanRemoveItems(IList<Item> items, int count = 1)
		{
			// count multiplies each price: 3 wood with count 4 needs 12. A null list passes.
			if (items != null)
				foreach (var item in items)
				{
					if (ItemCount(item.id) < (int)item.Count*count)
						return false;
				}
			return true;
		}

		public bool CanRemoveItem([CanBeNull] Item _item)
		{
			return _item != null && CanRemoveItem(_item.id, (int)_item.Count);
		}

		public bool CanRemoveItem(int _id, int _count)
		{
			return ItemCount(_id) >= _count;
		}

		/// <summary>
		/// Calculates not enough items and returns them as array. Yo yo yo, baby!
		/// </summary>
		/// <returns>The enought.</returns>
		[CanBeNull]
		public Item[] NotEnought(IList<Item> items)
		{
			// Returns the shortfall for each item, or null when nothing is short: holding 2 of a
			// required 5 yields an item of 3.
			List<Item> result = new List<Item>();

			foreach (var item in items)
			{
				int difference = ItemCount(item.id) - (int)item.Count;

				if (difference < 0)
					result.Add(new Item(item.id, -difference));
			}

			if (result.Count == 0)
				return null;

			return result.ToArray();
		}

		public int NotEnought(int pId, int totalCount)
		{
			// Clamped so that having enough gives 0, not a negative number.
			int result = totalCount - ItemCount(pId);
			return result > 0 ? result : 0;
		}

		/// <summary>
		/// Items without Data and weightless items always pass, and a maxCapacity of 0 counts as
		/// unlimited. Truncate only needs some room left. Reject and Discard need storage plus
		/// pCount to stay strictly below the cap: with 50 stored and a cap of 70, 19 passes and 20
		/// fails.
		/// </summary>
		public bool CanAddItem(int pId, int pCount, ProcessMethod pMethod = ProcessMethod.Reject)
		{
			switch (pMethod)
			{
				case ProcessMethod.Truncate:
					{
						Item item = GetItemForced(pId);
						if (item.Data == null
							|| item.IsWeightless
						)
							return true;

						return item.maxCapacity == 0 || item.maxCapacity - StorageItemsCount() > 0;
					}
				// Discard, as AddItem takes it, adds nothing that does not fit, as Reject does.
				case ProcessMethod.Discard:
				case ProcessMethod.Reject:
					{
						Item item = GetItemForced(pId);
						if (item.Data == null
							|| item.IsWeightless)
							return true;

						return item.maxCapacity == 0 || StorageItemsCount() + pCount < item.maxCapacity;
					}
				case ProcessMethod.NoCheck:
					{
						return true;
					}
				default:
					// An unknown method logs an error and falls through to false.
					Debug.LogError("Unknown method: " + pMethod);
					break;
			}
			return false;
		}

		/// <summary>
		/// pending adds the counts of earlier stored items, so each check sees the batch so far:
		/// with 50 stored and a cap of 70, items of 10 and 15 fail on the second, since 50 + 25 is
		/// not below 70. A null list fails.
		/// </summary>
		public bool CanAddItems(IList<Item> _items, ProcessMethod pMethod = ProcessMethod.Reject)
		{
			if (_items == null)
				return false;

			int pending = 0;
			foreach (var item in _items)
			{
				if (item == null || item.Count <= 0)
					continue;

				if (!CanAddItem(item.id, pending + (int)item.Count, pMethod))
					return false;

				if (item.Data != null && !item.IsWeightless)
					pending += (int)item.Count;
			}
			return true;
		}
		/// <summary>
		/// Clears the list so that Deserialize appends to an empty inventory.
		/// </summary>
		public override void BeforeDeserialize()
		{
			this.items.Clear();
		}
		/// <summary>
		/// Entries whose Data is null are dropped. When "i" is missing, defaults are cloned in, but
		/// an empty "i" array leaves the inventory empty. When "s" is missing or empty, the
		/// currencies, experience and every loaded item are marked as shown.
		/// </summary>
		public override void Deserialize(JsonObject _data)
		{
			//all items has id. id is index;
			this.shownItems=new bool[ItemDatabase.instance.maxID+1];

			var itemsData=_data.Get<JsonArray>("i",null);

			if (itemsData!=null)
			{
				foreach (JsonObject item in itemsData)
				{
					Item itemToAdd = new Item(item);

					if (itemToAdd.Data!=null)
					{
						items.Add(itemToAdd);
					}
				}
			}
			else
			{
				foreach (var item in this.itemsDefault)
				{
					this.items.Add(item.Clone());
				}
			}

			var shownItemsData = _data.Get<JsonArray>("s", null);

			if (shownItemsData == null || shownItemsData.Count == 0)
			{
				// добавление умолчательных и инициализация
				this.shownItems[ItemDatabase.instance.expId]=true;
				this.shownItems[ItemDatabase.instance.bankCurrencyId]=true;
				this.shownItems[ItemDatabase.instance.basicCurrencyId]=true;
				foreach(var i in this.items)
				{
					this.shownItems[i.id]=true;
				}
			}
			else
			{
				foreach(var i in shownItemsData)
				{
					var id = i.Cast(0);
					// Ids outside the array's range are ignored.
					if(this.shownItems.IsInRange(id))
					this.shownItems[id]=true;
				}
			}
			this.storageLevel = _data.Get<int>("lv", 0);
		}
		/// <summary>
		/// Zero-count items are not written, and shown ids are written from the highest id down.
		/// </summary>
		public override JsonObject Serialize()
		{
			JsonObject data = new JsonObject();

			JsonArray itemsToSave = new JsonArray();

			foreach (var item in items)
			{
				if (item!=null
					&&
					item.Count!=0)
				{
					itemsToSave.Add(item.Serialize());
				}
			}

			data["i"] = itemsToSave;
      
			// The length is only the starting capacity; the array receives just the ids that are
			// flagged.
			itemsToSave = new JsonArray(this.shownItems.Length);
			var length = this.shownItems.Length - 1;
			for (var i = length;
				i >= 0;
				i--)
			{
				if(this.shownItems[i])
					itemsToSave.Add(i);
			}

			data["s"] = itemsToSave;
			data.Add("lv", this.storageLevel);

			return data;
		}
	}

	///Every item required helper values. They need for secure data saving.
	[Serializable]
	public struct ProtectedValue
	{
		/// <summary>
		/// The count is stored as Value plus the cnt1 offset; the fields never hold the plain count
		/// alone.
		/// </summary>
		[SerializeField]
		private int Value;
		[SerializeField]
		private sbyte cnt1;

		/// <summary>
		/// A struct constructor must assign every field before it can use the count setter, so both
		/// fields are zeroed first.
		/// </summary>
		public ProtectedValue(int cnt)
		{
			Value = 0;
			cnt1 = 0;
			count = cnt;
		}

		/// <summary>
		/// The index into the offset table is static and shared by every ProtectedValue.
		/// </summary>
		private static int _randomNum=0;
		private static readonly sbyte[] _randomValues=new sbyte[]{1, -51, 110, 51, 2, 92, 123, 23, 94, 97,
			13, -55, -98, 53, 11, -80, -1, 1, 56, 14, -87, 23
		};
		private static sbyte random{
			get{
				// The modulo keeps the index inside the table.
				_randomNum=_randomNum++%_randomValues.Length;
				return _randomValues[_randomNum];
			}
		}
		//gatter for count
		public int count
		{
			get
			{ 
				return Value + cnt1;
			}
			set
			{
				// Takes an offset from the table and stores the remainder, so Value + cnt1 equals
				// the assigned count.
				cnt1 = random;
				Value = value - cnt1;
			}
		}

		/// <summary>
		/// Add and Dec go through the setter, which draws a new offset each time.
		/// </summary>
		public void Add(int cnt)
		{ 
			count += cnt; 
		}

		public void Dec(int cnt)
		{
			count-= cnt;
		}   

		public override string ToString()
		{
			return count.ToString();
		}

		/// <summary>
		/// The struct arrives as a copy, so the changed copy is returned and assigned back by the
		/// caller's ++ or --.
		/// </summary>
		public static ProtectedValue operator++(ProtectedValue _value)
		{
			_value.count++;
			return _value;
		}
		public static ProtectedValue operator--(ProtectedValue _value)
		{
			_value.count--;
			return _value;
		}
		/// <summary>
		/// These conversions let the struct be used as an int; converting from an int goes through
		/// the constructor and its setter.
		/// </summary>
		public static implicit operator int (ProtectedValue _value) 
		{
			return _value.count;
		}

		public static implicit operator ProtectedValue (int _value) 
		{
			return new ProtectedValue(_value);
		}

	}
}
