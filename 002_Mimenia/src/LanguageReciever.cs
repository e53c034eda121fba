using System.Collections.Generic;
using UnityEngine;

public abstract class LanguageReciever : MonoBehaviour, __ILanguageReciever
{
	protected virtual void OnEnable()
	{
		// Only enabled components are registered, so disabled ones miss language changes until
		// they are enabled again.
		Existing.Add(this);
	}

	protected virtual void OnDisable()
	{
		Existing.Remove(this);
	}

	private static List<LanguageReciever> Existing = new List<LanguageReciever>();

	public static void OnChangedLanguage(LanguageCode _code)
	{
		// A receiver that enables or disables itself inside ChangedLanguage changes this list,
		// so a copy of it is walked.
		foreach (LanguageReciever _reciever in Existing.ToArray())
		{
			_reciever.ChangedLanguage(_code);
		}
	}

	public abstract void ChangedLanguage(LanguageCode _code);
}
