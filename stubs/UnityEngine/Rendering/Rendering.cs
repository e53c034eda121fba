// Stand-in for the UnityEngine.Rendering namespace, which the game imports; the camera enums it names live in UnityEngine.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}
}
