/// <summary>
/// Animation states a farm building plays: idle, grow, harvest, ready.
/// </summary>
public enum FarmBarmAnimState
{
	idle,
	grow,
	harvest,
	ready
}
