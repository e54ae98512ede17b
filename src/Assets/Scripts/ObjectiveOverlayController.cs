/*
 * Runs a collapsible objectives panel that Start collapses. Toggle switches between Shrink and
 * Expand, which play an animator state, show or hide the story display and every mission slot, and
 * set isShrunk. While expanded, Update refreshes the slots each frame from MissionManager's
 * tracked missions. It packs the non-null missions into consecutive slots with a localized
 * description plus progress, then hides the leftover slots.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveOverlayController : MonoBehaviour
{
	// OVERLAY DISPLAYS ========================================================================================	
	public Text objectiveLabel;
	public GameObject storyDisplay;
	public Animator myAnimator;
	public GameObject[] missionDisplays;
	public Text[] missionLabels;

	// SCRIPT REFERENCES =======================================================================================	
	private MissionManager missionManager;
	private LanguageManager languageManager;

	// MISC DATA ===============================================================================================
	private bool isShrunk = true;
	



	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		missionManager = FindObjectOfType<MissionManager>();
		languageManager = FindObjectOfType<LanguageManager>();

		Shrink();
	}



	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		if (!isShrunk)
		{
			// The tracked array can hold nulls, and currentPos counts only filled entries: [A,
			// null, B] puts A in slot 0 and B in slot 1, and hides slot 2.
			Mission[] missions = missionManager.GetTrackedMissions();

			int currentPos = 0;

			for(int i = 0; i < missions.Length; i++)
			{
				if (missions[i] != null)
				{
					// The language is read every frame, so a language change shows on the next
					// frame.
					missionLabels[currentPos].text = (languageManager.IsFrench() == true ? missions[i].GetActivePhase().description_FR : missions[i].GetActivePhase().description) + " " + missions[i].GetActivePhase().GetProgressString();
				
					if (missionDisplays[currentPos].activeSelf == false)
					{
						missionDisplays[currentPos].SetActive(true);
					}

					currentPos++;
				}
			}

			// Hiding stops at missions.Length, so slots beyond that count are left as they are.
			for(int i = currentPos; i < missions.Length; i++)
			{
				if (missionDisplays[i].activeSelf)
				{
					missionDisplays[i].SetActive(false);
				}
			}
		}
	}


	// MISC METHODS ============================================================================================
	public void ShowObjective(string _text)
	{
		// Only the label is set, whether or not the panel is shrunk.
		objectiveLabel.text = _text;
	}

	public void Shrink()
	{
		myAnimator.Play("ObjectiveDisplay_PressClose");
		storyDisplay.SetActive(false);

		for (int i = 0; i < missionDisplays.Length; i++)
		{
			missionDisplays[i].SetActive(false);
		}

		isShrunk = true;
	}

	public void Expand()
	{
		myAnimator.Play("ObjectiveDisplay_Press");
		storyDisplay.SetActive(true);

		for (int i = 0; i < missionDisplays.Length; i++)
		{
			// Every slot is switched on here; on the next frame Update hides any slots beyond the
			// tracked missions.
			missionDisplays[i].SetActive(true);
		}
		
		isShrunk = false;
	}

	public void Toggle()
	{
		if (isShrunk)
		{
			Expand();
		}
		else
		{
			Shrink();
		}
	}
}
