using UnityEngine;

// The texts a script shows, by key, in English and French; GetText answers in the active language.
public class DynamicTranslationController : MonoBehaviour
{
	public string[] keys;
	public string[] englishTexts;
	public string[] frenchTexts;

	private LanguageManager languageManager;

	// Returns the text for a key in the active language, or the key itself when it has none.
	public string GetText(string _key)
	{
		int index = keys == null ? -1 : System.Array.IndexOf(keys, _key);
		if (index < 0)
		{
			return _key;
		}
		if (languageManager == null)
		{
			languageManager = FindObjectOfType<LanguageManager>();
		}
		return (languageManager != null && languageManager.IsFrench()) ? frenchTexts[index] : englishTexts[index];
	}
}
