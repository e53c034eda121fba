// Stand-in for UnityEngine.Application, Screen and QualitySettings: a playing game on a fixed-size screen.
namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate { get; set; } = -1;

		[System.Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(int index)
		{
			SceneManagement.SceneManager.LoadScene(index);
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
	}

	public static class QualitySettings
	{
		public static int maxQueuedFrames { get; set; } = 2;
	}
}
