// Stand-in for UnityEngine.UI.Image: a Graphic showing a sprite, with a fill amount (0 to 1) for progress bars.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Sizes the rectangle to the sprite's pixel size (a sprite unit per canvas unit, Unity's default).
		// A blank placeholder sprite has no size, and leaves the rectangle as it is.
		public void SetNativeSize()
		{
			RectTransform rt = rectTransform;
			if (m_Sprite == null || rt == null || m_Sprite.rect.width <= 0f || m_Sprite.rect.height <= 0f)
				return;
			rt.sizeDelta = m_Sprite.rect.size;
		}
	}
}
