// The banner window's weighted pick, a language set reaching its receivers, the debug keys and helpers.
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.GUI;
using UnityEngine;
using Xunit;

namespace Mimenia.Tests
{
	public class WindowsLanguageDebugTests
	{
		sealed class Receiver : LanguageReciever
		{
			/// <summary>
			/// Every ChangedLanguage call is recorded in order, so a repeated or missing notice
			/// shows up in the assertions.
			/// </summary>
			public readonly List<LanguageCode> Heard = new List<LanguageCode>();

			public override void ChangedLanguage(LanguageCode _code)
			{
				Heard.Add(_code);
			}
		}

		[Fact]
		public void TheBannerWindowShowsAShippedBannerAndItsClickOpensTheLink()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				WindowBase.Open<BannerRouterWindow>();
				string screen = game.Run("wait 0.1", "screen");
				Assert.Contains("[BannerRouterWindow]", screen);
				// The window logs the shown banner's check value as the last event, and the screen
				// must show that same value.
				string check = BannerRouter.Events.Last().Value;
				Assert.Contains(" shows " + check, screen);
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheBannersArePickedByTheirSharesAndWithNoneTheRunEnds()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				List<LoadedFile> shipped = BannerRouter.banners;
				// The shipped shares are 30 and 70.
				Assert.Equal(new[] { "30", "70" }, shipped.Select(b => b.parameters[FileParam.PERCENT]));
				BannerRouter.Events.Clear();
				// A fixed seed makes the 400 picks repeat from run to run. At 30% the expected
				// count is 120, inside 90 to 160.
				UnityEngine.Random.seed = 11;
				for (int i = 0; i < 400; i++)
				{
					WindowBase.Open<BannerRouterWindow>();
					GUIManager.Instance.CloseAllWindows(false);
				}
				int first = BannerRouter.Events.Count(e => e.Value == shipped[0].check);
				Assert.InRange(first, 90, 160);
				// Every open logs exactly one event, so the second banner gets all the rest.
				Assert.Equal(400 - first, BannerRouter.Events.Count(e => e.Value == shipped[1].check));
				try
				{
					BannerRouter.SetBanners(new List<LoadedFile>());
					WindowBase.Open<BannerRouterWindow>();
					Assert.Empty(WindowBase.OpenedWindows);
					// With no banners no window opens, and Execute returns false because the run
					// has ended.
					Assert.False(game.Game.Execute("wait 0.1"));
				}
				finally
				{
					// The shipped list is restored even when an assertion above fails.
					BannerRouter.SetBanners(shipped);
				}
			}
		}

		[Fact]
		public void SettingTheLanguageLoadsItsFileAndReachesEveryEnabledReceiver()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				Receiver on = new GameObject("On").AddComponent<Receiver>();
				Receiver off = new GameObject("Off").AddComponent<Receiver>();
				// A disabled receiver must hear nothing.
				off.enabled = false;
				Language.Code = "en";
				// Exactly one notice, with en.
				Assert.Equal(new[] { LanguageCode.en }, on.Heard);
				Assert.Empty(off.Heard);
				Assert.Equal("Your friend's city could not be loaded.", Language.Get("friendError"));
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void TheDebugKeysSendParticlesAndStartAFreshProfileTheTestButtonHidesAndTheDebugObjectLogsItsDisable()
		{
			using (GameFixture game = new GameFixture(tutorial: true))
			{
				game.Run("wait 1");
				int before = Object.FindObjectsOfType<AttractedParticles>().Length;
				// Each of the two keys adds one AttractedParticles object.
				game.Run("key Alpha3", "key Alpha4");
				Assert.Equal(before + 2, Object.FindObjectsOfType<AttractedParticles>().Length);
				Assert.Contains("No active button named TestButton", game.Run("click TestButton"));
				Assert.Empty(game.Errors);
				Player.Current.Items.AddItem(0, 100, null, Mimenia.SDK.Plugins.StatisticTag.Test);
				// The extra 100 coins would make 600, so the 500 read after Alpha0 shows a new
				// profile rather than the old one kept.
				game.Run("click nextButton", "click nextButton");
				// The reloaded scene starts as a first start does: its HUD shows the new profile, its tutorial begins, and
				// the destroyed scene's objects answer no event.
				string screen = game.Run("key Alpha0", "wait 3", "screen");
				Assert.True(Player.Current.IsNewProfile);
				Assert.Equal(500, (int)Player.Current.Items.Coins.Count);
				// Only the one "Disabled: Debug" line ends with ": Debug". No other line with that
				// ending is logged, and the line is not logged twice.
				Assert.Equal(new[] { "Disabled: Debug" }, UnityEngine.Debug.Logged.Select(l => l.Value).Where(l => l.EndsWith(": Debug")));
				Assert.Contains("coinsCountText: 500", screen);
				Assert.Contains("text: " + Language.Get("tut_welcome"), screen);
				Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
			}
		}
	}
}
