/*
 * Shows a tracked mission's active phase and hides itself when given null. Every frame, it
 * refreshes the progress text while the mission has an active phase.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackedMissionListItem : MonoBehaviour
{
	public Text nameLabel;
	public Text description;
	public Text progressLabel;

	private Mission activeMission;
	private LanguageManager languageManager;

	void Update()
	{
		if (activeMission != null && activeMission.GetActivePhase() != null)
		{
			progressLabel.text = activeMission.GetActivePhase().GetProgressString();
		}
	}

	public void ShowMission(Mission _data)
	{
		if (languageManager == null)
		{
			languageManager = FindObjectOfType<LanguageManager>();
		}
		activeMission = _data;
		gameObject.SetActive(_data != null);
		if (_data != null)
		{
			MissionPhase phase = _data.GetActivePhase();
			// Needs a LanguageManager in the scene and a non-null active phase, since neither is
			// checked here.
			nameLabel.text = languageManager.IsFrench() ? phase.title_FR : phase.title;
			description.text = languageManager.IsFrench() ? phase.description_FR : phase.description;
			progressLabel.text = phase.GetProgressString();
		}
	}
}
