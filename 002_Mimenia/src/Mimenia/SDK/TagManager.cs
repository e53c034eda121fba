namespace Mimenia.SDK
{
	public static class TagManager
	{
		// A* node tags as the map code sets them: 0 free ground, 2 a road's sidewalk, 3 a footpath (town land).
		public enum TagTypes
		{
			Base = 0,
			Routes = 2,
			BaseExpandBlock = 3
		}
	}
}
