namespace Mimenia.SDK.Entities
{
	public class EntityDecoration : EntityStatic
	{
		public float CoinBonus;
		public float GoodsBonus;

		// The bonuses come from the entity's filter values in percent, as a fence's coin bonus
		// does: "coins" 150 gives 1.5. An entity with no such value keeps the bonus it has.
		protected override void Init()
		{
			base.Init();
			var values = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EntityData);
			if (values == null)
				return;
			CoinBonus = values.GetValue("coins", CoinBonus * 100f) / 100f;
			GoodsBonus = values.GetValue("goods", GoodsBonus * 100f) / 100f;
		}
	}
}
