using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

// The texts of the game by key, read from the language file Resources/Languages/<Code>
// (a JSON object of key -> text). A key the file lacks gives the key itself. Setting the code
// loads its file and tells every enabled LanguageReciever.
public static class Language
{
	public const string Folder = "Languages/";

	private static string code = "en";

	private static Dictionary<string, string> texts;

	public static string Code
	{
		get { return code; }
		set
		{
			code = value;
			texts = null;
			Texts();
			LanguageReciever.OnChangedLanguage((LanguageCode)System.Enum.Parse(typeof(LanguageCode), value));
		}
	}

	public static string Get(string _key)
	{
		if (string.IsNullOrEmpty(_key))
			return string.Empty;

		string text;
		return Texts().TryGetValue(_key, out text) ? text : _key;
	}

	// The text used as a format string for _args.
	public static string Get(string _key, params object[] _args)
	{
		var text = Get(_key);
		if (_args == null || _args.Length == 0)
			return text;
		try
		{
			return string.Format(text, _args);
		}
		catch (System.FormatException)
		{
			Debug.LogError("Bad format in language text " + _key + ": " + text);
			return text;
		}
	}

	private static Dictionary<string, string> Texts()
	{
		if (texts != null)
			return texts;

		texts = new Dictionary<string, string>();
		var file = Resources.Load<TextAsset>(Folder + code);
		var json = file != null ? JsonObject.FromJson(file.text) : null;
		if (json == null)
		{
			Debug.LogError("Language file missing or broken: " + Folder + code);
			return texts;
		}

		foreach (var pair in json)
		{
			if (pair.Value != null)
				texts[pair.Key] = pair.Value as string ?? pair.Value.ToString();
		}
		return texts;
	}
}
