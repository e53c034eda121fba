using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	// The bank's bundles, loaded on first use from Resources "Bank" (002_Mimenia/Resources/Bank.json):
	// { "bundles": [ { "sku", "id", "amount", "price", "page", "tag", "showBanner" }, ... ] }.
	// No file gives an empty bank.
	public static class BankBundles
	{
		public const string Path = "Bank";

		private static List<virtualGood> _list;

		public static List<virtualGood> list
		{
			get
			{
				if (_list == null)
					_list = Load();
				return _list;
			}
		}

		private static List<virtualGood> Load()
		{
			var result = new List<virtualGood>();

			var asset = Resources.Load<TextAsset>(Path);
			if (asset == null)
				return result;

			var data = JsonObject.FromJson(asset.text);
			var bundles = data != null ? data.Get<JsonArray>("bundles", null) : null;
			if (bundles == null)
			{
				Debug.LogError("BankBundles: " + Path + " has no bundles");
				return result;
			}

			foreach (var element in bundles)
			{
				var bundleData = element as JsonObject;
				if (bundleData == null)
					continue;

				var good = new virtualGood();
				SerializedFields.Fill(good, bundleData);
				result.Add(good);
			}

			return result;
		}
	}
}
