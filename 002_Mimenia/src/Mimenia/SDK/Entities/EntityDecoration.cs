namespace Mimenia.SDK.Entities
{
	public class EntityDecoration : EntityStatic
	{
		public float CoinBonus;
		public float GoodsBonus;
	}
}
