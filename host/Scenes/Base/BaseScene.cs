/*
 * Builds the base scene's core objects and gathers the handlers that save and load it. Build
 * clears the two shared lists, makes the camera, managers, HUD, settings and audio, then calls
 * each part through BuildParts. Parts register objects with AddHandler and AddPersistentSystem.
 * Only after every part has run are the persistent systems handed to the TimeManager and the
 * handlers, sorted by their order value, handed to the DataManager. A handler added after Build
 * finishes reaches neither.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 2: the base. The core systems are made here; each part of the game adds its own objects
/// through the Add* calls, and the handler lists are handed to DataManager and TimeManager last.
/// </summary>
public static partial class BaseScene
{
	// Load order of the saved systems: the specialists before the rovers before the garages, and the
	// clock after every system whose passed time it resolves.
	public const int ORDER_RESOURCES = 0;
	public const int ORDER_MAP = 10;
	public const int ORDER_BUILDINGS = 20;
	/// <summary>
	/// Only the relative values matter, since handlers are sorted by them. Specialists (15) and
	/// rovers (17) sort after the map (10) and before buildings (20), and the clock (100) sorts
	/// after all of them.
	/// </summary>
	public const int ORDER_SPECIALISTS = 15;
	public const int ORDER_ROVERS = 17;
	public const int ORDER_GARAGES = 50;
	public const int ORDER_OTHERS = 60;
	public const int ORDER_TIME = 100;

	/// <summary>
	/// Pairs of load order and handler object, filled during Build and sorted by order at its end.
	/// </summary>
	static readonly List<KeyValuePair<int, GameObject>> handlers = new List<KeyValuePair<int, GameObject>>();
	/// <summary>
	/// Objects gathered for the TimeManager while the parts build.
	/// </summary>
	static readonly List<GameObject> persistentSystems = new List<GameObject>();

	/// <summary>
	/// Both are set by Build and used by the parts as parents for what they make, so they are only
	/// valid once Build has reached them.
	/// </summary>
	public static Transform Canvas { get; private set; }
	public static Transform World { get; private set; }

	/// <summary>
	/// The English and French tips are listed in the same order.
	/// </summary>
	public static readonly string[] ENGLISH_TIPS =
	{
		"Solar panels only work while the sky is clear.",
		"Specialists heal faster in a well-fed colony.",
		"Scan the map to find metal and silica deposits."
	};

	public static readonly string[] FRENCH_TIPS =
	{
		"Les panneaux solaires ne fonctionnent que par temps clair.",
		"Les spécialistes guérissent plus vite dans une colonie bien nourrie.",
		"Scannez la carte pour trouver des gisements de métal et de silice."
	};

	/// <summary>
	/// The order value decides where the object sits in the DataManager's list after sorting.
	/// Values may repeat.
	/// </summary>
	public static void AddHandler(GameObject _handler, int _order)
	{
		handlers.Add(new KeyValuePair<int, GameObject>(_order, _handler));
	}

	/// <summary>
	/// Objects added here reach the TimeManager only if added before Build copies the list.
	/// </summary>
	public static void AddPersistentSystem(GameObject _system)
	{
		persistentSystems.Add(_system);
	}

	/// <summary>A data file shipped beside the program, as the scene's TextAsset.</summary>
	static TextAsset DataFile(string _file)
	{
		// Looks in a "Data" folder under the program's base directory, not the working directory.
		return TextAsset.FromFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", _file));
	}

	/// <summary>Prefabs the core's ObjectPool hands out by name.</summary>
	static void AddPooledPrefabs(params GameObject[] _prefabs)
	{
		// Requires the ObjectPool that Build makes before BuildParts runs. The existing prefabs
		// are kept and the new ones appended.
		ObjectPool pool = Object.FindObjectOfType<ObjectPool>();
		List<GameObject> prefabs = new List<GameObject>(pool.prefabs);
		prefabs.AddRange(_prefabs);
		pool.prefabs = prefabs.ToArray();
	}

	/// <summary>A UI state an earlier part made.</summary>
	static UIState StateNamed(string _name)
	{
		// Returns the first state with that name, or null when none is found.
		return System.Array.Find(Object.FindObjectsOfType<UIState>(), s => s.name == _name);
	}

	public static void Build()
	{
		// Clearing first lets a second Build start from empty lists instead of keeping the last
		// scene's objects.
		handlers.Clear();
		persistentSystems.Clear();

		// Camera rig
		GameObject rig = new GameObject("CameraRig");
		// Tagged MainCamera so Camera.main finds this rig.
		rig.tag = "MainCamera";
		Camera camera = rig.AddComponent<Camera>();
		camera.orthographicSize = 10f;
		// Placed 30 units up and pitched 90 degrees to look straight down.
		rig.transform.position = new Vector3(0f, 30f, 0f);
		rig.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		PlayerController player = rig.AddComponent<PlayerController>();

		World = new GameObject("World").transform;
		new GameObject("LanguageManager").AddComponent<LanguageManager>();
		GameObject managers = new GameObject("Managers");
		ParametersManager parameters = managers.AddComponent<ParametersManager>();
		// The ParametersManager exists before its values are set, so its parameters object is
		// filled in place.
		SetParameters(parameters.parameters);

		ResourceController resources = new GameObject("ResourceController").AddComponent<ResourceController>();
		// Both arrays are indexed by resource type value.
		resources.startingCounts = StartingCounts();
		resources.startingCaps = StartingCaps();
		AddHandler(resources.gameObject, ORDER_RESOURCES);

		Canvas = SceneKit.Obj("Canvas").transform;
		UIController uiController = SceneKit.Add<UIController>("UIController", Canvas);
		UIState loadingHud = SceneKit.State("Loading_HUD", Canvas);
		UIState defaultView = SceneKit.State("DefaultView", Canvas);
		// The controller opens on the default view with no overlays.
		uiController.startState = defaultView;
		uiController.startOverlays = new UIState[0];
		SceneKit.Add<ObjectPool>("ObjectPool", Canvas);

		// Resource counts on the HUD, named as the collection feedback looks them up
		string[] icons = { "MetalIcon", "SilicaIcon", "DeuteriumIcon", "FoodIcon", "PowerIcon", "PopulationDisplay" };
		// Paired by index with icons, so the two arrays must keep the same length and order. The
		// icons' names are the ones the collection feedback looks up.
		ResourceType[] types = { ResourceType.METAL, ResourceType.SILICA, ResourceType.DEUTERIUM, ResourceType.FOODWATER, ResourceType.POWER, ResourceType.POPULATION };
		for (int i = 0; i < icons.Length; i++)
		{
			SceneKit.Add<ResourceLabelDisplay>(icons[i], defaultView.display.transform).type = types[i];
		}

		// Loading overlay: progress, tips and the clock's label
		LoadingTipsManager tips = loadingHud.gameObject.AddComponent<LoadingTipsManager>();
		// Moves the tip label into the loading overlay's display so it shows and hides with that
		// display.
		tips.tipLabel.transform.SetParent(loadingHud.display.transform, false);
		tips.englishTips = ENGLISH_TIPS;
		tips.frenchTips = FRENCH_TIPS;

		// Settings overlay
		UIState settings = SceneKit.State("Settings", Canvas);
		settings.disableMovement = true;
		SettingsController settingsController = settings.gameObject.AddComponent<SettingsController>();
		// The sliders and language buttons move into the settings display so they only show with
		// the overlay.
		foreach (Component part in new Component[] { settingsController.sensitivitySlider, settingsController.effectsSlider, settingsController.musicSlider, settingsController.frenchButton, settingsController.englishButton })
		{
			part.transform.SetParent(settings.display.transform, false);
		}
		settingsController.activeLanguageColour = Color.white;
		settingsController.idleLanguageColour = Color.grey;
		// Listeners are bound by method name, so each name must match a public method on
		// SettingsController.
		settingsController.englishButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(settingsController, "ToEnglish");
		settingsController.frenchButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(settingsController, "ToFrench");
		SceneKit.Add<Button>("CloseButton", settings.display.transform).onClick.AddPersistentListener(settingsController, "HideSettings");
		SceneKit.Add<Button>("SettingsButton", defaultView.display.transform).onClick.AddPersistentListener(settingsController, "ShowSettings");

		// Music and effects
		DisasterManager disasters = new GameObject("DisasterManager").AddComponent<DisasterManager>();
		AddHandler(disasters.gameObject, ORDER_OTHERS);
		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		audio.backgroundCrossfadeDuration = 2f;

		// Runs every part between the core objects and the DataManager and clock. Parts can use
		// Canvas, World and the pool, and their handlers are added before the sort below.
		BuildParts();

		// Saving and the clock, last; the way back to the planet view saves first
		DataManager dataManager = managers.AddComponent<DataManager>();
		LoadLevel loadLevel = managers.AddComponent<LoadLevel>();
		Button planetButton = SceneKit.Add<Button>("PlanetViewButton", defaultView.display.transform);
		// Listeners are added in this order, so the button saves before it loads the planet view.
		planetButton.onClick.AddPersistentListener(dataManager, "Save");
		planetButton.onClick.AddPersistentListener(loadLevel, "LoadLevelNum", Scenes.PLANET_VIEW);
		dataManager.toSave = -1;
		dataManager.autoSave = true;
		// With autosave on, the DataManager saves on its own every 60 seconds.
		dataManager.secondsBetweenAutoSaves = 60;
		dataManager.progressBar.transform.SetParent(loadingHud.display.transform, false);
		dataManager.autoSaveIcon.transform.SetParent(defaultView.display.transform, false);
		dataManager.reportURL = SceneKit.ServerAddress + "/admin/jobs/report_save_failure.php";

		GameObject clock = new GameObject("TimeManager");
		DynamicTranslationController clockText = clock.AddComponent<DynamicTranslationController>();
		clockText.translations = new[] { new DynamicTranslationController.Translation { key = "resolving", english = "Catching up on lost time...", french = "Rattrapage du temps écoulé..." } };
		TimeManager timeManager = clock.AddComponent<TimeManager>();
		timeManager.resolvePassedTime = true;
		// 60 × 60 × 24 × 3 = 259,200 seconds, so at most three days of absence are caught up.
		timeManager.maxTimeToResolve = 60f * 60f * 24f * 3f;
		timeManager.loadingBar.transform.SetParent(loadingHud.display.transform, false);
		timeManager.loadingLabel.transform.SetParent(loadingHud.display.transform, false);
		// A copy taken now, after every part has run. Later additions to the list are not seen by
		// the TimeManager.
		timeManager.persistentSystemObjects = persistentSystems.ToArray();
		AddHandler(clock, ORDER_TIME);

		// List.Sort is not stable, so handlers sharing an order, like the two at ORDER_OTHERS, may
		// not keep the order they were added in.
		handlers.Sort((a, b) => a.Key.CompareTo(b.Key));
		// Only the objects are kept, in ascending order: resources first and the clock last.
		dataManager.dataHandlerObjs = handlers.ConvertAll(h => h.Value).ToArray();
	}

	/// <summary>The parts of the base, in the order their objects are made.</summary>
	static void BuildParts()
	{
		// Order matters: BuildBuildings makes the BuildingViewController and the card prefab that
		// BuildBuildingViews and the build menu look up. Each part can use what the parts before
		// it made.
		BuildMap();
		BuildBuildings();
		BuildBuildingViews();
		BuildSpecialists();
		BuildRovers();
		BuildMissions();
		BuildDisasters();
		BuildOnline();
		BuildStore();
		BuildPresetBases();
		BuildTutorial();
	}

	/// <summary>
	/// Partial methods with no body are removed along with their calls, so a missing part leaves
	/// BuildParts running the rest.
	/// </summary>
	static partial void BuildMap();
	static partial void BuildBuildings();
	static partial void BuildBuildingViews();
	static partial void BuildSpecialists();
	static partial void BuildRovers();
	static partial void BuildMissions();
	static partial void BuildDisasters();
	static partial void BuildTutorial();
	static partial void BuildOnline();
	static partial void BuildStore();
	static partial void BuildPresetBases();

	static int[] StartingCounts()
	{
		// Sized to the number of resource types, so every type without a value here starts at 0.
		int[] counts = new int[System.Enum.GetValues(typeof(ResourceType)).Length];
		counts[(int)ResourceType.METAL] = 1000;
		counts[(int)ResourceType.SILICA] = 1000;
		counts[(int)ResourceType.FOODWATER] = 100;
		counts[(int)ResourceType.POWER] = 50;
		return counts;
	}

	static int[] StartingCaps()
	{
		// The same layout as the counts. Types not listed, including any added later, get a cap of
		// 0.
		int[] caps = new int[System.Enum.GetValues(typeof(ResourceType)).Length];
		caps[(int)ResourceType.METAL] = 5000;
		caps[(int)ResourceType.SILICA] = 5000;
		caps[(int)ResourceType.DEUTERIUM] = 500;
		caps[(int)ResourceType.FOODWATER] = 500;
		caps[(int)ResourceType.POWER] = 500;
		caps[(int)ResourceType.MAINTENANCE] = 500;
		caps[(int)ResourceType.POPULATION] = 10;
		caps[(int)ResourceType.ROVER_SPACE] = 2;
		caps[(int)ResourceType.ROVERS] = 100;
		return caps;
	}

	static void SetParameters(GameParameters _p)
	{
		// Values grouped by system prefix. Each min value is at or below its max, such as
		// storm_minTimeBetween 1800 and storm_maxTimeBetween 7200.
		_p.buildings_offlinePowerDecayMod = 0.5f;
		_p.buildings_offlinePowerMinLevel = 0.25f;
		_p.buildings_timeBeforeUpgradePrompt = 30.0f;
		_p.buildings_timeBetweenDisasterChecks = 60.0f;
		_p.crash_happinessReward = 5;
		_p.crash_metalReward = 200;
		_p.crash_rescueDuration = 30.0f;
		_p.crash_silicaReward = 200;
		_p.crash_windowToRescue = 600.0f;
		_p.decompression_constantChance = 0.02f;
		_p.decompression_happinessReward = 5;
		_p.decompression_maintenanceToFix = 50;
		_p.decompression_maxMaintenanceChanceReduction = 0.02f;
		_p.decompression_maxSpecFatigueChance = 0.05f;
		_p.decompression_metalReward = 150;
		_p.decompression_minMaintenanceChanceReduction = 0.005f;
		_p.decompression_minSpecFatigueChance = 0.01f;
		_p.decompression_silicaReward = 150;
		_p.decompression_specChanceReductionPerLevel = 0.002f;
		_p.decompression_specialistFatigueThreshold = 0.3f;
		_p.decompression_warningDuration = 120.0f;
		_p.fire_constantChance = 0.02f;
		_p.fire_happinessReward = 5;
		_p.fire_maintenanceToFix = 50;
		_p.fire_maxMaintenanceChanceReduction = 0.02f;
		_p.fire_maxSpecFatigueChance = 0.05f;
		_p.fire_metalReward = 150;
		_p.fire_minMaintenanceChanceReduction = 0.005f;
		_p.fire_minSpecFatigueChance = 0.01f;
		_p.fire_silicaReward = 150;
		_p.fire_specChanceReductionPerLevel = 0.002f;
		_p.fire_specialistFatigueThreshold = 0.3f;
		_p.fire_warningDuration = 120.0f;
		_p.population_amountPerSpecialist = 5;
		_p.population_maxHealRate = 0.02f;
		_p.population_maxPremiumSkillPoints = 12;
		_p.population_maxStartHealth = 120;
		_p.population_maxStartingSkillPoints = 6;
		_p.population_minHealRate = 0.005f;
		_p.population_minPremiumSkillPoints = 8;
		_p.population_minStartHealth = 80;
		_p.population_minStartingSkillPoints = 2;
		_p.population_premiumPerSpecSlot = 50;
		_p.premium_costPerAmazingSpecialist = 100;
		_p.premium_costToReroll = 10;
		_p.premium_perMetal = 20;
		_p.shipping_maxDangerTime = 600.0f;
		_p.shipping_maxSafeTime = 1800.0f;
		_p.shipping_minDangerTime = 120.0f;
		_p.shipping_minSafeTime = 600.0f;
		_p.storm_happinessReward = 5;
		_p.storm_maxDuration = 300.0f;
		_p.storm_maxSolarPanelDust = 100.0f;
		_p.storm_maxSolarPowerOutputReduction = 0.8f;
		_p.storm_maxTimeBetween = 7200.0f;
		_p.storm_metalReward = 100;
		_p.storm_minDuration = 60.0f;
		_p.storm_minTimeBetween = 1800.0f;
		_p.storm_silicaReward = 100;
		_p.storm_solarPanelDustPerSecond = 1.0f;
	}
}
