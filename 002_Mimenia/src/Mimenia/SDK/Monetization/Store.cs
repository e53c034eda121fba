using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Monetization
{
	// The app store stand-in. There is no store here: every purchase asked is recorded and answered
	// unpaid, unless a test sets AnswerPaid, which makes it answer paid.
	public static class Store
	{
		// The skus asked, in order.
		public static readonly List<string> Requests = new List<string>();

		public static bool AnswerPaid;

		// Whether the store took the payment for _sku.
		public static bool Purchase(string _sku)
		{
			Requests.Add(_sku);
			if (!AnswerPaid)
				Debug.Log("Store: " + _sku + " answered unpaid.");
			return AnswerPaid;
		}
	}
}
