// Stand-in for UnityEngine.UI.Text: a Graphic showing a string; setting null leaves it empty, as in Unity.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
