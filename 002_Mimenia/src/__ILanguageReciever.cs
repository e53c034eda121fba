/// <summary>
/// Receives the new LanguageCode when the language changes.
/// </summary>
public interface __ILanguageReciever
{
	void ChangedLanguage(LanguageCode _code);
}
