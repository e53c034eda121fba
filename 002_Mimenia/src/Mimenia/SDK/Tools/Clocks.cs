using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Tools
{
	public static class Clocks
	{
		private static long totalTimeLoaded;
		private static float totalTimeLoadedAt;

		private static long startedAt;
		private static float lastRealtime = float.MaxValue;

		// Seconds since 1970-01-01 UTC: the real clock when the game starts, then moving with the game's own time.
		public static long time
		{
			get
			{
				float now = UnityEngine.Time.realtimeSinceStartup;
				if (now < lastRealtime)
					startedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)now;
				lastRealtime = now;
				return startedAt + (long)now;
			}
		}

		// Seconds played: the value last set (from the save) plus the run time since then.
		public static long totalTimeInGame
		{
			get { return totalTimeLoaded + (long)Math.Max(0f, UnityEngine.Time.realtimeSinceStartup - totalTimeLoadedAt); }
			set
			{
				totalTimeLoaded = value;
				totalTimeLoadedAt = UnityEngine.Time.realtimeSinceStartup;
			}
		}

		// The first listed hour after the current one; when none is left today, the earliest hour (tomorrow's).
		public static int GetClosestHour(IEnumerable<int> _hours)
		{
			int now = DateTime.Now.Hour;
			int earliest = -1;
			int next = -1;
			if (_hours != null)
			{
				foreach (int hour in _hours)
				{
					if (earliest < 0 || hour < earliest) earliest = hour;
					if (hour > now && (next < 0 || hour < next)) next = hour;
				}
			}
			if (next >= 0) return next;
			return earliest >= 0 ? earliest : 0;
		}

		// "2d 5h", "1h 05m", "3m 07s" or "45s"; negative times read as 0.
		public static string SecToTime(this long _seconds)
		{
			if (_seconds < 0) _seconds = 0;
			long days = _seconds / 86400;
			long hours = _seconds / 3600 % 24;
			long minutes = _seconds / 60 % 60;
			long seconds = _seconds % 60;
			if (days > 0) return days + "d " + hours + "h";
			if (hours > 0) return hours + "h " + minutes.ToString("00") + "m";
			if (minutes > 0) return minutes + "m " + seconds.ToString("00") + "s";
			return seconds + "s";
		}

		public static string SecToTime(this int _seconds)
		{
			return SecToTime((long)_seconds);
		}

		// Rounds up, so a timer shows 1s until it has run out.
		public static string SecToTime(this float _seconds)
		{
			if (float.IsNaN(_seconds) || _seconds <= 0f) return SecToTime(0L);
			return SecToTime((long)Math.Ceiling(_seconds));
		}

		// "hh:mm:ss", the hours not wrapped at a day.
		public static string SecToTimeWithoutLetters(this long _seconds)
		{
			if (_seconds < 0) _seconds = 0;
			return string.Format("{0:00}:{1:00}:{2:00}", _seconds / 3600, _seconds / 60 % 60, _seconds % 60);
		}
	}
}
