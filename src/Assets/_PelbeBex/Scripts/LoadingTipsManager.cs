/*
 * Shows one loading tip at a time in the current language and counts how long it has been on
 * screen. The next tip index is stored in SecurePlayerPrefs, so the tips keep rotating across
 * sessions. After DisplayTip, a caller polls ReadyToHide until five seconds have passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTipsManager : MonoBehaviour
{
    public Text tipLabel;
    public string[] englishTips;
    public string[] frenchTips;

    private int index;
    private bool isInitialized;
    private float elapsedTime;
    private bool isShowing;

    private LanguageManager languageManager;

    // Use this for initialization
    void Start ()
    {
	
	}

    /// <summary>
    /// DisplayTip calls this itself, so the first DisplayTip may come before Start.
    /// </summary>
    void Initialize()
    {
        if (!isInitialized)
        {
            languageManager = FindObjectOfType<LanguageManager>();
            if (SecurePlayerPrefs.HasKey("loading_tips_index"))
            {
                index = SecurePlayerPrefs.GetInt("loading_tips_index");
            }

            isInitialized = true;
        }
    }

    public void DisplayTip()
    {
        Initialize();

        tipLabel.text = languageManager.IsFrench() ? frenchTips[index] : englishTips[index];

        index++;
        // The index wraps on the English list's length. Example: with 3 tips, index 2 becomes 3
        // and resets to 0.
        if (index >= englishTips.Length)
        {
            index = 0;
        }

        // Saves the tip to show next time, not the one just shown.
        SecurePlayerPrefs.SetInt("loading_tips_index", index);
        SecurePlayerPrefs.Save();

        isShowing = true;
        elapsedTime = 0.0f;
    }

    // Update is called once per frame
    void Update ()
    {
        if (isShowing)
        {
            // Unscaled time lets the timer run while the game's time scale is 0.
            elapsedTime += Time.unscaledDeltaTime;
        }
    }

    public bool ReadyToHide()
    {
        return elapsedTime >= 5.0f;
    }
}
