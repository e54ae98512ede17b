/*
 * Keeps the active language in a static field shared by every instance and loads it in Awake from
 * SecurePlayerPrefs key "language" as the enum's integer. SetLanguage stores the new value, writes
 * the prefs to disk only when asked, and then notifies the listeners registered on this instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguageManager : MonoBehaviour
{
	public enum ActiveLanguage
	{
		LANGUAGE_ENGLISH,
		LANGUAGE_FRENCH
	}

	// MISC DATA ===============================================================================================
	private static ActiveLanguage activeLanguage = ActiveLanguage.LANGUAGE_ENGLISH;
	private List<ILanguageEventHandler> listeners = new List<ILanguageEventHandler>();



	void Awake()
	{
		activeLanguage = (ActiveLanguage)SecurePlayerPrefs.GetInt("language");
	}



	// MISC METHODS ============================================================================================
	public bool IsFrench()
	{
		return activeLanguage == ActiveLanguage.LANGUAGE_FRENCH;
	}

	public void SetLanguage(ActiveLanguage _language, bool _save)
	{
		activeLanguage = _language;
		SecurePlayerPrefs.SetInt("language", (int)_language);

		if (_save)
		{
			SecurePlayerPrefs.Save();
		}

		for (int i = 0; i < listeners.Count; i++)
		{
			listeners[i].OnLanguageChanged();
		}
	}

	public void AddListener(ILanguageEventHandler _listener)
	{
		// Duplicates are ignored, so each listener is told once per change.
		if (!listeners.Contains(_listener))
		{
			listeners.Add(_listener);
		}
	}
}
