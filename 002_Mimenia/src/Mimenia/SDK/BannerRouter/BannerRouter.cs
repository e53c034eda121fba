using System;
using System.Collections.Generic;
using Mimenia.SDK.Web;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
	// Stand-in for the cross-promo banner service: nothing is downloaded; the banners come from the
	// shipped data file Resources/Banners.json (each with its check, link, picture and share of shows
	// in percent), read at the first look, or from SetBanners. The router's events are kept in Events.
	public static class BannerRouter
	{
		public const string DataPath = "Banners";

		private static List<LoadedFile> list;
		private static bool loaded;

		public static List<LoadedFile> banners
		{
			get
			{
				if (!loaded)
					SetBanners(Load());
				return list;
			}
		}

		// Raised with true when a new list arrives.
		public static event Action<bool> Updated;

		public static readonly List<KeyValuePair<RouterEvent, string>> Events = new List<KeyValuePair<RouterEvent, string>>();

		public static void SetBanners(List<LoadedFile> _banners)
		{
			list = _banners;
			loaded = true;
			if (Updated != null)
				Updated(_banners != null);
		}

		public static void SetEvent(RouterEvent _event, string _check)
		{
			Events.Add(new KeyValuePair<RouterEvent, string>(_event, _check));
		}

		// Opens the banner's link.
		public static void Open(LoadedFile _file)
		{
			if (_file == null)
				return;
			Browser.Open(_file.url);
		}

		private static List<LoadedFile> Load()
		{
			var file = Resources.Load<TextAsset>(DataPath);
			var data = file != null ? JsonObject.FromJson(file.text).Get<JsonArray>("banners") : null;
			if (data == null)
				return null;
			var result = new List<LoadedFile>();
			foreach (JsonObject banner in data)
			{
				var loadedFile = new LoadedFile(banner.Get<string>("check"), banner.Get<string>("url"), Resources.Load<Texture2D>(banner.Get<string>("texture")));
				loadedFile.parameters[FileParam.PERCENT] = banner.Get<string>("share");
				result.Add(loadedFile);
			}
			return result;
		}
	}
}
