using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Web
{
	// Opens web links. There is no browser here: a link opened is only recorded.
	public static class Browser
	{
		public static readonly List<string> OpenedLinks = new List<string>();

		public static void Open(string _url)
		{
			if (string.IsNullOrEmpty(_url))
				return;
			OpenedLinks.Add(_url);
			Debug.Log("Browser: " + _url + " recorded; there is no browser here.");
		}
	}
}
