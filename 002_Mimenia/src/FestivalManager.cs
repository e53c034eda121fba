using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

// The festival market: goods bought from the festival (restocked at set hours or for gems) and
// goods sold to it, paid in coins once the export time has passed.
public class FestivalManager : MonoBehaviour
{
	// An item of the festival's stock, marked once bought.
	public class ItemFlagged : Item
	{
		public bool IsBought;

		public ItemFlagged(int _id, int _count) : base(_id, _count)
		{
		}
	}

	public static FestivalManager Instance;

	private const string SaveKey = "festival";

	[Tooltip("Уровень, с которого открывается фестиваль")]
	public int Level = 8;
	public List<int> RestockHours = new List<int> { 0, 8, 16 };
	public int SpeedPrice = 5;
	public int StockCount = 4;
	[Tooltip("Секунд экспорта на единицу товара")]
	public float SecondsPerItem = 30f;
	public float BuyPriceRate = 1.5f;
	public float SellPriceRate = 1.2f;

	public List<ItemFlagged> Items = new List<ItemFlagged>();

	// The coins of the last sale and the Clocks time they are ready at.
	private Item pendingCoins;
	private long pendingTime;
	// When the stock was made (DateTime.Now, as the restock hours are the clock's).
	private DateTime stockTime;

	public Item PendingCoins
	{
		get { return pendingCoins; }
	}

	public bool IsAvailable
	{
		get { return Player.Current != null && Player.Current.level >= Level && Player.Current.Quests.FestivalIsRepaired; }
	}

	private void Awake()
	{
		Instance = this;
		Player.OnAfterLoaded += OnAfterLoaded;
		PlayerData.SerializationSubscribe<JsonObject>(SaveKey, Serialize, Deserialize);
	}

	private void OnDestroy()
	{
		Player.OnAfterLoaded -= OnAfterLoaded;
		PlayerData.SerializationUnsubscribe(SaveKey);
	}

	// The coins of the sale, their time and the stock are kept in the profile.
	private JsonObject Serialize(Player _player)
	{
		var stock = new JsonArray();
		foreach (var item in Items)
		{
			var data = item.Serialize();
			data["b"] = item.IsBought;
			stock.Add(data);
		}
		var result = new JsonObject();
		result["c"] = pendingCoins != null ? pendingCoins.Serialize() : null;
		result["t"] = pendingTime;
		result["s"] = stock;
		result["st"] = stockTime.ToBinary();
		return result;
	}

	private void Deserialize(Player _player, JsonObject _data)
	{
		if (_player != Player.Current)
			return;
		Items.Clear();
		var coins = JSONHelper.Get(_data, "c", (JsonObject)null);
		pendingCoins = coins != null ? new Item(coins) : null;
		pendingTime = JSONHelper.Get(_data, "t", 0L);
		// A profile saved without the stock's time had made it by its last save.
		stockTime = DateTime.FromBinary(JSONHelper.Get(_data, "st", _player.LastSave.ToBinary()));
		var stock = JSONHelper.Get(_data, "s", (JsonArray)null);
		if (stock != null)
			foreach (var element in stock)
			{
				var item = new Item((JsonObject)element);
				Items.Add(new ItemFlagged(item.id, (int)item.Count) { IsBought = JSONHelper.Get((JsonObject)element, "b", false) });
			}
	}

	// The market is stocked once the player's profile is there.
	private void OnAfterLoaded(Player _player, bool _switched)
	{
		if (_player.IsCurrent())
			Restock();
	}

	// A new stock when there is none or one of RestockHours has passed since it was made.
	public void Restock()
	{
		if (Items.Count == 0 || RestockHours.Exists(hour => Player.IsTimeReached(stockTime, hour)))
			GenerateItems();
	}

	// A new stock of StockCount goods the player can produce.
	public void GenerateItems()
	{
		Items.Clear();
		stockTime = DateTime.Now;
		var ids = new List<int>();
		foreach (var entry in ItemDatabase.instance.entries)
		{
			var data = entry as ItemData;
			if (data != null && data.Category == ItemCategory.Resource && data.CanBeProduced(Player.Current))
				ids.Add(data.id);
		}
		while (ids.Count > 0 && Items.Count < StockCount)
		{
			var index = UnityEngine.Random.Range(0, ids.Count);
			Items.Add(new ItemFlagged(ids[index], UnityEngine.Random.Range(1, 6)));
			ids.RemoveAt(index);
		}
	}

	public Item GetBuyPrice(ItemFlagged _item)
	{
		var price = Mathf.Max(1, Mathf.RoundToInt(_item.Data.BasicPrice * BuyPriceRate * (int)_item.Count));
		return new Item(Player.Current.Items.Coins.id, price);
	}

	public Item GetSellPrice(Item _item)
	{
		var price = Mathf.Max(1, Mathf.RoundToInt(_item.Data.BasicPrice * SellPriceRate * (int)_item.Count));
		return new Item(Player.Current.Items.Coins.id, price);
	}

	public float GetWaitTime(List<Item> _items)
	{
		var count = 0;
		foreach (var item in _items)
			count += (int)item.Count;
		return count * SecondsPerItem;
	}

	// Pays the price in coins and takes the item; _free skips the payment.
	public bool Buy(ItemFlagged _item, bool _free)
	{
		if (_item == null || _item.IsBought)
			return false;
		var items = Player.Current.Items;
		if (!items.CanAddItems(new List<Item> { _item }, ProcessMethod.Reject))
			return false;
		if (!_free && !items.RemoveItem(GetBuyPrice(_item), null, StatisticTag.Festival))
			return false;
		items.AddItem(new Item(_item.id, (int)_item.Count), null, StatisticTag.Festival, ProcessMethod.NoCheck);
		_item.IsBought = true;
		return true;
	}

	// Takes the goods; their coins are ready after GetWaitTime. Only one sale runs at a time.
	public bool Sell(List<Item> _items)
	{
		if (_items == null || _items.Count == 0 || pendingCoins != null)
			return false;
		var items = Player.Current.Items;
		if (!items.CanRemoveItems(_items))
			return false;
		var coins = 0;
		foreach (var item in _items)
			coins += (int)GetSellPrice(item).Count;
		items.RemoveItems(_items, null, StatisticTag.Festival);
		pendingCoins = new Item(items.Coins.id, coins);
		pendingTime = Clocks.time + (long)GetWaitTime(_items);
		return true;
	}

	// The coins of the sale, once its time has passed.
	public bool GetReward(Item _item)
	{
		if (pendingCoins == null || Clocks.time < pendingTime)
			return false;
		Player.Current.Items.AddItem(pendingCoins, null, StatisticTag.Festival, ProcessMethod.NoCheck);
		pendingCoins = null;
		return true;
	}
}
