// Stand-in for UnityEngine.UI.RawImage: a Graphic showing a texture (a friend's photo).
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
