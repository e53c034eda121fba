public static class _StringLocale
{
	// True when there is a tag to show.
	public static bool IsAssigned(this StringLocale _locale)
	{
		return _locale != null && !string.IsNullOrEmpty(_locale.Tag);
	}
}
