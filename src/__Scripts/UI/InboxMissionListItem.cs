using UnityEngine;
using UnityEngine.UI;

public class InboxMissionListItem : MonoBehaviour, ISelectionListItem
{
	public Text nameLabel;
	public Text description;
	public SelectionList myList;
	public int index;
	public GameObject expandedDisplay;
	public AudioSource openSound;
	public AudioSource closeSound;

	private Mission activeMission;
	private MissionManager missionManager;
	private CommunicationsViewController communicationsView;
	private LanguageManager languageManager;
	private Vector2 startPos;

	void Start ()
	{
		missionManager = FindObjectOfType<MissionManager>();
		communicationsView = FindObjectOfType<CommunicationsViewController>();
		languageManager = FindObjectOfType<LanguageManager>();
	}

	void Update()
	{
		if (activeMission == null)
		{
			nameLabel.text = Utility.SecondsToTimeString(missionManager.GetMissionTimer(index), true);
		}		
	}

	public void ShowMission(Mission _data)
	{
		if (languageManager == null)
		{
			languageManager = FindObjectOfType<LanguageManager>();
		}
		activeMission = _data;
		if (_data != null)
		{
			MissionPhase phase = _data.GetActivePhase();
			nameLabel.text = languageManager.IsFrench() ? phase.title_FR : phase.title;
			description.text = languageManager.IsFrench() ? phase.description_FR : phase.description;
		}
		startPos = GetComponent<RectTransform>().anchoredPosition;
		Shrink();
	}

	public void Expand()
	{
		if (activeMission != null)
		{
			expandedDisplay.SetActive(true);
			GetComponent<RectTransform>().anchoredPosition = new Vector2(startPos.x, -10);
		}
	}

	public void Shrink()
	{
		expandedDisplay.SetActive(false);
		GetComponent<RectTransform>().anchoredPosition = startPos;
	}

	public void Toggle()
	{
		if (activeMission != null)
		{
			if (expandedDisplay.activeSelf)
			{
				myList.SetActiveItem(-1);
				closeSound.Play();
			}
			else
			{
				myList.SetActiveItem(index);
				openSound.Play();
			}
		}
	}

	public void AcceptMission()
	{
		missionManager.AcceptMission(activeMission);
		communicationsView.SetTab(0);
	}

	public void DeclineMission()
	{
		missionManager.DeclineMission(activeMission);
		communicationsView.SetTab(0);
	}

	public void OnSelected()
	{
		Expand();
	}

	public void OnDeselected()
	{
		Shrink();
	}

	public void OnOtherSelected()
	{
		gameObject.SetActive(false);
	}

	public void OnSelectionCleared()
	{
		gameObject.SetActive(true);
	}
}
