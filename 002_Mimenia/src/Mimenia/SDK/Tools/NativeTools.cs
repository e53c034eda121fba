using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	// Device services. The device id (IMEI) is made once per installation and kept in
	// PlayerPrefs, so it changes only when the prefs are wiped.
	public static class NativeTools
	{
		private const string DeviceIdKey = "device_id";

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
	}
}
