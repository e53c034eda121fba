using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	// Device services. The device id (IMEI) is made once per installation and kept in
	// PlayerPrefs, so it changes only when the prefs are wiped.
	public static class NativeTools
	{
		private const string DeviceIdKey = "device_id";

		// Set when the game asks to quit; the engine stand-in has no Application.Quit, so the
		// start reads it and ends the run, and clears it for a new run.
		public static bool QuitRequested { get; set; }

		// The last page the game asked the device to open; the start prints it, where a phone's
		// browser would show it, and clears it.
		public static string OpenedURL { get; set; }

		public static string IMEI
		{
			get
			{
				var deviceId = PlayerPrefs.GetString(DeviceIdKey, string.Empty);
				if (string.IsNullOrEmpty(deviceId))
				{
					deviceId = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(DeviceIdKey, deviceId);
				}
				return deviceId;
			}
		}

		public static void QuitApplication()
		{
			QuitRequested = true;
		}

		public static void OpenURL(string _url)
		{
			OpenedURL = _url;
		}
	}
}
