/*
 * Counts launches in SecurePlayerPrefs and shows a rating prompt on every third launch. Rating or
 * opting out sets the no_rate flag to stop prompts; delaying resets the count instead.
 */
using UnityEngine;

public class RateApp : MonoBehaviour {

    public GameObject promptDisplay;

	// Use this for initialization
	void Start () {

		// A nonzero no_rate flag skips both counting and the prompt.
		if(!SecurePlayerPrefs.HasKey("no_rate") || SecurePlayerPrefs.GetInt("no_rate") == 0)
		{
			int launch_count = 0;
			if(SecurePlayerPrefs.HasKey("launch_count"))
			{
				launch_count = SecurePlayerPrefs.GetInt("launch_count");
			}
			launch_count++;
			SecurePlayerPrefs.SetInt("launch_count", launch_count);
			SecurePlayerPrefs.Save();
			// Counts 3, 6 and 9 show the prompt; after DelayPrompts sets 0, the next launch counts
			// 1.
			if(launch_count % 3 == 0)
			{
                promptDisplay.SetActive(true);
			}
		}
	}

	public void RateAppFromURL()
	{
		// On other platforms no page opens, but no_rate is still set.
		if(Application.platform == RuntimePlatform.Android)
		{
			Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
		}
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Application.OpenURL("https://itunes.apple.com/ca/app/ace-academy-black-flight/id1059727490?mt=8");
		}
		SecurePlayerPrefs.SetInt("no_rate", 1);
		SecurePlayerPrefs.Save();
		HidePrompt ();
	}

	public void DisablePrompts()
	{
		SecurePlayerPrefs.SetInt("no_rate", 1);
		SecurePlayerPrefs.Save();
		HidePrompt ();
	}

	public void DelayPrompts()
	{
		SecurePlayerPrefs.SetInt("launch_count", 0);
		SecurePlayerPrefs.Save();
		HidePrompt ();
	}

	public void HidePrompt()
	{
        promptDisplay.SetActive(false);
	}
}
