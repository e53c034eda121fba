// Stand-in for UnityEngine.UI.InputField: a Selectable holding the text the player typed (the city name).
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[SerializeField] string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
