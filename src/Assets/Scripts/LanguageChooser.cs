/*
 * Shows and sets the menu language, English or French, using the LanguageManager found in the
 * scene. Start reads the current language, highlights the matching flag image with activeColour,
 * dims the other with idleColour and swaps the background sprite. SetToEnglish and SetToFrench
 * pass the new language to the manager and then apply the same highlighting.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageChooser : MonoBehaviour 
{
	// OVERLAY DISPLAYS ========================================================================================
	public Image englishImage;
	public Image frenchImage;
	public Color activeColour;
	public Color idleColour;
	public Image bg;
	public Sprite englishBG;
	public Sprite frenchBG;

	// SCRIPT REFERENCES =======================================================================================	
	private LanguageManager languageManager;
	
	
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		languageManager = FindObjectOfType<LanguageManager>();

		// Any language the manager doesn't report as French is shown as English.
		if (languageManager.IsFrench())
		{
			frenchImage.color = activeColour;
			englishImage.color = idleColour;
			bg.sprite = frenchBG;
		}
		else 
		{
			frenchImage.color = idleColour;
			englishImage.color = activeColour;
			bg.sprite = englishBG;
		}
	}
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		
	}
	


	// MISC METHODS ============================================================================================
	public void SetToEnglish()
	{
		// The visuals are updated after this call and don't depend on its outcome.
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_ENGLISH, true);
		frenchImage.color = idleColour;
		englishImage.color = activeColour;
		bg.sprite = englishBG;
	}

	public void SetToFrench()
	{
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_FRENCH, true);
		frenchImage.color = activeColour;
		englishImage.color = idleColour;
		bg.sprite = frenchBG;
	}
}
