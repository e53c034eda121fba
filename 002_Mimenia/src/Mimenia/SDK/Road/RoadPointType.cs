namespace Mimenia.SDK.Road
{
	// Road tiles are the sum of their neighbours (right 1, left 2, below 4, above 8); the Cross types lie past 15.
	public enum RoadPointType : byte
	{
		None = 0,
		Right = 1,
		Left = 2,
		LineLR = 3,
		Bottom = 4,
		Top = 8,
		LineUD = 12,
		CrossLR = 16,
		CrossTB = 17,
		CrossLeft = 18,
		CrossRight = 19,
		CrossTop = 20,
		CrossBottom = 21,
		CrossRailway = 22
	}
}
