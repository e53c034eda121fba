namespace Mimenia.SDK
{
	// In the order of ShopWindow's price sprite slots.
	public enum SpritesEnum
	{
		People,
		Timer,
		MaxPeople
	}
}
