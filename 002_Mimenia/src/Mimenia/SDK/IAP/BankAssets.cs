using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	// The bundles by store sku, and the purchases delivered on this device (kept in PlayerPrefs).
	public static class BankAssets
	{
		private const string BuysKey = "bank_buys_";

		// The bundle sold under _sku, or null.
		public static virtualGood getBundle(string _sku)
		{
			if (string.IsNullOrEmpty(_sku))
				return null;

			return BankBundles.list.Find(_good => _good.sku == _sku);
		}

		// Records one delivered purchase of _sku.
		public static void addBuy(string _sku)
		{
			PlayerPrefs.SetInt(BuysKey + _sku, getBuys(_sku) + 1);
			PlayerPrefs.Save();
		}

		// How many purchases of _sku were delivered.
		public static int getBuys(string _sku)
		{
			return PlayerPrefs.GetInt(BuysKey + _sku, 0);
		}
	}
}
