// Sign-in, a friend's city and the cloud save, against the game server stand-in; the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Xunit;

namespace Mimenia.Tests
{
	public class OnlineTests
	{
		// The user signs in through the friends window (after the commands given) and quits; the next start is signed
		// in as it wakes and sends the saved profile to the server. The user's PlayerPrefs file.
		static string Upload(string user, params string[] commands)
		{
			GameServerFixture.User(user);
			string prefs;
			using (GameFixture game = new GameFixture())
			{
				prefs = game.PrefsFile;
				game.Run("wait 1");
				game.Run(commands);
				game.Run("click friendsButton", "click facebookButton", "quit");
			}
			using (GameFixture game = new GameFixture(prefs))
				game.Run("wait 1", "quit");
			return prefs;
		}

		static string SignIn(GameFixture game)
		{
			return game.Run("click friendsButton", "click facebookButton", "wait 1", "screen");
		}

		[Fact]
		public void ASignedInUserVisitsAFriendsCityFromTheFriendsWindowAndComesHome()
		{
			using (new GameServerFixture())
			{
				Upload("bob:Bob");
				GameServerFixture.User("alice:Alice", "bob:Bob");
				string prefs;
				using (GameFixture game = new GameFixture())
				{
					prefs = game.PrefsFile;
					game.Run("wait 1");
					// Level 2 starts Alice's special offer, which runs while she visits.
					QuestTests.ReachLevel(game, 2);
					Assert.Contains("name: Bob", SignIn(game));
					// The first press asks the server whether Bob has a city, and once it answers his row shows his reward
					// ready; the next press goes there.
					Assert.Contains("text: Your friend's city is not available yet.", game.Run("click inviteButton", "screen"));
					Assert.Contains("reward shows reward", game.Run("wait 1", "screen"));
					Assert.Contains("In the city of Bob", game.Run("click inviteButton", "wait 2", "screen"));
					string home = game.Run("click shopButton", "wait 2", "screen");
					Assert.DoesNotContain("In the city of", home);
					Assert.Contains("specialOfferTime: ", home);
					game.Run("quit");
					Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				}
				// The quit saved her city with the offer running.
				using (GameFixture game = new GameFixture(prefs))
					Assert.Contains("specialOfferTime: ", game.Run("wait 2", "screen"));
			}
		}

		[Fact]
		public void AfterSignInANewerCloudProfileIsOfferedPreviewedThenRevertedOrReplaced()
		{
			using (new GameServerFixture())
			{
				Upload("bob:Bob", "click renameCityButton", "type Bobtown", "click okButton");
				GameServerFixture.User("bob:Bob");
				using (GameFixture game = new GameFixture())
				{
					game.Run("wait 1", "click renameCityButton", "type Second", "click okButton");
					Assert.Contains("There is a newer savegame in the Cloud", SignIn(game));
					string preview = game.Run("click Preview", "wait 6", "screen");
					Assert.Contains("nameText: Bobtown", preview);
					Assert.Contains("[Replace] [Wait] [Cancel]", preview);
					Assert.Contains("nameText: Second", game.Run("click Cancel", "wait 1", "screen"));
					Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				}
				string prefs;
				using (GameFixture game = new GameFixture())
				{
					prefs = game.PrefsFile;
					game.Run("wait 1");
					SignIn(game);
					game.Run("click Preview", "wait 6", "click Replace", "quit");
				}
				using (GameFixture game = new GameFixture(prefs))
					Assert.Contains("nameText: Bobtown", game.Run("wait 1", "screen"));
			}
		}

		// Offered when the server's profile is newer or of a higher level than the one played; not when it is neither.
		[Fact]
		public void OnlyANewerOrHigherCloudProfileIsOffered()
		{
			using (new GameServerFixture())
			{
				Upload("bob:Bob");
				string danPrefs = Upload("dan:Dan");
				using (GameFixture dan = new GameFixture(danPrefs))
				{
					dan.Run("wait 1");
					Player.Current.Items.AddItem(ItemDatabase.instance.expId, 350, null, StatisticTag.NONE);
					dan.Run("wait 1", "quit");
				}
				// Dan's next start sends his city, now at level 3.
				using (GameFixture dan = new GameFixture(danPrefs))
					dan.Run("wait 1", "quit");
				foreach (string user in new[] { "bob:Bob", "dan:Dan" })
				{
					GameServerFixture.User(null);
					string prefs;
					using (GameFixture game = new GameFixture())
					{
						prefs = game.PrefsFile;
						game.Run("wait 1");
						// Saved surely later than the server's copy, whose times are whole seconds.
						System.Threading.Thread.Sleep(1100);
						game.Run("quit");
					}
					GameServerFixture.User(user);
					using (GameFixture game = new GameFixture(prefs))
					{
						game.Run("wait 1");
						bool offered = SignIn(game).Contains("There is a newer savegame in the Cloud");
						Assert.Equal(user == "dan:Dan", offered);
					}
				}
			}
		}

		// The social quest (the HUD's fbButton from level 6): its stages pay only in order; the sign-in's second press
		// pays 3 gems, the page liked (its address opened) 5, and the friends' stage with fewer than three friends sends
		// an invite and closes, with three pays 10 and the HUD's button goes.
		[Fact]
		public void TheSocialQuestsStagesPayInOrder()
		{
			using (new GameServerFixture())
			{
				GameServerFixture.User("alice:Alice", "bob:Bob");
				string prefs;
				int gems, invites = SocialManager.AppRequests;
				using (GameFixture game = new GameFixture())
				{
					prefs = game.PrefsFile;
					game.Run("wait 1");
					QuestTests.ReachLevel(game, 6);
					gems = Player.Current.Items.Gems.Count;
					game.Run("click fbButton", "click Like our page", "click Log in with Facebook");
					Assert.Equal("alice", SocialManager.id);
					Assert.Equal(gems, (int)Player.Current.Items.Gems.Count);
					game.Run("click Log in with Facebook");
					Assert.Equal(gems + 3, (int)Player.Current.Items.Gems.Count);
					Assert.Contains("Opened https://www.facebook.com/", game.Run("click Like our page"));
					Assert.Equal(gems + 8, (int)Player.Current.Items.Gems.Count);
					game.Run("click Play with three friends");
					Assert.Empty(WindowBase.OpenedWindows);
					Assert.Equal(invites + 1, SocialManager.AppRequests);
					Assert.Equal(gems + 8, (int)Player.Current.Items.Gems.Count);
					game.Run("quit");
				}
				GameServerFixture.User("alice:Alice", "bob:Bob,carol:Carol,dan:Dan");
				using (GameFixture game = new GameFixture(prefs))
				{
					game.Run("wait 1", "click fbButton", "click Play with three friends");
					Assert.Equal(gems + 18, (int)Player.Current.Items.Gems.Count);
					Assert.Contains("No active button named fbButton", game.Run("click fbButton"));
					Assert.True(game.Errors.Length == 0, string.Join("\n", game.Errors));
				}
			}
		}

		[Fact]
		public void NoUserSetRefusesTheSignInAndAFriendWithoutAValidCityIsUnavailable()
		{
			using (GameServerFixture server = new GameServerFixture())
			{
				using (GameFixture game = new GameFixture())
				{
					game.Run("wait 1");
					SignIn(game);
					Assert.Null(SocialManager.player);
					Assert.Contains(UnityEngine.Debug.Logged, l => l.Value.Contains("login refused"));
				}
				// Carl has no city; Dora's was signed for another player, so its signature check fails.
				new HttpClient().PostAsync(System.Environment.GetEnvironmentVariable("MIMENIA_SERVER") + "profiles/dora",
					new ByteArrayContent(new zipLoader().getZip("alice", new Dictionary<string, string> { { "lvl", "5" } }))).Wait();
				foreach (string friend in new[] { "carl:Carl", "dora:Dora" })
				{
					GameServerFixture.User("alice:Alice", friend);
					using (GameFixture game = new GameFixture())
					{
						game.Run("wait 1");
						SignIn(game);
						string screen = game.Run("click inviteButton", "wait 1", "click inviteButton", "wait 2", "screen");
						Assert.DoesNotContain("In the city of", screen);
						Assert.Equal(SocialManager.SocialData.SaveStatus.Unavailable, SocialManager.friends.Single().Status);
						Assert.Equal(friend == "dora:Dora", game.Errors.Any(e => e.Contains("Profile from the server is broken: dora")));
					}
				}
			}
		}
	}
}
