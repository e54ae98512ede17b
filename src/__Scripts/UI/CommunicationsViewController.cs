/*
 * Runs the communications overlay, which has four tab panels: inbox and tracked missions, journal
 * entries, character bios and achievements. SetTab plays "OnHidden" on the previous panel,
 * rebuilds the list contents and plays "OnShown" on the chosen panel. Update switches a panel's
 * object off once its hide animation has played through. Tab index n in tabs, tabSprites and
 * SetTab corresponds to CommsTab value n+1, with NONE at 0, and journal and bio text switches to
 * the French data when LanguageManager reports French.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommunicationsViewController : MonoBehaviour
{
	/// <summary>
	/// Must hold four panels, each with an Animator, in the order inbox, journal, bios,
	/// achievements, because Start and Update index 0 to 3 directly.
	/// </summary>
	public GameObject[] tabs;
	public ScrollMenu inboxMenu;
	public ScrollMenu trackedMenu;
	public ScrollMenu journalMenu;
	public ScrollMenu bioMenu;
	public ScrollMenu achievementMenu;
	public SelectionList inboxList;
	public SelectionList journalList;
	public SelectionList bioList;
	public Image inboxTab;
	public Image journalTab;
	public Image bioTab;
	public Image achievementTab;
	/// <summary>
	/// Index 1 is the sprite for the selected tab and index 0 the sprite for every other tab.
	/// </summary>
	public Sprite[] tabSprites;
	public GameObject journalDetailDisplay;
	public Text journalDetailTitleLabel;
	public Text journalDetailBodyLabel;
	public GameObject bioDetailDisplay;
	public Text bioNameLabel;
	public Text bioBodyLabel;
	public Text bioTitleLabel;
	public Image portraitImage;
	/// <summary>
	/// The bio arrays are parallel by index; bioTitles sets the list length, and the _FR arrays are
	/// used when French is active.
	/// </summary>
	public string[] bioNames;
	public string[] bioTitles;
	public string[] bioBodies;
	public string[] bioNames_FR;
	public string[] bioTitles_FR;
	public string[] bioBodies_FR;
	public Sprite[] bioSprites;

	private UIController uiController;
	private MissionManager missionManager;
	private JournalManager journalManager;
	private AchievementManager achievementManager;
	private LanguageManager languageManager;
	private Animator inboxTabAnimator;
	private Animator journalTabAnimator;
	private Animator biosTabAnimator;
	private Animator achievementTabAnimator;
	private CommsTab activeTab = CommsTab.NONE;

	enum CommsTab
	{
		NONE,
		INBOX,
		JOURNAL,
		BIOS,
		ACHIEVEMENTS
	}

	void Start()
	{
		uiController = FindObjectOfType<UIController>();
		missionManager = FindObjectOfType<MissionManager>();
		journalManager = FindObjectOfType<JournalManager>();
		achievementManager = FindObjectOfType<AchievementManager>();
		languageManager = FindObjectOfType<LanguageManager>();
		inboxTabAnimator = tabs[0].GetComponent<Animator>();
		journalTabAnimator = tabs[1].GetComponent<Animator>();
		biosTabAnimator = tabs[2].GetComponent<Animator>();
		achievementTabAnimator = tabs[3].GetComponent<Animator>();

		// Initial hide of achievements tab
		tabs[3].SetActive(false);
	}

	void Update()
	{
		// A normalizedTime of 1 or more means the "OnHidden" clip has reached its end, so a panel
		// is switched off only after its hide animation finishes; only the inbox animator is also
		// checked for isInitialized.
		if (tabs[0].activeSelf)
		{
			if (inboxTabAnimator.isInitialized)
			{
				if (inboxTabAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden"))
				{
					if (inboxTabAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
					{
						tabs[0].SetActive(false);
					}
				}
			}
		}
		if (tabs[1].activeSelf)
		{
			if (journalTabAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden"))
			{
				if (journalTabAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
				{
					tabs[1].SetActive(false);
				}
			}
		}
		if (tabs[2].activeSelf)
		{
			if (biosTabAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden"))
			{
				if (biosTabAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
				{
					tabs[2].SetActive(false);
				}
			}
		}
		if (tabs[3].activeSelf)
		{
			if (achievementTabAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden"))
			{
				if (achievementTabAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
				{
					tabs[3].SetActive(false);
				}
			}
		}
	}

	void HideActiveTab()
	{
		if (activeTab == CommsTab.INBOX)
		{
			inboxTabAnimator.Play("OnHidden");
		}
		else if (activeTab == CommsTab.JOURNAL)
		{
			journalTabAnimator.Play("OnHidden");
		}
		else if (activeTab == CommsTab.BIOS)
		{
			biosTabAnimator.Play("OnHidden");
		}
		else if (activeTab == CommsTab.ACHIEVEMENTS)
		{
			achievementTabAnimator.Play("OnHidden");
		}
		activeTab = CommsTab.NONE;
	}

	public void SetTab(int _tab)
	{
		// Reselecting the shown tab skips the hide: with JOURNAL (2) active, _tab 1 gives 2 == 2,
		// so the hide animation does not replay.
		if ((int)activeTab != _tab + 1)
		{
			HideActiveTab();
		}
		activeTab = (CommsTab)(_tab + 1);

		// Every tab's content is rebuilt here, not only the selected tab's; the selection decides
		// only the sprite, read marking, animation and analytics. For example, SetTab(1) rebuilds
		// the inbox and tracked lists with the unselected sprite but does not mark missions as
		// read.
		for (int tab = 0; tab < tabs.Length; ++tab)
		{
			// Show the tab
			if (tab == _tab)
			{
				tabs[tab].SetActive(true);
			}

			// Set up each tab's stuff
			if (tab == 0)
			{
				inboxTab.sprite = tabSprites[_tab == 0 ? 1 : 0];
				// Inbox
				Mission[] inbox = missionManager.GetInboxMissions();
				// Creates one list item per inbox slot, including empty (null) slots, so each item
				// index matches its slot index.
				GameObject[] items = inboxMenu.CreateMenu(inbox.Length);
				InboxMissionListItem inboxObj = null;
				for (int msn = 0; msn < items.Length; ++msn)
				{
					inboxObj = items[msn].GetComponent<InboxMissionListItem>();
					inboxObj.myList = inboxList;
					inboxObj.index = msn;
					inboxObj.ShowMission(inbox[msn]);
				}
				inboxList.items = items;
				if (items.Length > 0)
				{
					inboxList.Construct(false);
				}
				inboxList.SetActiveItem(-1);

				// Tracked Missions
				Mission[] missions = missionManager.GetTrackedMissions();
				items = trackedMenu.CreateMenu(missions.Length);
				for (int msn = 0; msn < items.Length; ++msn)
				{
					items[msn].GetComponent<TrackedMissionListItem>().ShowMission(missions[msn]);
				}

				if (_tab == 0)
				{
					// Opening the inbox turns NEW missions into RECEIVED, which lowers the count
					// from GetNewMissions.
					missionManager.MarkMissionsAsRead();
					inboxTabAnimator.Play("OnShown");
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogScreen("Daily Mission Screen");
					}
				}
			}
			else if (tab == 1)
			{
				journalTab.sprite = tabSprites[_tab == 1 ? 1 : 0];
				journalDetailDisplay.SetActive(false);

				JournalEntry[] entries = journalManager.GetEntries();
				GameObject[] items = journalMenu.CreateMenu(entries.Length);
				for (int entry = 0; entry < items.Length; ++entry)
				{
					items[entry].GetComponent<JournalListDisplayItem>().DisplayEntry(entries[entry], entry);
				}
				if (items != null && items.Length > 0)
				{
					journalList.items = items;
					journalList.Construct(false);
					journalList.SetActiveItem(0);
				}

				if (_tab == 1)
				{
					journalTabAnimator.Play("OnShown");
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogScreen("Journals Screen");
					}
				}
			}
			else if (tab == 2)
			{
				bioTab.sprite = tabSprites[_tab == 2 ? 1 : 0];
				bioDetailDisplay.SetActive(false);

				GameObject[] items = bioMenu.CreateMenu(bioTitles.Length);
				for (int i = 0; i < items.Length; ++i)
				{
					// The item count comes from bioTitles, and the names are read at the same
					// index i.
					items[i].GetComponent<BioListDisplayItem>().DisplayEntry(languageManager.IsFrench() ? bioNames_FR[i] : bioNames[i], i);
				}
				if (items != null && items.Length > 0)
				{
					bioList.items = items;
					bioList.Construct(false);
				}

				if (_tab == 2)
				{
					biosTabAnimator.Play("OnShown");
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogScreen("Character Bios Screen");
					}
				}
			}
			// Achievments
			else if (tab == 3)
			{
				achievementTab.sprite = tabSprites[_tab == 3 ? 1 : 0];

				if (_tab == 3)
				{
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogScreen("Achievements Screen");
					}
					// Looked up again in case Start found no AchievementManager.
					if (achievementManager == null)
					{
						achievementManager = FindObjectOfType<AchievementManager>();
					}

					if (achievementManager != null)
					{
						Achievement[] achievements = achievementManager.GetAchievements();
						if (achievements != null && achievements.Length > 0)
						{
							GameObject[] items = achievementMenu.CreateMenu(achievements.Length);
							for (int i = 0; i < items.Length; ++i)
							{
								items[i].GetComponent<AchievementDisplayItemController>().ShowAchievement(achievements[i]);
							}
						}
					}
					achievementTabAnimator.Play("OnShown");
				}
			}
		}
	}

	public void DisplayEntryDetail(JournalEntry _entry)
	{
		if (_entry != null)
		{
			// GetIndex is zero-based and is shown one-based: index 0 with title "X" displays
			// "Entry #1 - X".
			journalDetailTitleLabel.text = (languageManager.IsFrench() ? "Inscription #" : "Entry #") + (_entry.GetIndex() + 1) + " - " + _entry.GetTitle(languageManager.IsFrench());
			journalDetailBodyLabel.text = _entry.GetBody(languageManager.IsFrench());
			journalDetailDisplay.SetActive(true);
		}
		else
		{
			journalDetailDisplay.SetActive(false);
		}
	}

	public void DisplayBio(int _index)
	{
		bioNameLabel.text = languageManager.IsFrench() ? bioNames_FR[_index] : bioNames[_index];
		bioTitleLabel.text = languageManager.IsFrench() ? bioTitles_FR[_index] : bioTitles[_index];
		// A '|' in bio text marks a line break.
		bioBodyLabel.text = (languageManager.IsFrench() ? bioBodies_FR[_index] : bioBodies[_index]).Replace('|', '\n');
		portraitImage.sprite = bioSprites[_index];
		bioDetailDisplay.SetActive(true);
	}

	public void HideBio()
	{
		bioDetailDisplay.SetActive(false);
	}

	public void ShowCommunications()
	{
		uiController.ShowStateAsOverlay("CommunicationsView");
		SetTab(0);
	}

	public void HideCommunications()
	{
		HideActiveTab();
		uiController.HideOverlay("CommunicationsView");
	}

	public void Refresh()
	{
		// Converts the CommsTab value back to a tab index. With no active tab this gives -1, which
		// rebuilds every list, shows no panel and leaves activeTab as NONE.
		SetTab((int)activeTab - 1);
	}
}
