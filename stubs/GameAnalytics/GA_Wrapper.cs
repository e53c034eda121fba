// Stand-in for the GameAnalytics SDK's GA_Wrapper: sends nothing; it keeps the business events it is given, in order,
// for a caller to read back.
using System.Collections.Generic;

namespace GameAnalyticsSDK.Wrapper
{
	public static class GA_Wrapper
	{
		public sealed class BusinessEvent
		{
			public string Currency;
			public int Amount;
			public string ItemType;
			public string ItemId;
			public string CartType;
			public string Receipt;
			public string Store;
			public string Signature;
		}

		public static readonly List<BusinessEvent> BusinessEvents = new List<BusinessEvent>();

		public static void AddBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
		{
			AddBusinessEventWithReceipt(currency, amount, itemType, itemId, cartType, null, null, null);
		}

		public static void AddBusinessEventWithReceipt(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string store, string signature)
		{
			BusinessEvents.Add(new BusinessEvent
			{
				Currency = currency,
				Amount = amount,
				ItemType = itemType,
				ItemId = itemId,
				CartType = cartType,
				Receipt = receipt,
				Store = store,
				Signature = signature
			});
		}
	}
}
