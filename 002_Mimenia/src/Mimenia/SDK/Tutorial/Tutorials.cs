using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Tutorial
{
	// Which tutorials play now and how often each has been played through. The counts belong to
	// the current player's profile (TutorialsSavedata); with no player they are kept for the
	// session only. A playing tutorial that is not weak keeps the game from saving.
	public static class Tutorials
	{
		// The tutorial that begins, and how often it had been played through before.
		public static event Action<Tutorial, int> OnBegin;

		// The tutorial that ended, and how often it has now been played through.
		public static event Action<Tutorial, int> OnEnd;

		private static readonly List<Tutorial> Playing = new List<Tutorial>();

		private static readonly Dictionary<string, int> SessionCounts = new Dictionary<string, int>();

		static Tutorials()
		{
			Player.CanSave += OnCanSave;
		}

		public static bool IsPlaying(Tutorial _tutorial)
		{
			return _tutorial != null && Playing.Contains(_tutorial);
		}

		public static int PlayCount(Tutorial _tutorial)
		{
			if (_tutorial == null)
			{
				return 0;
			}
			TutorialsSavedata savedata = GetSavedata();
			if (savedata != null)
			{
				return savedata.GetPlayCount(_tutorial.name);
			}
			int count;
			return SessionCounts.TryGetValue(_tutorial.name, out count) ? count : 0;
		}

		internal static void Started(Tutorial _tutorial)
		{
			if (!Playing.Contains(_tutorial))
			{
				Playing.Add(_tutorial);
			}
			var handler = OnBegin;
			if (handler != null)
			{
				handler(_tutorial, PlayCount(_tutorial));
			}
		}

		// _played: the tutorial ran to its end, which counts one more play.
		internal static void Ended(Tutorial _tutorial, bool _played)
		{
			Playing.Remove(_tutorial);
			int count = PlayCount(_tutorial);
			if (_played)
			{
				count++;
				TutorialsSavedata savedata = GetSavedata();
				if (savedata != null)
				{
					savedata.SetPlayCount(_tutorial.name, count);
				}
				else
				{
					SessionCounts[_tutorial.name] = count;
				}
			}
			var handler = OnEnd;
			if (handler != null)
			{
				handler(_tutorial, count);
			}
		}

		private static TutorialsSavedata GetSavedata()
		{
			return Player.Current != null ? Player.Current.GetComponent<TutorialsSavedata>() : null;
		}

		private static void OnCanSave(ref bool _canSave)
		{
			// Destroyed tutorials are dropped on the way.
			for (int i = Playing.Count - 1; i >= 0; i--)
			{
				if (Playing[i] == null)
				{
					Playing.RemoveAt(i);
				}
				else if (!Playing[i].IsWeak)
				{
					_canSave = false;
				}
			}
		}
	}
}
