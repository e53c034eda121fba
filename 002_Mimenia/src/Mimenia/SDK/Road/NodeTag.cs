namespace Mimenia.SDK.Road
{
	// A* node tags. 2 is the sidewalk tag TheRoad gives to a road tile's open edges (CitizenSpawner's SidewalkTag).
	public enum NodeTag
	{
		OF_TIER1 = 2
	}
}
