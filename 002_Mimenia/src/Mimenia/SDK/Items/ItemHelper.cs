using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	public static class ItemHelper
	{
		// Each rate times the price, rounded down; entries that come to nothing are left out. A
		// rate of 0.05 per coin on a price of 250 gives 12 items.
		public static Item[] Convert(ItemFloat[] _rates, int _price)
		{
			List<Item> result = new List<Item>();
			if (_rates == null) return result.ToArray();
			foreach (ItemFloat rate in _rates)
			{
				if (rate == null || rate.Data == null) continue;
				int count = Mathf.FloorToInt(rate.Count * _price);
				if (count > 0) result.Add(new Item(rate.Data, count));
			}
			return result.ToArray();
		}
	}
}
