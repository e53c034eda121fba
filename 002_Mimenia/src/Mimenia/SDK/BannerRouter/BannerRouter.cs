using System;
using System.Collections.Generic;
using Mimenia.SDK.Web;

namespace Mimenia.SDK.BannerRouter
{
	// The cross-promo banners. Nothing is downloaded here: banners stays null until SetBanners gives
	// a list, and the router's events are kept in Events.
	public static class BannerRouter
	{
		public static List<LoadedFile> banners;

		// Raised with true when a new list arrives.
		public static event Action<bool> Updated;

		public static readonly List<KeyValuePair<RouterEvent, string>> Events = new List<KeyValuePair<RouterEvent, string>>();

		public static void SetBanners(List<LoadedFile> _banners)
		{
			banners = _banners;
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
	}
}
