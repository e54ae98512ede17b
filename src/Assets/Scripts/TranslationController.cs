using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a label in the chosen language while it is enabled.
/// </summary>
public class TranslationController : MonoBehaviour
{
	public string english;
	public string french;

	// SCRIPT REFERENCES =======================================================================================
	private Text label;
	private LanguageManager languageManager;



	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{
		if (label == null)
		{
			label = GetComponent<Text>();
			languageManager = FindObjectOfType<LanguageManager>();
		}

		if (label != null && languageManager != null)
		{
			label.text = languageManager.IsFrench() ? french : english;
		}
	}
}
