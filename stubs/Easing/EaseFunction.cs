// Stand-in for the Easing library: the type of an easing function, from start to end at value (0 to 1).
namespace Easing
{
	public delegate float EaseFunction(float start, float end, float value);
}
