using Mimenia.SDK.Items;
using Mimenia.SDK.Monetization;

namespace Mimenia.SDK.IAP
{
	// The bank's purchase: asks the store for the bundle's sku and delivers the bundle
	// (PlayerItems.purchase) only when the store answers paid; the store stand-in answers unpaid.
	public static class Bank
	{
		public static void Buy(virtualGood _good)
		{
			if (_good == null || string.IsNullOrEmpty(_good.sku))
				return;

			if (!Store.Purchase(_good.sku))
				return;

			PlayerItems.purchase(_good.sku);
		}
	}
}
