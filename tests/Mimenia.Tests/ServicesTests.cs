// Job 45: analytics, Tapjoy and the purchase-validation data run against their plain stand-ins; the data stays scrambled.
using System;
using GameAnalyticsSDK.Events;
using GameAnalyticsSDK.Wrapper;
using TapjoyUnity;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using Xunit;

namespace Mimenia.Tests
{
	public class ServicesTests
	{
		[Fact]
		public void BusinessEventsReachAnalyticsAndTapjoyBindsOnWakeButReceiptDataIsNotDecoded()
		{
			using (GameFixture game = new GameFixture())
			{
				GA_Wrapper.BusinessEvents.Clear();
				GA_Business.NewEventGooglePlay("USD", 99, "gems", "pack1", "bank", "receipt", "signature");
				GA_Business.NewEvent("USD", 199, "gems", "pack2", "bank");
				Assert.Equal(new[] { "google_play", null }, GA_Wrapper.BusinessEvents.ConvertAll(e => e.Store));
				Assert.Equal(199, GA_Wrapper.BusinessEvents[1].Amount);

				Assert.NotNull(UnityEngine.Object.FindObjectOfType<TapjoyUnityInit>());
				new GameObject("Tapjoy", typeof(TapjoyUnityInit));
				Assert.True(ApiBindingAndroid.Installed);
				Assert.Equal("", new TapjoyCallbacksSample().GetFyberUserId());

				Assert.Throws<NotSupportedException>(() => AppleTangle.Data());
				Assert.Throws<NotSupportedException>(() => GooglePlayTangle.Data());
			}
		}
	}
}
