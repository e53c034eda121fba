// The codes of the language files shipped in Resources/Languages.
public enum LanguageCode
{
	en
}
