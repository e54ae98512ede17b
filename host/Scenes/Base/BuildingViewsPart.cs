/*
 * Builds the overlays opened from a tapped building's panel. BuildBuildingViews runs after
 * BuildBuildings, finds the BuildingViewController it made, and adds its info button. It then
 * makes the upgrade overlay, the simple, training and rover bay info views, and the premium skip
 * offer. Each panel is a UI state, and its buttons go inside that state's display and call the
 * panel's methods by name. The helpers at the end make stat bars, translated labels and such
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a tapped building opens: its upgrade overlay, its info views, the offer to skip its build or
/// upgrade for premium currency; and the resource store and the premium store opened when currency is short.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// Sizes the eight parallel arrays of the rover bay view. Slot i uses index i in every array.
	/// </summary>
	const int ROVER_BAY_SLOTS = 3;

	static partial void BuildBuildingViews()
	{
		// Requires the BuildingViewController that BuildBuildings made, which is why that part
		// runs first.
		BuildingViewController view = Object.FindObjectOfType<BuildingViewController>();
		SceneKit.Add<Button>("InfoButton", view.actionPanel.transform).onClick.AddPersistentListener(view, "ShowInfo");

		BuildUpgradeOverlay();

		// The simple view's bar has no label text.
		SimpleBuildingInfoView simple = StatePanel<SimpleBuildingInfoView>("SimpleBuildingInfoOverlay");
		simple.displayBar = StatBar(simple.transform, null);
		ViewButton("CloseButton", simple, "HideSimpleBuilding");
		ViewButton("InfoToggle", simple, "ToggleInfoWindow");

		TrainingBuildingInfoView training = StatePanel<TrainingBuildingInfoView>("TrainingBuildingInfoOverlay");
		training.GetComponent<UIState>().disableMovement = true;
		// Arguments come in threes: a key, the English text, then the French text.
		SceneKit.Texts(training.gameObject, "building_locked_prefix", "Level ", "Niveau ", "locked_suffix", " required", " requis");
		training.displayBar = StatBar(training.transform, "Training speed");
		// Idle specialists are listed in a menu inside the training view's display, with rows from
		// the specialist row prefab.
		training.specialistAssignmentScrollMenu = CrewMenu("IdleSpecialists", training.GetComponent<UIState>().display.transform, SpecialistRow(mapAndBuildingPrefabs));
		training.specialistSlotControllers = CrewSlots(training.GetComponent<UIState>().display.transform);
		ViewButton("CloseButton", training, "Hide");
		ViewButton("InfoToggle", training, "ToggleInfoBox");

		BuildRoverBayView();

		PremiumSkipController skip = StatePanel<PremiumSkipController>("PremiumSkipOverlay");
		ViewButton("BuyPremiumButton", skip, "PurchaseSkip");
		ViewButton("CloseButton", skip, "Hide");
	}

	static void BuildUpgradeOverlay()
	{
		UpgradeOverlayController upgrade = StatePanel<UpgradeOverlayController>("UpgradeOverlay");
		upgrade.translator = SceneKit.Texts(upgrade.gameObject,
			"upgrade_to_level", "Upgrade to level ", "Amélioration au niveau ",
			"fully_upgraded", "Fully upgraded", "Amélioration maximale",
			"cargo_increase", "Cargo", "Chargement",
			"mine_speed_increase", "Mining speed", "Vitesse d'extraction",
			"move_speed_increase", "Speed", "Vitesse",
			"spec_slot", "Specialists", "Spécialistes",
			"automation", "Automation", "Automatisation");
		Transform display = upgrade.GetComponent<UIState>().display.transform;
		// Four bars are made and hidden, and the overlay fills and shows the ones it needs.
		upgrade.upgradeBars = new UpgradeBuildingBarDisplay[4];
		for (int i = 0; i < upgrade.upgradeBars.Length; i++)
		{
			UpgradeBuildingBarDisplay bar = SceneKit.Add<UpgradeBuildingBarDisplay>("UpgradeBar" + i, display);
			bar.listOfIcons.AddRange(Sprites("ICON_Specialists", "ICON_Rover"));
			bar.lockedIcon = new Sprite { name = "ICON_Locked" };
			bar.gameObject.SetActive(false);
			upgrade.upgradeBars[i] = bar;
		}
		// Renamed and nested in the soft buy button. Commands.Press matches by object name, so
		// "press SoftUpgradeButton" reaches it.
		upgrade.upgradeButton.name = "SoftUpgradeButton";
		upgrade.upgradeButton.transform.SetParent(upgrade.softBuyButton.transform, false);
		// Both warnings switch between English and French with the language.
		TranslatedLabel(upgrade.lowResourcesText, "Not enough resources", "Pas assez de ressources");
		TranslatedLabel(upgrade.noPowerText, "No power", "Pas d'énergie");
		upgrade.upgradeButton.onClick.AddPersistentListener(upgrade, "SoftUpgrade");
		ViewButton("PremiumButton", upgrade, "PremiumUpgrade");
		ViewButton("CloseButton", upgrade, "Hide");
	}

	static void BuildRoverBayView()
	{
		RoverBayInfoView bay = StatePanel<RoverBayInfoView>("RoverBayInfoOverlay");
		SceneKit.Texts(bay.gameObject, "building_locked_prefix", "Level ", "Niveau ", "locked_suffix", " required", " requis");
		bay.displayBar = StatBar(bay.transform, "Rovers");
		bay.roverBaySprites = Sprites("RoverBaySprite");
		bay.roverNameLabels = new Text[ROVER_BAY_SLOTS];
		bay.roverLevelLabels = new Text[ROVER_BAY_SLOTS];
		bay.roverImages = new Image[ROVER_BAY_SLOTS];
		bay.roverHealthBars = new Image[ROVER_BAY_SLOTS];
		bay.roverDisplays = new GameObject[ROVER_BAY_SLOTS];
		bay.emptyDisplays = new GameObject[ROVER_BAY_SLOTS];
		bay.lockedDisplays = new GameObject[ROVER_BAY_SLOTS];
		bay.lockedLabels = new Text[ROVER_BAY_SLOTS];
		for (int i = 0; i < ROVER_BAY_SLOTS; i++)
		{
			// Each slot has three children, Rover, Empty and Locked, and the labels and images sit
			// inside the Rover or Locked child.
			Transform slot = SceneKit.Obj("RoverSlot" + i, bay.GetComponent<UIState>().display.transform).transform;
			bay.roverDisplays[i] = SceneKit.Obj("Rover", slot);
			bay.emptyDisplays[i] = SceneKit.Obj("Empty", slot);
			bay.lockedDisplays[i] = SceneKit.Obj("Locked", slot);
			bay.roverNameLabels[i] = SceneKit.Label("Name", bay.roverDisplays[i].transform, "");
			bay.roverLevelLabels[i] = SceneKit.Label("Level", bay.roverDisplays[i].transform, "");
			bay.roverImages[i] = SceneKit.Add<Image>("Picture", bay.roverDisplays[i].transform);
			bay.roverHealthBars[i] = SceneKit.Add<Image>("Health", bay.roverDisplays[i].transform);
			bay.lockedLabels[i] = SceneKit.Label("LockedLabel", bay.lockedDisplays[i].transform, "");
		}
		ViewButton("CloseButton", bay, "Hide");
		ViewButton("InfoToggle", bay, "ToggleInfoBox");
	}

	/// <summary>An info view's stat bar, inside its display: a name, a number and a fill.</summary>
	static BuildingInfoOverlayController.DisplayBar StatBar(Transform _view, string _name)
	{
		// The bar sits inside the view's display. A null name gives an empty label.
		Transform bar = SceneKit.Obj("StatBar", _view.GetComponent<UIState>().display.transform).transform;
		return new BuildingInfoOverlayController.DisplayBar
		{
			statsText = SceneKit.Label("StatName", bar, _name ?? ""),
			statsNumber = SceneKit.Label("StatNumber", bar, ""),
			statsBar = SceneKit.Add<Image>("StatFill", bar)
		};
	}

	/// <summary>A label showing its English or French text as the language is.</summary>
	static void TranslatedLabel(GameObject _label, string _english, string _french)
	{
		// The English text is set first so the label shows something before the translation is
		// applied.
		_label.AddComponent<Text>().text = _english;
		SceneKit.Translate(_label, _english, _french);
	}

	/// <summary>A button in a state panel's display calling _method on the panel.</summary>
	static Button ViewButton(string _name, Component _panel, string _method)
	{
		// The panel must be on an object with a UIState. The button goes in that state's display
		// and calls _method on the panel by name.
		Button button = SceneKit.Add<Button>(_name, _panel.GetComponent<UIState>().display.transform);
		button.onClick.AddPersistentListener(_panel, _method);
		return button;
	}
}
