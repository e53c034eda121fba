// Stand-ins for UnityEngine.Gizmos and the immediate-mode GUI: editor drawing, which nothing shows here.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		/// <summary>
		/// All drawing methods here do nothing, and GUI.DrawTextureWithTexCoords draws nothing
		/// either; in Unity they draw into the Scene view or onto the screen.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}
	}

	public class GUI
	{
		public static bool changed { get; set; }

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
		}
	}

	public class GUIContent
	{
		public string text { get; set; }

		public GUIContent(string text)
		{
			this.text = text;
		}
	}
}
