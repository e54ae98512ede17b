using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base's daily missions, journal, tips, achievements list, communications screen and objectives.
/// </summary>
public static partial class BaseScene
{
	public const int DAILY_MISSIONS = 3;
	public const float MISSION_RESPAWN_SECONDS = 4f * 60f * 60f;
	public const int SECONDS_BETWEEN_TIPS = 300;


	static partial void BuildMissions()
	{
		Transform hud = MissionKit.StateNamed("DefaultView").display.transform;
		MissionKit.Shared<DialogueController>("DialogueController", Canvas).conversationFile = MissionKit.Data("Conversations.xml");

		TipManager tips = MissionKit.Shared<TipManager>("TipManager", null);
		tips.convoNames = TIP_CONVERSATIONS;
		tips.secondsBetween = SECONDS_BETWEEN_TIPS;
		MissionKit.Handler(tips.gameObject, true);

		AchievementManager achievements = MissionKit.Shared<AchievementManager>("AchievementManager", null);
		if (achievements.achievements.Length == 0)
		{
			achievements.achievements = new[]
			{
				new Achievement { name = "First Steps", name_FR = "Premiers pas", description = "Finish the tutorial", description_FR = "Terminez le tutoriel", type = AchievementType.TUTORIAL, target = 1 },
				new Achievement { name = "On Duty", name_FR = "En service", description = "Complete 5 missions", description_FR = "Accomplissez 5 missions", type = AchievementType.COMPLETE_MISSION, target = 5 },
				new Achievement { name = "Chronicler", name_FR = "Chroniqueur", description = "Complete a story event", description_FR = "Terminez un événement de l'histoire", type = AchievementType.COMPLETE_STORY, target = 1 }
			};
		}
		if (UnityEngine.Object.FindObjectOfType<RewardsScreenController>() == null)
		{
			MissionKit.Screen<RewardsScreenController>("RewardsScreen");
		}
		if (UnityEngine.Object.FindObjectOfType<UnlockDisplayController>() == null)
		{
			UnlockDisplayController unlock = MissionKit.Screen<UnlockDisplayController>("UnlockScreen");
			SceneKit.Texts(unlock.gameObject, "ok", "OK", "OK", "next", "Next", "Suivant");
		}

		MissionManager missions = new GameObject("MissionManager").AddComponent<MissionManager>();
		missions.missionXML = MissionKit.Data("Missions.xml");
		missions.numDailyMissions = DAILY_MISSIONS;
		missions.secondsToRespawn = MISSION_RESPAWN_SECONDS;
		MissionKit.Handler(missions.gameObject, true);

		JournalManager journal = new GameObject("JournalManager").AddComponent<JournalManager>();
		journal.xmlFile = MissionKit.Data("Journals.xml");
		journal.unlockIcon = new Sprite { name = "JournalIcon" };
		SceneKit.Texts(journal.gameObject, "unlocked", "Unlocked", "Débloqué", "journal", "Journal", "Journal", "comm_prompt", "Read it in the communications screen.", "Lisez-le dans l'écran des communications.");
		MissionKit.Handler(journal.gameObject, false);

		CommunicationsViewController comms = BuildCommunications();
		Button commsButton = SceneKit.Add<Button>("CommsButton", hud);
		commsButton.onClick.AddPersistentListener(comms, "ShowCommunications");
		MissionCountDisplay badge = commsButton.gameObject.AddComponent<MissionCountDisplay>();
		badge.includeJournals = true;

		ObjectiveOverlayController objectives = SceneKit.Add<ObjectiveOverlayController>("ObjectiveOverlay", hud);
		objectives.gameObject.AddComponent<Button>().onClick.AddPersistentListener(objectives, "Toggle");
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
		CommunicationsViewController comms = MissionKit.Screen<CommunicationsViewController>("CommunicationsView");
		MissionKit.StateNamed("CommunicationsView").disableMovement = true;
		Transform display = MissionKit.StateNamed("CommunicationsView").display.transform;
		SceneKit.Add<Button>("CloseButton", display).onClick.AddPersistentListener(comms, "HideCommunications");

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

		GameObject prefabs = SceneKit.Obj("CommsPrefabs", Canvas);
		comms.inboxMenu = MissionKit.Menu("InboxMenu", comms.tabs[0], MissionKit.InboxRow(prefabs.transform));
		comms.trackedMenu = MissionKit.Menu("TrackedMenu", comms.tabs[0], MissionKit.Row<TrackedMissionListItem>(prefabs.transform, null));
		comms.journalMenu = MissionKit.Menu("JournalMenu", comms.tabs[1], MissionKit.Row<JournalListDisplayItem>(prefabs.transform, "ToggleSelected"));
		comms.bioMenu = MissionKit.Menu("BioMenu", comms.tabs[2], MissionKit.Row<BioListDisplayItem>(prefabs.transform, "ToggleSelected"));
		comms.achievementMenu = MissionKit.Menu("AchievementMenu", comms.tabs[3], MissionKit.Row<AchievementDisplayItemController>(prefabs.transform, null));
		comms.inboxList = comms.inboxMenu.gameObject.AddComponent<SelectionList>();
		comms.journalList = comms.journalMenu.gameObject.AddComponent<SelectionList>();
		comms.bioList = comms.bioMenu.gameObject.AddComponent<SelectionList>();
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

		MissionKit.Under(comms.tabs[1], comms.journalDetailDisplay, comms.journalDetailTitleLabel, comms.journalDetailBodyLabel);
		MissionKit.Under(comms.tabs[2], comms.bioDetailDisplay, comms.bioNameLabel, comms.bioTitleLabel, comms.bioBodyLabel, comms.portraitImage);
		comms.bioNames = new[] { "Ada Okafor", "Louis Marchand" };
		comms.bioNames_FR = comms.bioNames;
		comms.bioTitles = new[] { "Mission Control", "Chief Engineer" };
		comms.bioTitles_FR = new[] { "Contrôle de mission", "Ingénieur en chef" };
		comms.bioBodies = new[] { "Runs the colony's link with Earth.|Never sleeps during a storm.", "Built the first habitat by hand.|Keeps the rovers rolling." };
		comms.bioBodies_FR = new[] { "Assure le lien de la colonie avec la Terre.|Ne dort jamais pendant une tempête.", "A construit le premier habitat à la main.|Fait rouler les rovers." };
		comms.bioSprites = new[] { new Sprite { name = "PortraitControl" }, new Sprite { name = "PortraitEngineer" } };
		return comms;
	}

	/// <summary>Finding and making the objects the parts share.</summary>
	static class MissionKit
	{
		/// <summary>A data file as the scene's TextAsset.</summary>
		public static TextAsset Data(string _file)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Data", _file);
			return TextAsset.FromFile(File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "Assets", "_PelbeBex", "Data", _file));
		}

		/// <summary>The object an earlier part made, else a new one.</summary>
		public static T Shared<T>(string _name, Transform _parent) where T : Component
		{
			T found = UnityEngine.Object.FindObjectOfType<T>();
			return found != null ? found : SceneKit.Add<T>(_name, _parent);
		}

		/// <summary>
		/// A popup state and its controller; the controller stays active to be found and called while
		/// the popup is hidden, what it shows is in the state's display.
		/// </summary>
		public static T Screen<T>(string _state) where T : Component
		{
			Transform display = SceneKit.State(_state, Canvas).display.transform;
			T screen = SceneKit.Add<T>(typeof(T).Name, Canvas);
			while (screen.transform.childCount > 0)
			{
				screen.transform.GetChild(0).SetParent(display, false);
			}
			return screen;
		}

		public static UIState StateNamed(string _name)
		{
			return Array.Find(UnityEngine.Object.FindObjectsOfType<UIState>(), s => s.name == _name);
		}

		/// <summary>Saved (and, when persistent, told of passed time) once, however many parts name it.</summary>
		public static void Handler(GameObject _system, bool _persistent)
		{
			if (!handlers.Exists(h => h.Value == _system))
			{
				AddHandler(_system, ORDER_OTHERS);
			}
			if (_persistent && !persistentSystems.Contains(_system))
			{
				AddPersistentSystem(_system);
			}
		}

		public static ScrollMenu Menu(string _name, GameObject _tab, GameObject _prefab)
		{
			ScrollMenu menu = SceneKit.Add<ScrollMenu>(_name, _tab.transform);
			menu.buttonPrefab = _prefab;
			menu.buttonHeight = 100;
			menu.verticalMargin = 10f;
			ObjectPool pool = UnityEngine.Object.FindObjectOfType<ObjectPool>();
			GameObject[] prefabs = pool.prefabs;
			Array.Resize(ref prefabs, prefabs.Length + 1);
			prefabs[prefabs.Length - 1] = _prefab;
			pool.prefabs = prefabs;
			return menu;
		}

		/// <summary>A row prefab; tapping it calls _tap on its item.</summary>
		public static GameObject Row<T>(Transform _holder, string _tap) where T : MonoBehaviour
		{
			T item = SceneKit.Add<T>(typeof(T).Name, _holder);
			if (_tap != null)
			{
				item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, _tap);
			}
			return item.gameObject;
		}

		public static GameObject InboxRow(Transform _holder)
		{
			GameObject row = Row<InboxMissionListItem>(_holder, "Toggle");
			InboxMissionListItem item = row.GetComponent<InboxMissionListItem>();
			SceneKit.Add<Button>("AcceptButton", item.expandedDisplay.transform).onClick.AddPersistentListener(item, "AcceptMission");
			SceneKit.Add<Button>("DeclineButton", item.expandedDisplay.transform).onClick.AddPersistentListener(item, "DeclineMission");
			return row;
		}

		/// <summary>Puts a detail panel in its tab and its parts in the panel.</summary>
		public static void Under(GameObject _tab, GameObject _panel, params Component[] _parts)
		{
			_panel.transform.SetParent(_tab.transform, false);
			foreach (Component part in _parts)
			{
				part.transform.SetParent(_panel.transform, false);
			}
		}
	}
}
