/*
 * Scrolls a credits panel upward while it is shown, choosing French or English text from the
 * language setting, and closes the overlay once the scroll passes a height limit. ShowCredits and
 * Hide call controllers that Start looks up, so they need Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : MonoBehaviour
{
	// SCROLL MENU =============================================================================================
	public RectTransform creditsScroll;
	public float scrollSpeed;
	/// <summary>
	/// Anchored y at which the scroll ends and Hide runs; the default is 1165.
	/// </summary>
	public float hideCheckpoint = 1165;

	// OVERLAY DISPLAYS ========================================================================================	
	public GameObject englishText;
	public GameObject frenchText;

	// SCRIPT REFERENCES =======================================================================================		
	private LanguageManager languageManager;
	private UIController uiController;

	// MISC DATA ===============================================================================================
	private bool isShowing = false;



	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
		languageManager = FindObjectOfType<LanguageManager>();
		uiController = FindObjectOfType<UIController>();
	}



	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{
		if (isShowing)
		{
			// Movement is scaled by frame time, so scrollSpeed is in units per second; for
			// example, 100 moves 1.6 units in a 16 ms frame.
			creditsScroll.anchoredPosition += new Vector2(0, scrollSpeed * Time.deltaTime);
			if (creditsScroll.anchoredPosition.y >= hideCheckpoint)
			{
				Hide();
			}
		}
	}



	// MISC METHODS ============================================================================================
	public void ShowCredits()
	{
		if (GoogleAnalyticsV4.instance != null) {
			GoogleAnalyticsV4.instance.LogScreen("Credits");
		}
		
		// Resets y to 0 so the scroll restarts from the top on every show, keeping x unchanged.
		creditsScroll.anchoredPosition = new Vector2(creditsScroll.anchoredPosition.x, 0.0f);
		isShowing = true;

		if (languageManager.IsFrench())
		{
			frenchText.SetActive(true);
			englishText.SetActive(false);
		}
		else
		{
			frenchText.SetActive(false);
			englishText.SetActive(true);
		}

		uiController.ShowStateAsOverlay("Credits");
	}

	public void Hide()
	{
		// Clearing the flag stops Update from moving the panel or calling Hide again.
		isShowing = false;
		uiController.HideOverlay("Credits");
	}
}
