/*
 * Builds the base's mission systems: a MissionManager reading Missions.xml with three daily
 * missions and a four-hour respawn, and a JournalManager reading Journals.xml. It also builds the
 * communications screen, a HUD button that opens it with a MissionCountDisplay badge set to
 * include journals, and an objective overlay with one display and label per daily mission.
 * BuildCommunications makes the screen as a UI state panel with four tabs. Each tab is filled
 * through MissionKit with a scroll menu whose row prefab lives in a hidden holder, plus detail
 * panels and the bio texts.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base's daily missions, journal, tips, achievements list, communications screen and objectives.
/// </summary>
public static partial class BaseScene
{
	public const int DAILY_MISSIONS = 3;
	/// <summary>
	/// 4 × 60 × 60 = 14400 seconds, four hours.
	/// </summary>
	public const float MISSION_RESPAWN_SECONDS = 4f * 60f * 60f;
	public const int SECONDS_BETWEEN_TIPS = 300;


	static partial void BuildMissions()
	{
		// The same DefaultView display that defaultViewDisplay returns; the comms button and the
		// objective overlay go in it.
		Transform hud = StateNamed("DefaultView").display.transform;
		MissionManager missions = new GameObject("MissionManager").AddComponent<MissionManager>();
		missions.missionXML = DataFile("Missions.xml");
		missions.numDailyMissions = DAILY_MISSIONS;
		missions.secondsToRespawn = MISSION_RESPAWN_SECONDS;
		AddHandler(missions.gameObject, ORDER_OTHERS);
		AddPersistentSystem(missions.gameObject);

		JournalManager journal = new GameObject("JournalManager").AddComponent<JournalManager>();
		journal.xmlFile = DataFile("Journals.xml");
		journal.unlockIcon = new Sprite { name = "JournalIcon" };
		// Each key is followed by its English and then French text.
		SceneKit.Texts(journal.gameObject, "unlocked", "Unlocked", "Débloqué", "journal", "Journal", "Journal", "comm_prompt", "Read it in the communications screen.", "Lisez-le dans l'écran des communications.");
		AddHandler(journal.gameObject, ORDER_OTHERS);

		CommunicationsViewController comms = BuildCommunications();
		Button commsButton = SceneKit.Add<Button>("CommsButton", hud);
		commsButton.onClick.AddPersistentListener(comms, "ShowCommunications");
		MissionCountDisplay badge = commsButton.gameObject.AddComponent<MissionCountDisplay>();
		badge.includeJournals = true;

		ObjectiveOverlayController objectives = SceneKit.Add<ObjectiveOverlayController>("ObjectiveOverlay", hud);
		// Tapping the overlay calls its own Toggle.
		objectives.gameObject.AddComponent<Button>().onClick.AddPersistentListener(objectives, "Toggle");
		// Sized by DAILY_MISSIONS, the same constant given to the manager as numDailyMissions, so
		// there is one slot per daily mission; the labels start empty.
		objectives.missionDisplays = new GameObject[DAILY_MISSIONS];
		objectives.missionLabels = new Text[DAILY_MISSIONS];
		for (int i = 0; i < DAILY_MISSIONS; i++)
		{
			objectives.missionDisplays[i] = SceneKit.Obj("Mission" + i, objectives.storyDisplay.transform);
			objectives.missionLabels[i] = SceneKit.Label("Label", objectives.missionDisplays[i].transform, "");
		}
	}

	static CommunicationsViewController BuildCommunications()
	{
		CommunicationsViewController comms = StatePanel<CommunicationsViewController>("CommunicationsView");
		UIState state = comms.GetComponent<UIState>();
		state.disableMovement = true;
		Transform display = state.display.transform;
		SceneKit.Add<Button>("CloseButton", display).onClick.AddPersistentListener(comms, "HideCommunications");

		// Tab index i is what its button passes to SetTab, and the menus below use the same
		// indices: 0 inbox, 1 journal, 2 bios, 3 achievements.
		string[] tabNames = { "InboxTab", "JournalTab", "BiosTab", "AchievementsTab" };
		comms.tabs = new GameObject[tabNames.Length];
		for (int i = 0; i < tabNames.Length; i++)
		{
			SceneKit.Add<Button>(tabNames[i] + "Button", display).onClick.AddPersistentListener(comms, "SetTab", i);
			comms.tabs[i] = SceneKit.Obj(tabNames[i], display);
			comms.tabs[i].AddComponent<Animator>();
			comms.tabs[i].SetActive(false);
		}
		comms.tabSprites = new[] { new Sprite { name = "TabIdle" }, new Sprite { name = "TabActive" } };

		// Row prefabs are built under this holder while it is still active and have their colours
		// set; only then is the holder hidden.
		GameObject prefabs = SceneKit.Obj("CommsPrefabs", Canvas);
		comms.inboxMenu = MissionKit.Menu("InboxMenu", comms.tabs[0], MissionKit.InboxRow(prefabs.transform));
		// Tracked missions and achievements get rows without a button, since their tap method is
		// null.
		comms.trackedMenu = MissionKit.Menu("TrackedMenu", comms.tabs[0], MissionKit.Row<TrackedMissionListItem>(prefabs.transform, null));
		comms.journalMenu = MissionKit.Menu("JournalMenu", comms.tabs[1], MissionKit.Row<JournalListDisplayItem>(prefabs.transform, "ToggleSelected"));
		comms.bioMenu = MissionKit.Menu("BioMenu", comms.tabs[2], MissionKit.Row<BioListDisplayItem>(prefabs.transform, "ToggleSelected"));
		comms.achievementMenu = MissionKit.Menu("AchievementMenu", comms.tabs[3], MissionKit.Row<AchievementDisplayItemController>(prefabs.transform, null));
		comms.inboxList = comms.inboxMenu.gameObject.AddComponent<SelectionList>();
		comms.journalList = comms.journalMenu.gameObject.AddComponent<SelectionList>();
		comms.bioList = comms.bioMenu.gameObject.AddComponent<SelectionList>();
		// Passing true also finds rows that are inactive.
		foreach (JournalListDisplayItem row in prefabs.GetComponentsInChildren<JournalListDisplayItem>(true))
		{
			row.selectedColour = Color.white;
			row.defaultColour = Color.grey;
		}
		foreach (BioListDisplayItem row in prefabs.GetComponentsInChildren<BioListDisplayItem>(true))
		{
			row.selectedColour = Color.white;
			row.defaultColour = Color.grey;
		}
		prefabs.SetActive(false);

		// Moves each detail panel into its tab, and its labels and portrait into the panel.
		MissionKit.Under(comms.tabs[1], comms.journalDetailDisplay, comms.journalDetailTitleLabel, comms.journalDetailBodyLabel);
		MissionKit.Under(comms.tabs[2], comms.bioDetailDisplay, comms.bioNameLabel, comms.bioTitleLabel, comms.bioBodyLabel, comms.portraitImage);
		comms.bioNames = new[] { "Ada Okafor", "Louis Marchand" };
		// The French names are the very same array object as the English ones.
		comms.bioNames_FR = comms.bioNames;
		comms.bioTitles = new[] { "Mission Control", "Chief Engineer" };
		comms.bioTitles_FR = new[] { "Contrôle de mission", "Ingénieur en chef" };
		// Each body is a single string with parts separated by '|', and entries keep the same
		// order as the names, titles and sprites.
		comms.bioBodies = new[] { "Runs the colony's link with Earth.|Never sleeps during a storm.", "Built the first habitat by hand.|Keeps the rovers rolling." };
		comms.bioBodies_FR = new[] { "Assure le lien de la colonie avec la Terre.|Ne dort jamais pendant une tempête.", "A construit le premier habitat à la main.|Fait rouler les rovers." };
		comms.bioSprites = new[] { new Sprite { name = "PortraitControl" }, new Sprite { name = "PortraitEngineer" } };
		return comms;
	}

	/// <summary>The communications screen's menus and rows.</summary>
	static class MissionKit
	{
		public static ScrollMenu Menu(string _name, GameObject _tab, GameObject _prefab)
		{
			ScrollMenu menu = SceneKit.Add<ScrollMenu>(_name, _tab.transform);
			menu.buttonPrefab = _prefab;
			// Every menu uses rows 100 high with a vertical margin of 10, and its row prefab is
			// registered with AddPooledPrefabs.
			menu.buttonHeight = 100;
			menu.verticalMargin = 10f;
			AddPooledPrefabs(_prefab);
			return menu;
		}

		/// <summary>A row prefab; tapping it calls _tap on its item.</summary>
		public static GameObject Row<T>(Transform _holder, string _tap) where T : MonoBehaviour
		{
			// The row object is named after its component type, e.g. InboxMissionListItem.
			T item = SceneKit.Add<T>(typeof(T).Name, _holder);
			if (_tap != null)
			{
				// The persistent listener calls the method named _tap on the item itself.
				item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, _tap);
			}
			return item.gameObject;
		}

		public static GameObject InboxRow(Transform _holder)
		{
			// Tapping an inbox row calls Toggle; its expanded display holds Accept and Decline
			// buttons calling AcceptMission and DeclineMission.
			GameObject row = Row<InboxMissionListItem>(_holder, "Toggle");
			InboxMissionListItem item = row.GetComponent<InboxMissionListItem>();
			SceneKit.Add<Button>("AcceptButton", item.expandedDisplay.transform).onClick.AddPersistentListener(item, "AcceptMission");
			SceneKit.Add<Button>("DeclineButton", item.expandedDisplay.transform).onClick.AddPersistentListener(item, "DeclineMission");
			return row;
		}

		/// <summary>Puts a detail panel in its tab and its parts in the panel.</summary>
		public static void Under(GameObject _tab, GameObject _panel, params Component[] _parts)
		{
			// The panel moves first, then each part; false keeps their local positions rather than
			// their world ones.
			_panel.transform.SetParent(_tab.transform, false);
			foreach (Component part in _parts)
			{
				part.transform.SetParent(_panel.transform, false);
			}
		}
	}
}
