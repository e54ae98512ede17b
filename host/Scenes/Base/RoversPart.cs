/*
 * Builds the rover side of the base scene. BuildRovers first makes the shared list row and the
 * pooled status icon, then the RoverManager with its data file, rover prefab and sprites,
 * registered as a handler and persistent system. It puts a garage on the rover bay building
 * prefab, then builds the build overlay, the rover list view, the HUD idle count and the
 * tapped-rover panel. The list view, the POI overlay's rover menu and the info panel all reuse one
 * row prefab, so changing RoverRow changes all three. Buttons are wired with persistent listeners
 * that name their target method as a string, which must match a method on that target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rovers: their manager and prefab, the rover bay's garage, the build overlay, the rover list and
/// the tapped rover's panel, the idle count on the HUD and the status icons that follow the rovers.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// Seconds a rover bay takes to build one rover; copied into each garage below.
	/// </summary>
	public const float ROVER_BUILD_TIME = 30f;

	static partial void BuildRovers()
	{
		ObjectPool pool = UnityEngine.Object.FindObjectOfType<ObjectPool>();
		GameObject hud = defaultViewDisplay();
		// Built once and shared: the rover list, the POI overlay's rover menu and a clone in the
		// info panel all use this row.
		GameObject row = RoverRow();
		AddPooledPrefabs(row, RoverStatusPrefab());

		// Manager
		GameObject managerObject = new GameObject("RoverManager");
		SceneKit.Texts(managerObject,
			"rover_unlock_title", "Rover ready to build!", "Rover prêt à construire !",
			"rover_unlock_body", "Your rover bay has room for a new rover.", "Votre hangar a de la place pour un nouveau rover.");
		RoverManager manager = managerObject.AddComponent<RoverManager>();
		manager.roverDataFile = DataFile("Rovers.xml");
		manager.roverPrefab = RoverPrefab();
		manager.unlockSprite = new Sprite { name = "RoverUnlock" };
		// Three blank sprites named Rover0, Rover1 and Rover2.
		manager.roverSprites = BlankSprites("Rover", 3);
		AddHandler(managerObject, ORDER_ROVERS);
		AddPersistentSystem(managerObject);

		// The rover bay builds them: its garage, saved with the building
		GameObject bay = Array.Find(UnityEngine.Object.FindObjectOfType<BuildingManager>().buildingPrefabs, p => p.name == "RoverBayPrefab");
		// Needs a building prefab named RoverBayPrefab; if none exists, bay is null and this line
		// throws.
		RoverGarageController garage = bay.AddComponent<RoverGarageController>();
		garage.roverBuildTime = ROVER_BUILD_TIME;
		// Making the garage the building's data handler is what ties its state to the building's
		// own save data.
		bay.GetComponent<BuildingController>().dataHandler = garage;

		// Rover choice of a rover bay with room
		UIState build = SceneKit.State("RoverBuildOverlay", Canvas);
		RoverBuildOverlayController buildOverlay = build.gameObject.AddComponent<RoverBuildOverlayController>();
		// Each tier's button calls the overlay method of the same name, e.g.
		// "PurchaseLightRoverButton" calls PurchaseLightRover, and "HideButton" closes it.
		foreach (string tier in new[] { "PurchaseLightRover", "PurchaseMediumRover", "PurchaseHeavyRover", "Hide" })
		{
			SceneKit.Add<Button>(tier + "Button", build.display.transform).onClick.AddPersistentListener(buildOverlay, tier);
		}

		// The rover list, opened from the HUD
		UIState list = SceneKit.State("RoverView", Canvas);
		list.disableMovement = true;
		RoverViewController view = list.gameObject.AddComponent<RoverViewController>();
		// The scroll menu sits inside a Viewport child of the list's display.
		view.roverMenu = SceneKit.Add<ScrollMenu>("RoverList", SceneKit.Obj("Viewport", list.display.transform).transform);
		view.roverMenu.buttonPrefab = row;
		// Rows are 160 high with 10 between them.
		view.roverMenu.buttonHeight = 160;
		view.roverMenu.verticalMargin = 10f;
		SceneKit.Add<Button>("CloseButton", list.display.transform).onClick.AddPersistentListener(view, "Hide");
		SceneKit.Add<Button>("RoverButton", hud.transform).onClick.AddPersistentListener(view, "Show");
		UnityEngine.Object.FindObjectOfType<POIOverlayController>().roverMenu.buttonPrefab = row;

		// Idle rovers on the HUD
		RoverNotificationDisplay idle = SceneKit.Add<RoverNotificationDisplay>("RoverNotification", hud.transform);
		// The label is moved under the display object so it shows and hides together with it.
		idle.label.transform.SetParent(idle.displayObject.transform, false);

		// A tapped rover's panel
		RoverInfoDisplayController info = SceneKit.Add<RoverInfoDisplayController>("RoverInfo", Canvas);
		// Instantiate names the copy with a "(Clone)" suffix, so the next line gives it back the
		// row's own name.
		info.roverDisplay = UnityEngine.Object.Instantiate(row, info.displayObject.transform).GetComponent<RoverDisplayListItem>();
		info.roverDisplay.name = "RoverListItem";
		info.cargoLabel.transform.SetParent(info.displayObject.transform, false);
		// The panel starts hidden until a rover is tapped.
		info.displayObject.SetActive(false);
	}

	/// <summary>A rover: its collider, the path it follows and the displays over it; one look per size.</summary>
	static GameObject RoverPrefab()
	{
		// The rover prefab lives with the other map and building prefabs rather than in the live
		// scene.
		GameObject go = new GameObject("Rover");
		go.transform.SetParent(mapAndBuildingPrefabs, false);
		BoxCollider box = go.AddComponent<BoxCollider>();
		// A 1-unit cube raised by half its height, so its base sits on the ground plane.
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = new Vector3(1f, 1f, 1f);
		go.AddComponent<PathFollower>();
		RoverController rover = go.AddComponent<RoverController>();
		rover.crashStartConvoName = "crash_start";
		rover.crashFailedConvoName = "crash_fail";
		rover.crashSuccessConvoName = "crash_success";
		rover.displayObjects = new GameObject[3];
		// One look per rover size, each a sprite child named Look0 to Look2 using sprites Rover0
		// to Rover2.
		for (int i = 0; i < rover.displayObjects.Length; i++)
		{
			rover.displayObjects[i] = SpriteChild("Look" + i, go.transform, "Rover" + i);
		}
		// The crash, headlight and selection displays start off, so a new rover shows only its
		// look.
		foreach (GameObject part in new[] { rover.crashDisplay, rover.headlightObj, rover.selectionDisplay })
		{
			part.SetActive(false);
		}
		return go;
	}

	/// <summary>The pooled icon over a working rover: its status, a ring and its cargo fill.</summary>
	static GameObject RoverStatusPrefab()
	{
		GameObject go = SceneKit.Obj("RoverStatusPrefab", mapAndBuildingPrefabs);
		RoverStatusIcon icon = go.AddComponent<RoverStatusIcon>();
		// Icons are added in this order: mining, flipped, heading home, stuck; RoverStatusIcon
		// picks from the list by position.
		icon.statusIconList.AddRange(Sprites("RoverMineIcon", "RoverFlippedIcon", "RoverHomeIcon", "RoverstuckIcon"));
		icon.offSet = new Vector3(0f, 1f, 0f);
		// Icons float one unit above the rover and let taps pass through to what is under them.
		LetTapsThrough(go);
		return go;
	}

	/// <summary>A row of the rover lists: number, level, health, crew, and its buttons.</summary>
	static GameObject RoverRow()
	{
		GameObject row = SceneKit.Obj("RoverListItem", mapAndBuildingPrefabs);
		row.AddComponent<Image>();
		RoverDisplayListItem item = row.AddComponent<RoverDisplayListItem>();
		// English and French texts for a free slot and a locked slot.
		item.translator = SceneKit.Texts(row, "slot_available", "Slot available", "Place libre", "locked", "Locked", "Verrouillé");
		item.recallButtonStartColour = Color.white;
		item.recallingColour = Color.yellow;
		item.specialistNameLabels = new Text[CREW_SLOTS];
		item.specialistLevelLabels = new Text[CREW_SLOTS];
		item.specialistHealthFills = new Image[CREW_SLOTS];
		// One name, level and health widget per crew seat, CREW_SLOTS (3) of each, grouped under
		// Crew0 to Crew2 inside the rover display.
		for (int i = 0; i < CREW_SLOTS; i++)
		{
			Transform crew = SceneKit.Obj("Crew" + i, item.roverDisplay.transform).transform;
			item.specialistNameLabels[i] = SceneKit.Add<Text>("Name", crew);
			item.specialistLevelLabels[i] = SceneKit.Add<Text>("Level", crew);
			item.specialistHealthFills[i] = SceneKit.Add<Image>("Health", crew);
		}
		// Number, level, health and sprite move under the rover display so they hide with it when
		// a row shows a free or locked slot.
		foreach (Component part in new Component[] { item.roverIndexLabel, item.levelLabel, item.healthFill, item.roverSprite })
		{
			part.transform.SetParent(item.roverDisplay.transform, false);
		}
		// Upgrade and edit sit in the edit display, recall in its own display, and the build timer
		// in the construction overlay, so each group shows or hides as one.
		item.upgradeButton.transform.SetParent(item.editDisplay.transform, false);
		item.editButton.transform.SetParent(item.editDisplay.transform, false);
		item.recallButton.transform.SetParent(item.recallDisplay.transform, false);
		item.timeLabel.transform.SetParent(item.roverConstructionOverlay.transform, false);
		item.upgradeButton.onClick.AddPersistentListener(item, "TriggerUpgrade");
		item.editButton.onClick.AddPersistentListener(item, "ShowSpecialistSelection");
		// The recall and select objects get their Button here, so the listener has something to
		// attach to.
		item.recallButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, "RecallRover");
		item.selectButton.AddComponent<Button>().onClick.AddPersistentListener(item, "SelectToggle");
		Button build = SceneKit.Add<Button>("BuildButton", row.transform);
		build.onClick.AddPersistentListener(item, "TriggerBuildOverlay");
		build.gameObject.SetActive(false); // the rover list shows it on a free slot's row
		// The skip button lives on the construction overlay, so it is only reachable while a rover
		// is being built.
		SceneKit.Add<Button>("SkipButton", item.roverConstructionOverlay.transform).onClick.AddPersistentListener(item, "TriggerPremiumSkip");
		item.selectionDisplay.SetActive(false);
		// Selection and construction visuals start off; the list turns them on per row.
		item.roverConstructionOverlay.SetActive(false);
		return row;
	}
}
