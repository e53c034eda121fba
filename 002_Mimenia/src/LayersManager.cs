// Layer masks for raycasts and the layer of clickable map objects. The project's layer list is not in the
// source; these are Unity's first user layers.
public static class LayersManager
{
	public const int clickableLayer = 8;
	public const int clickable = 1 << clickableLayer;
	public const int clicker = 1 << 9;
	public const int area = 1 << 10;
}
