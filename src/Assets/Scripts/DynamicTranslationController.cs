using UnityEngine;
using System;

/// <summary>
/// The texts an object shows from code, in English and French, looked up by key.
/// </summary>
public class DynamicTranslationController : MonoBehaviour
{
	[Serializable]
	public class Translation
	{
		public string key;
		public string english;
		public string french;
	}

	public Translation[] translations = new Translation[0];

	// SCRIPT REFERENCES =======================================================================================
	private LanguageManager languageManager;



	// MISC METHODS ============================================================================================
	public string GetText(string _key)
	{
		if (languageManager == null)
		{
			languageManager = FindObjectOfType<LanguageManager>();
		}

		bool isFrench = languageManager != null && languageManager.IsFrench();

		for (int i = 0; i < translations.Length; i++)
		{
			if (translations[i].key == _key)
			{
				return isFrench ? translations[i].french : translations[i].english;
			}
		}

		Debug.LogWarning("No translation for " + _key + " on " + name);
		return _key;
	}
}
