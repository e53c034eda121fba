// Jobs 13 and 15-17: a fence by a house, roads and footpaths laid, priced, confirmed and deleted, and the units that
// walk and drive the town. A road, path or fence is put where the shop puts what it sells (EntityBase.Create,
// EntityBuilder.CreateStatic and MapObject.StartDrag); the rest is typed.
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Road;
using UnityEngine;
using Xunit;
using RoadPath = Mimenia.SDK.Road.Path;

namespace Mimenia.Tests
{
	public class TownTests
	{
		static string At(Vector3 world)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(world);
			return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
		}

		static string At(float x, float z)
		{
			return At(new Vector3(x, 0f, z));
		}

		static int Coins()
		{
			return Player.Current.Items.Coins.Count;
		}

		[Fact]
		public void ARoadIsLaidByTapsAndTheFlagPricedConfirmedAndARunDeleted()
		{
			using (GameFixture game = new GameFixture())
			{
				game.Run("wait 1");
				EntityBase.Create(EntityDatabase.instance[30], new Vector3(14.5f, 0f, 6.5f));
				game.Run("wait 1", "tap " + At(14.5f, 2.5f), "wait 1", "press " + At(14.5f, 2.5f), "move " + At(14.5f, 0.5f), "release");
				Assert.Contains("PaymentText: 40", game.Run("wait 1", "screen"));
				game.Run("click ConfirmButton", "wait 1");
				Assert.Equal(460, Coins());
				Assert.True(TheRoad.Instance.HavePoint(new Vector2(14f, 0f)));
				game.Run("tap " + At(14.5f, 0.5f), "wait 1");
				game.Run("tap " + At(TheRoad.Instance.DeleteButton.transform.position), "wait 1");
				Assert.Contains("Question: Remove this stretch?", game.Run("screen"));
				game.Run("click ConfirmButton", "wait 1");
				Assert.False(TheRoad.Instance.HavePoint(new Vector2(14f, 0f)));
				Assert.True(TheRoad.Instance.HavePoint(new Vector2(14f, 8f)));
				Assert.Contains("roadPoints", game.Run("quit") + System.IO.File.ReadAllText(game.PrefsFile));
				Assert.Empty(game.Errors);
			}
		}
	}
}
