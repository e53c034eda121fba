using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;

namespace Mimenia.SDK.Buildings
{
	// The road works of the city: the entity whose shop pack prices one tile of road or path.
	// TheRoad and Path charge new tiles through it.
	public class EntityRoadBuilder : EntityBase
	{
		// Hands itself to the road it lays ("path" lays the footpath) as the builder that prices its tiles. The city's
		// own builder (a default entity) only does that; a bought one then starts the edit where it was put and leaves
		// the city, as what it buys are the tiles.
		public override void Start()
		{
			RoadBase road = EntityData.name == "path" ? (RoadBase)Path.Instance : TheRoad.Instance;
			road.RoadBuilder = this;
			if (IsDefault)
				return;
			if (road is Path)
				((Path)road).AddPoint(ViewObjectWorldPosition);
			else
				((TheRoad)road).AddPoint(ViewObjectWorldPosition);
			Destroy();
		}

		// The price tier for the player now.
		public EntityBuildData Pack
		{
			get { return EntityData.GetPackLast(Player) ?? new EntityBuildData(); }
		}

		// Charges _tileCount tiles. True when the price was taken at once (or there was nothing to
		// pay); otherwise false, and Payment settles the shortage and calls _onDone, or _onFail
		// when the player declines.
		public bool TakeMoney(int _tileCount, Payment.EventHandler _onDone, Payment.EventHandler _onFail)
		{
			EntityBuildData pack = Pack;
			if (_tileCount <= 0 || pack.price <= 0) return true;

			List<Item> price = new List<Item> { new Item(pack.itemType, pack.price * _tileCount) };
			StatisticTag tag = Statistics.GetTagForCat(StatisticTag.SHOP, EntityCategory.Road);
			if (Player.Items.CanRemoveItems(price) && Player.Items.RemoveItems(price, ViewGameObject, tag))
				return true;

			Payment.Pay(price, tag, _onDone, _onFail, ViewGameObject);
			return false;
		}
	}
}
