/*
 * Builds the buildings side of the base scene. The notification icons, collection feedback and
 * build menu card are made as prefabs and added to the pool. BuildingManager gets one prefab per
 * building in the data file and is registered for saving and for the clock. A full-screen touch
 * area behind the HUD takes taps on the map. After the build menu and building panel come the
 * unlock, rewards, caution, dialogue, tip and achievement objects. BuildingCardPrefab must run
 * before BuildNewBuildingView, which finds the card by name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The buildings of the base: their prefabs and manager, placing them, tapping them, their panels and popups,
/// and the dialogue, tips, achievements and rewards they report to.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// Also sizes the caution displays, and display i is named after TipType i. The order here must
	/// follow TipType.
	/// </summary>
	static readonly string[] TIP_CONVERSATIONS = { "tip_damaged_rover", "tip_dead_specialist", "tip_low_power", "tip_stuck_rover" };
	/// <summary>
	/// Positions matter: BuildingPrefab assigns index 0 as harvest, 1 no power, 2 disaster, 3
	/// broken and 4 upgrade prompt. Only 0 gets a Collect listener, and only 2 lets taps through.
	/// </summary>
	static readonly string[] NOTIFICATION_PREFABS = { "HarvestNotification", "NoPowerNotification", "DisasterNotification", "BrokenNotification", "UpgradePrompt" };

	static partial void BuildBuildings()
	{
		ObjectPool pool = UnityEngine.Object.FindObjectOfType<ObjectPool>();
		GameObject hud = defaultViewDisplay();

		// Icons over the buildings and the collection feedback, handed out by the pool
		GameObject[] notifications = new GameObject[NOTIFICATION_PREFABS.Length];
		for (int i = 0; i < notifications.Length; i++)
		{
			// Every notification gets a Button, but only the harvest icon's button is wired to a
			// handler.
			notifications[i] = SceneKit.Obj(NOTIFICATION_PREFABS[i], mapAndBuildingPrefabs);
			Button button = notifications[i].AddComponent<Button>();
			if (i == 0)
			{
				ResourceCollectionIconController icon = notifications[i].AddComponent<ResourceCollectionIconController>();
				button.onClick.AddPersistentListener(icon, "Collect");
			}
		}
		// The disaster icon lets taps fall through to the touch area behind it, so tapping it
		// reaches the building underneath.
		notifications[2].AddComponent<DisasterNotificationController>();
		LetTapsThrough(notifications[2]);
		GameObject feedback = SceneKit.Obj("FeedbackCollection", mapAndBuildingPrefabs);
		// The icon sprites are named in this order for the feedback manager.
		feedback.AddComponent<ResourceCollectionFeedbackManager>().iconSprites = Sprites("ICON_CollectFood", "ICON_CollectPower", "ICON_CollectMetal", "ICON_CollectSilica", "ICON_CollectDueterium", "ICON_CollectPeople", "ICON_CollectMaintenance");
		GameObject card = BuildingCardPrefab();
		// The five notifications, the feedback object and the card all become pooled prefabs
		// handed out by name.
		AddPooledPrefabs(notifications);
		AddPooledPrefabs(feedback, card);

		// The manager, with one prefab for each building of the data file, in its order
		GameObject managerObject = new GameObject("BuildingManager");
		SceneKit.Texts(managerObject,
			"unlocked", "unlocked!", "débloqué !",
			"area_of_effect", "Area of effect", "Zone d'effet",
			"resource_generation_period", "Production time", "Temps de production",
			"resource_generation_amount", "Production", "Production",
			"population", "Population", "Population",
			"resource_capacity", "Capacity", "Capacité",
			"training_speed", "Training speed", "Vitesse de formation",
			"specialist", "Specialists", "Spécialistes",
			"rover_capacity", "Rovers", "Rovers");
		BuildingManager manager = managerObject.AddComponent<BuildingManager>();
		manager.buildingFile = DataFile("Buildings.xml");
		manager.uiObjectPool = pool;
		// Loads the same file the manager holds, so buildingPrefabs index i matches data entry i.
		BuildingData[] data = BuildingXMLLoader.Load(manager.buildingFile.bytes).data;
		manager.buildingPrefabs = new GameObject[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			manager.buildingPrefabs[i] = BuildingPrefab(data[i], notifications);
		}
		// Saved at ORDER_BUILDINGS (20), after the map, specialists and rovers.
		AddHandler(managerObject, ORDER_BUILDINGS);
		AddPersistentSystem(managerObject);

		// Taps on the map: buildings, points of interest and open ground, on a full-screen touch target behind the HUD
		BuildingRaycaster raycaster = SceneKit.Add<BuildingRaycaster>("TouchArea", Canvas);
		// As the first child of the canvas it draws behind every other canvas child, so HUD
		// buttons take a tap before it does.
		raycaster.transform.SetAsFirstSibling();
		// Centred on the screen and sized to it at build time, so a later screen size change is
		// not followed.
		raycaster.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		((RectTransform)raycaster.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		raycaster.gameObject.AddComponent<UITouchableArea>();
		raycaster.gameObject.AddComponent<Button>().onClick.AddPersistentListener(raycaster, "TestRay");
		// The three points of interest are taken by position: 0 metal, 1 silica, 2 explore.
		raycaster.metalPOI = tapPOIs[0];
		raycaster.silicaPOI = tapPOIs[1];
		raycaster.explorePOI = tapPOIs[2];

		// Also makes the BuildingCard lookup and the BuildingView state that BuildBuildingViews
		// later finds.
		BuildingViewController view = BuildNewBuildingView(data);
		manager.buildingView = view;

		// Popups and reports
		UnlockDisplayController unlock = StatePanel<UnlockDisplayController>("UnlockScreen");
		SceneKit.Texts(unlock.gameObject, "ok", "OK", "OK", "next", "Next", "Suivant");
		SceneKit.Add<Button>("OkButton", unlock.GetComponent<UIState>().display.transform).onClick.AddPersistentListener(unlock, "Hide");

		RewardsScreenController rewards = StatePanel<RewardsScreenController>("RewardsScreen");
		SceneKit.Add<Button>("ClaimButton", rewards.GetComponent<UIState>().display.transform).onClick.AddPersistentListener(rewards, "Claim");

		FeedbackPool feedbackPool = SceneKit.Add<FeedbackPool>("FeedbackPool", Canvas);
		// Collects every ResourceLabelDisplay that exists so far, including the six HUD counts
		// made in Build.
		foreach (ResourceLabelDisplay icon in UnityEngine.Object.FindObjectsOfType<ResourceLabelDisplay>())
		{
			feedbackPool.iconsToMoveTo.Add(icon.gameObject);
		}

		CautionDisplayManager cautions = SceneKit.Add<CautionDisplayManager>("Cautions", hud.transform);
		// Each caution starts hidden and flashes red once shown.
		cautions.cautionDisplays = new GameObject[TIP_CONVERSATIONS.Length];
		for (int i = 0; i < TIP_CONVERSATIONS.Length; i++)
		{
			cautions.cautionDisplays[i] = SceneKit.Obj("Caution_" + (TipType)i, cautions.transform);
			cautions.cautionDisplays[i].AddComponent<Image>();
			UIRepeatingFlash flash = cautions.cautionDisplays[i].AddComponent<UIRepeatingFlash>();
			flash.flashColour = Color.red;
			flash.runOnStart = true;
			cautions.cautionDisplays[i].SetActive(false);
		}

		DialogueController dialogue = SceneKit.Add<DialogueController>("DialogueController", Canvas);
		dialogue.conversationFile = DataFile("Conversations.xml");
		SceneKit.Add<Button>("NextButton", dialogue.dialogueDisplay.transform).onClick.AddPersistentListener(dialogue, "NextLine");

		TipManager tips = new GameObject("TipManager").AddComponent<TipManager>();
		tips.convoNames = TIP_CONVERSATIONS;
		// Registered for saving and for the clock like the manager, but at ORDER_OTHERS.
		tips.secondsBetween = SECONDS_BETWEEN_TIPS;
		AddHandler(tips.gameObject, ORDER_OTHERS);
		AddPersistentSystem(tips.gameObject);

		AchievementManager achievements = new GameObject("AchievementManager").AddComponent<AchievementManager>();
		// Only Engineer sets isCumulative to false. Each entry has a target count and a platform
		// achievement id.
		achievements.achievements = new[]
		{
			new Achievement { name = "Builder", name_FR = "Bâtisseur", type = AchievementType.BUILD_BUILDINGS, target = 10, platformId = GPGSids.achievement_craftsman_i },
			new Achievement { name = "Surveyor", name_FR = "Géomètre", type = AchievementType.SCAN, target = 5, platformId = GPGSids.achievement_i_see_everything_i },
			new Achievement { name = "Engineer", name_FR = "Ingénieur", type = AchievementType.UPGRADE_BUILDING, target = 3, isCumulative = false, platformId = GPGSids.achievement_new_and_improved_i },
			new Achievement { name = "First Steps", name_FR = "Premiers pas", description = "Finish the tutorial", description_FR = "Terminez le tutoriel", type = AchievementType.TUTORIAL, target = 1, platformId = GPGSids.achievement_tutorial },
			new Achievement { name = "On Duty", name_FR = "En service", description = "Complete 5 missions", description_FR = "Accomplissez 5 missions", type = AchievementType.COMPLETE_MISSION, target = 5, platformId = GPGSids.achievement_diligent_i },
			new Achievement { name = "Chronicler", name_FR = "Chroniqueur", description = "Complete a story event", description_FR = "Terminez un événement de l'histoire", type = AchievementType.COMPLETE_STORY, target = 1, platformId = GPGSids.achievement_a_terrible_accident }
		};
	}

	/// <summary>An icon drawn over what it marks on the map, which a tap goes through to the touch area.</summary>
	static void LetTapsThrough(GameObject _icon)
	{
		// Includes inactive children, so graphics shown later also let taps through.
		foreach (Graphic graphic in _icon.GetComponentsInChildren<Graphic>(true))
		{
			graphic.raycastTarget = false;
		}
	}

	static Sprite[] Sprites(params string[] _names)
	{
		// Each sprite carries only its name.
		return Array.ConvertAll(_names, n => new Sprite { name = n });
	}

	/// <summary>A building as its prefab holds it: sprites for the ground and top views, a collider child,
	/// the controller with its displays, and the snapper used while placing or moving it.</summary>
	static GameObject BuildingPrefab(BuildingData _data, GameObject[] _notifications)
	{
		// Drops the "Buildings/" prefix by length, so "Buildings/SolarPanel" becomes "SolarPanel".
		// The data's prefab names are assumed to start with that prefix.
		GameObject go = new GameObject(_data.prefabName.Substring("Buildings/".Length));
		go.transform.SetParent(mapAndBuildingPrefabs, false);
		// Extra components are chosen from the prefab name: power for names with "Solar", a
		// disabled maintenance controller for "Maintenance".
		if (_data.prefabName.Contains("Solar"))
		{
			go.AddComponent<PowerController>();
		}
		if (_data.prefabName.Contains("Maintenance"))
		{
			go.AddComponent<MaintenanceController>().enabled = false;
		}
		GameObject ground = SpriteChild("Ground", go.transform, _data.spriteName);
		GameObject top = SpriteChild("Top", go.transform, _data.spriteName + "Top");
		GameObject collider = new GameObject("Collider");
		collider.transform.SetParent(go.transform, false);
		BoxCollider box = collider.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.5f, 0f);
		// The footprint comes from the first entries of the tile sizes. The box is 1 high and
		// centred at 0.5, so its bottom sits at ground level.
		box.size = new Vector3(_data.xTileSizes[0], 1f, _data.zTileSizes[0]);

		BuildingController building = go.AddComponent<BuildingController>();
		building.displayMeshesGround = new[] { ground };
		building.displayMeshesTop = new[] { top };
		// Starts with the ground sprites as the shown set.
		building.displayMeshes = building.displayMeshesGround;
		building.myCollider = box;
		// Buildings with a skill take specialists, and show the training view
		building.canHaveSpecialists = !string.IsNullOrEmpty(_data.associatedSkill);
		building.upgradeParticles.AddComponent<ParticleSystem>();
		building.upgradeParticles.SetActive(false);
		building.smokeEffect.SetActive(false);
		building.selectionDisplay.SetActive(false);
		building.constructionGearDisplay.SetActive(false);
		building.defaultColour = Color.white;
		building.disasterColour = Color.red;
		building.disabledColour = Color.grey;
		building.idleColour = Color.yellow;
		// Under construction a building is drawn at half opacity.
		building.inConstructionColour = new Color(1f, 1f, 1f, 0.5f);
		building.iconOffset = new Vector3(0f, 2f, 0f);
		// These indices must match NOTIFICATION_PREFABS.
		building.harvestNotificationPrefab = _notifications[0];
		building.noPowerNotificationPrefab = _notifications[1];
		building.disasterNotificationPrefab = _notifications[2];
		building.brokenNotificationPrefab = _notifications[3];
		building.upgradePromptPrefab = _notifications[4];
		building.fireStartConvoName = "fire_start";
		building.fireFailConvoName = "fire_fail";
		building.fireSucceedConvoName = "fire_succeed";
		building.decompressStartConvoName = "decompress_start";
		building.decompressFailConvoName = "decompress_fail";
		building.decompressSucceedConvoName = "decompress_succeed";
		// Only the command centre fades its grid display and does not use the CC flag in its
		// snapper.
		if (_data.prefabName.Contains("CommandCenter"))
		{
			building.gridDisplay.gameObject.AddComponent<ObjectFadeController>();
		}

		SnapToMapGrid snapper = go.AddComponent<SnapToMapGrid>();
		snapper.myCollider = collider.transform;
		snapper.useCC = !_data.prefabName.Contains("CommandCenter");
		snapper.canBuildColour = new Color(0.5f, 1f, 0.5f, 0.75f);
		snapper.cantBuildColour = new Color(1f, 0.5f, 0.5f, 0.75f);
		// The placement footprint starts hidden.
		snapper.buildingModeGridDisplay.SetActive(false);
		// The footprint under the preview turns the colour of whether it can be built, and passes it to its arrows
		snapper.buildingModeGridDisplay.AddComponent<SpriteRenderer>();
		SpriteRendererColourSwap swap = snapper.buildingModeGridDisplay.AddComponent<SpriteRendererColourSwap>();
		// Names and colours pair by index: can_build takes the green tint, cant_build the red.
		swap.colourNames = new[] { "can_build", "cant_build" };
		swap.colours = new[] { snapper.canBuildColour, snapper.cantBuildColour };
		snapper.colourSwaps = new[] { swap };
		GameObject arrows = SpriteChild("Arrows", snapper.buildingModeGridDisplay.transform, "MoveArrows");
		arrows.SetActive(true);
		// The arrows are active, but they only show while the footprint is, and they take its
		// colour.
		snapper.buildingModeGridDisplay.AddComponent<PropagateColourChange>().targets = new[] { arrows.GetComponent<SpriteRenderer>() };
		// The snapper stays off until the building is being placed or moved.
		snapper.enabled = false;
		return go;
	}

	static GameObject SpriteChild(string _name, Transform _parent, string _sprite)
	{
		GameObject go = new GameObject(_name);
		go.transform.SetParent(_parent, false);
		// Each sprite child starts inactive, and the controller decides which set to show.
		go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = _sprite };
		go.SetActive(false);
		return go;
	}

	/// <summary>A card of the build menu: what the building costs and does, and a button to buy it.</summary>
	static GameObject BuildingCardPrefab()
	{
		GameObject card = SceneKit.Obj("BuildingCard", mapAndBuildingPrefabs);
		card.AddComponent<Animator>();
		BuildingInfoController info = card.AddComponent<BuildingInfoController>();
		info.lockedDisplay.SetActive(false);
		info.lockedDisplayLabel.transform.SetParent(info.lockedDisplay.transform, false);
		info.lockedDisplayIcon.transform.SetParent(info.lockedDisplay.transform, false);
		// Tapping a card attempts to buy that building.
		card.AddComponent<Button>().onClick.AddPersistentListener(info, "AttemptPurchase");
		return card;
	}

	/// <summary>The build menu and the tapped building's panel.</summary>
	static BuildingViewController BuildNewBuildingView(BuildingData[] _data)
	{
		NewBuildingViewController newView = StatePanel<NewBuildingViewController>("NewBuildingView");
		newView.GetComponent<UIState>().disableMovement = true;
		newView.translator = SceneKit.Texts(newView.gameObject,
			"Social", "Social", "Social",
			"Engineering", "Engineering", "Ingénierie",
			"Production", "Production", "Production",
			"Exploration", "Exploration", "Exploration",
			"no_specialists", "No specialists", "Aucun spécialiste",
			"generic_locked", "Locked", "Verrouillé");
		// One sprite per building, in the data file's order.
		newView.buildingSprites = Sprites(Array.ConvertAll(_data, d => d.spriteName));
		HorizontalScrollMenu menu = SceneKit.Add<HorizontalScrollMenu>("BuildingScrollMenu", SceneKit.Obj("Viewport", newView.buildingMenu.transform).transform);
		// Looks up by name the card made earlier in BuildBuildings.
		menu.buttonPrefab = mapAndBuildingPrefabs.FindChild("BuildingCard").gameObject;
		menu.buttonWidth = 300;
		menu.buttonHeight = 400;
		menu.horizontalMargin = 20f;
		menu.verticalMargin = 20f;
		newView.buildingScrollMenu = menu;
		SceneKit.Add<Button>("CloseButton", newView.buildingMenu.transform).onClick.AddPersistentListener(newView, "Hide");
		Button confirm = SceneKit.Add<Button>("ConfirmButton", newView.confirmScreen.transform);
		confirm.onClick.AddPersistentListener(newView, "ConfirmPurchase");
		SceneKit.Add<Button>("CancelButton", newView.confirmScreen.transform).onClick.AddPersistentListener(newView, "CancelPurchase");
		// Each tap rotates the preview by 90 degrees.
		SceneKit.Add<Button>("RotateButton", newView.movePanel.transform).onClick.AddPersistentListener(newView, "Rotate", 90f);
		SceneKit.Add<Button>("BuildButton", defaultViewDisplay().transform).onClick.AddPersistentListener(newView, "ShowBuildingMenu");

		BuildingViewController view = StatePanel<BuildingViewController>("BuildingView");
		view.upgradeButton.onClick.AddPersistentListener(view, "ShowUpgrade");
		view.moveButton.onClick.AddPersistentListener(view, "StartMove");
		view.demolishButton.onClick.AddPersistentListener(view, "Demolish");
		view.fixButton.onClick.AddPersistentListener(view, "Fix");
		Button confirmMove = SceneKit.Add<Button>("ConfirmMoveButton", view.movePanel.transform);
		confirmMove.onClick.AddPersistentListener(view, "ConfirmMove");
		SceneKit.Add<Button>("CancelMoveButton", view.movePanel.transform).onClick.AddPersistentListener(view, "CancelMove");
		// Both confirm buttons, placing and moving, are handed to the view together.
		view.buildConfirmButtons = new[] { confirm, confirmMove };
		return view;
	}
}
