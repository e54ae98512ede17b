using UnityEngine;
using UnityEngine.UI;

// Keeps the Text on its object in the active language while it is enabled.
public class TranslationController : MonoBehaviour, ILanguageEventHandler
{
	public string englishText;
	public string frenchText;

	void OnEnable()
	{
		LanguageManager languageManager = FindObjectOfType<LanguageManager>();
		if (languageManager != null)
		{
			languageManager.AddListener(this);
		}
		OnLanguageChanged();
	}

	public void OnLanguageChanged()
	{
		if (enabled && englishText != null)
		{
			LanguageManager languageManager = FindObjectOfType<LanguageManager>();
			GetComponent<Text>().text = (languageManager != null && languageManager.IsFrench()) ? frenchText : englishText;
		}
	}
}
