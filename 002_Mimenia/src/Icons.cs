/// <summary>
/// Names of the icons the interface can show.
/// </summary>
public enum Icons
{
	area,
	basket,
	citizen,
	coinIcon,
	goodsIcon,
	hand,
	handPoint
}
