// Stand-in for UnityEngine.SceneManagement.SceneManager: a scene load tears the scene down at the end of the frame
// and hands the index to the loader that the host sets, which builds the scene's objects again.
using System;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static Action<int> Loader { get; set; }
		static int pending = -1;

		public static void LoadScene(int sceneBuildIndex)
		{
			pending = sceneBuildIndex;
		}

		internal static void LoadPending()
		{
			if (pending < 0)
				return;
			int index = pending;
			pending = -1;
			Engine.DestroyScene();
			if (Loader != null)
				Loader(index);
		}
	}
}
