// Stand-in for Cinema Director's Cutscene: a scene component that is played; it has no timeline here, so Play only
// puts it in the Playing state, which a caller can read.
using UnityEngine;

namespace CinemaDirector
{
	public class Cutscene : MonoBehaviour
	{
		public enum CutsceneState
		{
			Inactive,
			Playing
		}

		public CutsceneState State { get; private set; }

		public void Play()
		{
			State = CutsceneState.Playing;
		}
	}
}
