// Stand-in for Candlelight's TextureX: texture helpers. The engine stand-in keeps no pixels, so a readable copy is a
// new texture of the same size and name.
using UnityEngine;

namespace Candlelight
{
	public static class TextureX
	{
		public static Texture2D GetReadableCopy(Texture2D texture)
		{
			return new Texture2D(texture.width, texture.height) { name = texture.name };
		}
	}
}
