using System;

// A text given by its language key (Tag). As a string it is the text of the current language,
// or the tag itself when the language has no such key.
[Serializable]
public class StringLocale
{
	public string Tag;

	public StringLocale(string _tag)
	{
		Tag = _tag;
	}

	public override string ToString()
	{
		return Language.Get(Tag);
	}

	public static implicit operator StringLocale(string _tag)
	{
		return new StringLocale(_tag);
	}

	public static implicit operator string(StringLocale _locale)
	{
		return _locale != null ? _locale.ToString() : null;
	}
}
