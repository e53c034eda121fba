using UnityEngine;

namespace Mimenia.SDK.Plugins
{
	// The Tapjoy offerwall ("free crystals"). There is no offerwall here: showing it is only
	// recorded, and no offer is ever completed, so nothing is credited.
	public static class TapjoyMimenia
	{
		public static int OffersShown { get; private set; }

		public static void ShowOffers()
		{
			OffersShown++;
			Debug.Log("TapjoyMimenia: offerwall asked; there is no offerwall here.");
		}
	}
}
