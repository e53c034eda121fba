using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
	// A cross-promo banner the router has: its picture, the link it opens, its parameters (the
	// PERCENT share of shows) and check, the id its router events are logged with.
	public class LoadedFile
	{
		public string check;
		public string url;
		public Texture texture;
		public Dictionary<FileParam, string> parameters = new Dictionary<FileParam, string>();

		public LoadedFile(string _check, string _url, Texture _texture)
		{
			check = _check;
			url = _url;
			texture = _texture;
		}

		// The parameter as a number; 0 when it is missing or not a number.
		public int GetIntValue(FileParam _param)
		{
			string text;
			int value;
			if (parameters.TryGetValue(_param, out text) && int.TryParse(text, out value))
				return value;
			return 0;
		}
	}
}
