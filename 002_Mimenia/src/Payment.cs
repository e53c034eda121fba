/*
 * Charges the current player a price. A price made only of gems goes straight to a gem deduction;
 * any other price goes through a shortage check. When items are missing, a resources window offers
 * to cover the shortfall with gems priced by GetHardPrice. Accepting deducts those gems plus
 * whatever part of the price the player does own. Each gem payment sets DidPaid for half a second.
 * Results are reported through the optional accepted or declined callbacks, and a gem shortfall
 * opens the gem bank.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Monetization;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;


public static class Payment
{
	public delegate void EventHandler();

	private static Coroutine payment = null;
	private static GUIManager gui { get { return GUIManager.Instance; } }
	public static bool DidPaid { get; private set; }

	/// <summary>
	/// Restarting the timeout on every call keeps DidPaid true until 0.5 seconds after the latest
	/// gem payment. The coroutine runs on Player.Current.
	/// </summary>
	private static void DoPay()
	{
		DidPaid = true;

		if (payment != null)
		{
			Player.Current.StopCoroutine(payment);
		}

		payment = Player.Current.StartCoroutine(PayTimeout());
	}

	private static IEnumerator PayTimeout()
	{
		yield return new WaitForSeconds(0.5f);

		DidPaid = false;
		payment = null;
	}

	public static void Pay(Item		 		item,
						   StatisticTag		pStatisticTag,
						   EventHandler 	payAcceptedFunc = null,
						   EventHandler 	payDeclinedFunc = null,
						   GameObject 		obj = null)
	{
		var sItems = Player.Current.Items;

		// A gem price is charged directly. If the gems are not enough, the gem bank opens instead
		// of the resources window.
		if(item.id == sItems.Gems.id)
		{
			var pList = new List<Item>() { item };

			if(Player.Current.Items.CanRemoveItems(pList, 1))
			{
				Player.Current.Items.RemoveItems(pList, obj, pStatisticTag);

				DoPay();

				if(payAcceptedFunc != null)
					payAcceptedFunc();
			}
			else
			{
				UIBank.ShowGem(pStatisticTag);

				if(payDeclinedFunc != null)
					payDeclinedFunc();
			}
			
		}
		else
		{
			var pList = new List<Item>() { item };

			Pay(pList, pStatisticTag, payAcceptedFunc, payDeclinedFunc, obj);
		}
	}

	public static void Pay(IList<Item>	price, 
						   StatisticTag pStatisticTag,
						   EventHandler payAcceptedFunc = null, 
						   EventHandler payDeclinedFunc = null,
						   GameObject 	obj = null)
	{
		// A single-item gem price takes the same direct path as the Item overload. Every other
		// price, including multi-item prices that contain gems, falls through to the shortage
		// check.
		if (price.Count == 1)
		{
			var item = price[0];
			var sItems = Player.Current.Items;

			if (item.id == sItems.Gems.id)
			{
				var pList = new List<Item>() { item };

				if(Player.Current.Items.CanRemoveItems(pList, 1))
				{
					Player.Current.Items.RemoveItems(pList, obj, pStatisticTag);

					DoPay();
					
					if(payAcceptedFunc != null)
						payAcceptedFunc();
				}
				else
				{
					UIBank.ShowGem(pStatisticTag);

					if(payDeclinedFunc != null)
						payDeclinedFunc();
				}

				return;
			}
		}

		var resource = GetResourceShortage(price);

		// With no shortage the price is removed outright and DidPaid is left unchanged.
		if(resource.Count == 0)
		{
			Player.Current.Items.RemoveItems(price, obj, pStatisticTag);

			if(payAcceptedFunc != null)
				payAcceptedFunc();
		}
		else
		{
			var window = gui.GetWindow<UINeedResourcesInterface>();
			var hardPrice = GetHardPrice(resource);

			// The confirm callback rechecks the gem balance at click time. Declining the window
			// passes payDeclinedFunc straight through.
			window.Set(resource, hardPrice, pStatisticTag, () =>
			{
				var gemId = Player.Current.Items.Gems.id;
				var gemPrice = new List<Item>() { new Item(gemId, hardPrice) };

				if(Player.Current.Items.CanRemoveItems(gemPrice, 1))
				{
					DoPay();

					Player.Current.Items.RemoveItems(gemPrice, obj, pStatisticTag);
					// Removes the price without failing on a shortage: for each item, it takes the
					// full count if the player owns enough, otherwise everything the player holds.
					RemoveItems(price, pStatisticTag);

					window.Close(false);

					if(payAcceptedFunc != null)
						payAcceptedFunc();
				}
				else
				{
					UIBank.ShowGem(pStatisticTag);

					if(payDeclinedFunc != null)
						payDeclinedFunc();
				}
			}, payDeclinedFunc);

			window.Open();
		}
	}

	public static void PurchaseShortage(List<Item> 	 	items, 
										StatisticTag 	pStatisticTag, 
										EventHandler 	payAcceptedFunc = null, 
										EventHandler 	payDeclinedFunc = null,
										GameObject 		obj = null)
	{
		// Unlike Pay, this charges nothing when nothing is missing. It only buys the shortfall
		// with gems and adds those items to the inventory.
		var shortage = GetResourceShortage(items);

		if(shortage.Count == 0)
		{
			if(payAcceptedFunc != null)
				payAcceptedFunc();
		}
		else
		{
			var window    = gui.GetWindow<UINeedResourcesInterface>();
			var gemPrice = GetHardPrice(shortage);

			window.Set(shortage, gemPrice, pStatisticTag, () =>
				{
					var gemId    = Player.Current.Items.Gems.id;
					var gemItems = new List<Item>() { new Item(gemId, gemPrice) };

					if(Player.Current.Items.CanRemoveItems(gemItems, 1))
					{
						DoPay();

						Player.Current.Items.RemoveItems(gemItems, obj, pStatisticTag);
						Player.Current.Items.AddItems(shortage, null, pStatisticTag, ProcessMethod.NoCheck, DisplayType.Normal);

						window.Close(false);

						Statistics.TrackEvent("Monetization", "extend", "storage", "rubyAmount", gemPrice, "size", Player.Current.Items.NextSize);

						if(payAcceptedFunc != null)
							payAcceptedFunc();
					}
					else
					{
						UIBank.ShowGem(pStatisticTag);

						if(payDeclinedFunc != null)
							payDeclinedFunc();
					}
				}, payDeclinedFunc);


			window.Open();
		}
	}

	private static List<Item> GetResourceShortage(IList<Item> price)
	{
		var shortage = new List<Item>();

		foreach (var itemDef in price)
		{
			// Shortage is the required count minus the owned count. For example, a price of 50
			// with 30 owned gives 20. Items the player already covers are skipped, and an empty
			// price gives an empty list.
			var shortageCount = (int)itemDef.Count - Player.Current.Items.ItemCount(itemDef.id);

			if(shortageCount > 0)
				shortage.Add(new Item(itemDef.id, shortageCount));
		}

		return shortage;
	}

	public static int GetHardPrice(List<Item> items)
	{
		var hardPrice = 0;

		foreach (var item in items)
		{
			hardPrice += GetHardPrice(item);
		}

		return hardPrice;
	}

	public static int GetHardPrice(Item item)
	{
		// Coins and goods convert to gems. The basic currency uses the SoftToHard ratio, rounded
		// up; for example, 10 units at a ratio of 0.25 give ceil(2.5) = 3. The other of the two
		// uses GamePricing.CoinPrice. Any other item costs its count in gems.
		if (item.id == Player.Current.Items.Coins.id || item.id == Player.Current.Items.Goods.id)
			return item.id == ItemDatabase.instance.basicCurrencyId ? Mathf.CeilToInt((int)item.Count * ItemDatabase.instance.SoftToHard) : GamePricing.CoinPrice((int)item.Count);
		else
			return (int)item.Count;
	}

	public static int GetShortageHardPrice(List<Item> items)
	{
		var neededItems = GetResourceShortage(items);
		return GetHardPrice(neededItems);
	}

	private static void RemoveItems(IList<Item> items, StatisticTag	pStatisticTag)
	{
		foreach (var itemDef in items)
		{
			var shortageCount = (int)itemDef.Count - Player.Current.Items.ItemCount(itemDef.id);

			Player.Current.Items.RemoveItems(shortageCount <= 0 ? 
				new List<Item>() { new Item(itemDef.id, (int)itemDef.Count)} 
				: 
				new List<Item>() { new Item(itemDef.id, Player.Current.Items.ItemCount(itemDef.id)) }, 
				null, 
				pStatisticTag);
		}
	}
}
