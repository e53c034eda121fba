using System;

namespace Mimenia.SDK.IAP
{
	// A bank bundle: what one store product (sku) credits. Read from the bank's data
	// (BankBundles); the price is the store's display text.
	[Serializable]
	public class virtualGood
	{
		public string sku;
		// The item credited and how many of it.
		public int id;
		public int amount;
		public string price;
		// The bank page that lists it ("gems", ...).
		public string page;
		// The analytics tag of the bundle.
		public string tag;
		// The badge the bank shows on it.
		public BundleBanner showBanner;
	}
}
