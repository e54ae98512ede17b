using UnityEngine;
using UnityEngine.UI;

public class MissionCountDisplay : MonoBehaviour
{
	public GameObject displayToggle;
	public Text countDisplay;
	public bool includeMissions = true;
	public bool includeJournals;

	private MissionManager missionManager;
	private JournalManager journalManager;
	private int count = -1;
	
	// Use this for initialization
	void Start ()
	{
		missionManager = FindObjectOfType<MissionManager>();
		journalManager = FindObjectOfType<JournalManager>();
	}

	void Update()
	{
		CheckCount();
	}

	private void CheckCount()
	{
		int currentVal = 0;
		if (includeMissions)
		{
			currentVal += missionManager.GetNewMissions();
		}
		if (includeJournals)
		{
			currentVal += journalManager.GetNumUnread();
		}
		if (currentVal != count)
		{
			displayToggle.SetActive(currentVal > 0);
			countDisplay.text = string.Empty + currentVal;
			count = currentVal;
		}
	}
}
