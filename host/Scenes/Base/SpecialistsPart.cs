/*
 * Builds the specialist side of the base scene. BuildSpecialists makes the specialist prefab and
 * the shared list row under a hidden holder, then the SpecialistManager with its name lists,
 * skills file and sprite sets, registered as a handler and persistent system. It adds the HUD
 * count of open slots, the specialist list view with its three tabs, and the recruit overlay with
 * four recruit cards. Last come the two crew overlays: a rover's, with an idle-specialist menu and
 * crew slots, and the launch pad's, with crew slots only. The row from SpecialistRow is reused by
 * every specialist menu and by the recruit cards, and CrewSlots and RoverRow both size their
 * arrays by CREW_SLOTS.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The specialists: their manager and prefab, the HUD count of open slots, the list view, the recruit
/// overlay, and the crew overlays of rovers and the launch pad with their slots.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// Seats per rover crew and per crew overlay; RoverRow and CrewSlots both build this many.
	/// </summary>
	const int CREW_SLOTS = 3;

	static partial void BuildSpecialists()
	{
		// Prefabs: kept under an inactive holder, as assets outside the scene
		Transform prefabs = SceneKit.Obj("SpecialistPrefabs").transform;
		// The holder is switched off before anything is added to it, so components added under it
		// do not wake until a copy is made.
		prefabs.gameObject.SetActive(false);
		GameObject specialistPrefab = new GameObject("Specialist");
		specialistPrefab.transform.SetParent(prefabs, false);
		specialistPrefab.AddComponent<SpecialistController>();
		GameObject row = SpecialistRow(prefabs);
		ObjectPool pool = UnityEngine.Object.FindObjectOfType<ObjectPool>();
		// The row is pooled so menus can reuse rows instead of creating new ones each time.
		AddPooledPrefabs(row);

		// Unity UI buttons need an EventSystem in the scene to get any clicks.
		new GameObject("EventSystem").AddComponent<EventSystem>();

		// Manager
		GameObject managerObject = new GameObject("SpecialistManager");
		SceneKit.Texts(managerObject,
			"unlock_title", "Specialist slot unlocked!", "Place de spécialiste débloquée !",
			"unlock_body", "Your colony has grown: recruit a new specialist.", "Votre colonie a grandi : recrutez un nouveau spécialiste.");
		SpecialistManager manager = managerObject.AddComponent<SpecialistManager>();
		manager.specialistPrefab = specialistPrefab;
		manager.maleNameList = DataFile("MaleNames.txt");
		manager.femaleNameList = DataFile("FemaleNames.txt");
		manager.skillsXML = DataFile("Skills.xml");
		manager.slotSprite = new Sprite { name = "SpecialistSlot" };
		manager.bodySprite = new Sprite { name = "SpecialistBody" };
		// Three blank sprites for each hair and face set, e.g. MaleHair0 to MaleHair2.
		manager.maleHairSprites = BlankSprites("MaleHair", 3);
		manager.femaleHairSprites = BlankSprites("FemaleHair", 3);
		manager.maleFaceSprites = BlankSprites("MaleFace", 3);
		manager.femaleFaceSprites = BlankSprites("FemaleFace", 3);
		AddHandler(managerObject, ORDER_SPECIALISTS);
		AddPersistentSystem(managerObject);

		// Open slots on the HUD
		Transform hud = Canvas.Find("DefaultView").GetComponent<UIState>().display.transform;
		SpecialistNotificationDisplay notification = SceneKit.Add<SpecialistNotificationDisplay>("SpecialistNotification", hud);
		// The count label is moved under its display so it shows and hides with it.
		notification.displayLabel.transform.SetParent(notification.displayObject.transform, false);

		// Specialist list
		UIState view = SceneKit.State("SpecialistView", Canvas);
		view.disableMovement = true;
		// The "next_pop" text ends with a space, so a population number can be added straight
		// after it.
		SceneKit.Texts(view.gameObject, "next_pop", "Next specialist at population ", "Prochain spécialiste à la population ");
		SpecialistViewController viewController = view.gameObject.AddComponent<SpecialistViewController>();
		// Two blank tab sprites, SpecialistTab0 and SpecialistTab1.
		viewController.tabSprites = BlankSprites("SpecialistTab", 2);
		viewController.activeListDisplay.AddComponent<Animator>();
		viewController.activeMenu = CrewMenu("ActiveMenu", viewController.activeListDisplay.transform, row);
		// The list, tabs, counts and next-specialist display all move into the view's display, so
		// hiding the view hides them.
		foreach (Component part in new Component[] { viewController.activeListDisplay.transform, viewController.buildingTab, viewController.idleTab, viewController.roverTab,
			viewController.inBuildingCountLabel, viewController.idleCountLabel, viewController.inRoverCountLabel, viewController.nextDisplay })
		{
			part.transform.SetParent(view.display.transform, false);
		}
		// The HUD button and the building tab both call ShowActiveSpecialists, so the view opens
		// on the building tab.
		SceneKit.Add<Button>("SpecialistButton", hud).onClick.AddPersistentListener(viewController, "ShowActiveSpecialists");
		viewController.buildingTab.gameObject.AddComponent<Button>().onClick.AddPersistentListener(viewController, "ShowActiveSpecialists");
		viewController.idleTab.gameObject.AddComponent<Button>().onClick.AddPersistentListener(viewController, "ShowIdleSpecialists");
		viewController.roverTab.gameObject.AddComponent<Button>().onClick.AddPersistentListener(viewController, "ShowRoverSpecialists");
		SceneKit.Add<Button>("RecruitButton", view.display.transform).onClick.AddPersistentListener(viewController, "ShowRecruits");
		SceneKit.Add<Button>("CloseButton", view.display.transform).onClick.AddPersistentListener(viewController, "Hide");

		// Recruits
		UIState recruits = SceneKit.State("SpecialistRecruitOverlay", Canvas);
		SpecialistRecruitController recruitController = recruits.gameObject.AddComponent<SpecialistRecruitController>();
		recruitController.translator = SceneKit.Texts(recruits.gameObject);
		recruitController.recruitDisplay.transform.SetParent(recruits.display.transform, false);
		recruitController.slotDisplay.transform.SetParent(recruits.display.transform, false);
		recruitController.slotPurchaseLabel.transform.SetParent(recruitController.slotDisplay.transform, false);
		// Reroll label, both confirm buttons and reroll button go into the recruit display;
		// confirmButton is already a Component, the others are reached through their transforms.
		foreach (Component part in new Component[] { recruitController.rerollCostButtonLabel.transform, recruitController.premiumConfirmButton.transform, recruitController.rerollButton.transform, recruitController.confirmButton })
		{
			part.transform.SetParent(recruitController.recruitDisplay.transform, false);
		}
		recruitController.premiumConfirmButtonLabel.transform.SetParent(recruitController.premiumConfirmButton.transform, false);
		recruitController.confirmButton.onClick.AddPersistentListener(recruitController, "RecruitSpecialist");
		// The normal and the premium confirm both call RecruitSpecialist; the controller decides
		// which kind of purchase it is.
		recruitController.premiumConfirmButton.AddComponent<Button>().onClick.AddPersistentListener(recruitController, "RecruitSpecialist");
		recruitController.rerollButton.AddComponent<Button>().onClick.AddPersistentListener(recruitController, "Reroll");
		SceneKit.Add<Button>("BuySlotButton", recruitController.slotDisplay.transform).onClick.AddPersistentListener(recruitController, "AttemptBuySlot");
		SceneKit.Add<Button>("CloseRecruitsButton", recruits.display.transform).onClick.AddPersistentListener(recruitController, "Hide");
		recruitController.specialistList = SceneKit.Add<SelectionList>("RecruitList", recruitController.recruitDisplay.transform);
		// Four recruit cards, tracked both in the controller and in the selection list; both
		// arrays must stay the same length as the loop.
		recruitController.specialists = new SpecialistDisplayListItem[4];
		recruitController.specialistList.items = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			SpecialistDisplayListItem item = UnityEngine.Object.Instantiate(row, recruitController.specialistList.transform).GetComponent<SpecialistDisplayListItem>();
			item.name = "Recruit" + i;
			// Cards are laid out 120 apart: Recruit0 at x 0, Recruit3 at x 360.
			item.transform.localPosition = new Vector3(i * 120f, 0f, 0f);
			item.index = i;
			// Each card knows its index, list and controller, so ToggleSelected can select it in
			// the list and report to the recruit controller.
			item.myList = recruitController.specialistList;
			item.recruitController = recruitController;
			recruitController.specialists[i] = item;
			recruitController.specialistList.items[i] = item.gameObject;
			item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, "ToggleSelected");
		}

		// Crew overlays: a rover's, and the launch pad's
		// The rover's sits on its state object, found by the rover lists while hidden
		BuildingInfoOverlayController roverCrew = StatePanel<BuildingInfoOverlayController>("SpecialistSelectionOverlay");
		Transform selection = roverCrew.GetComponent<UIState>().display.transform;
		// Movement is disabled while the rover crew overlay is open.
		roverCrew.GetComponent<UIState>().disableMovement = true;
		// Texts for locked slots, e.g. "Level " + 5 + " required".
		SceneKit.Texts(roverCrew.gameObject, "building_locked_prefix", "Level ", "Niveau ", "locked_suffix", " required", " requis");
		// The idle specialists that can be dragged into the slots below share the specialist row
		// prefab.
		roverCrew.specialistAssignmentScrollMenu = CrewMenu("IdleSpecialists", selection, row);
		roverCrew.specialistSlotControllers = CrewSlots(selection);
		ViewButton("CloseButton", roverCrew, "Hide");

		UIState launchPad = SceneKit.State("LaunchPadOverlay", Canvas);
		LaunchPadOverlayController padCrew = SceneKit.Add<LaunchPadOverlayController>("LaunchPadCrew", launchPad.display.transform);
		// The launch pad overlay has slots but no idle menu, and its slots are built under the
		// controller's own object.
		padCrew.specialistSlotControllers = CrewSlots(padCrew.transform);
	}

	/// <summary>
	/// Makes _count empty sprites named _name followed by the index, e.g. ("Rover", 3) gives
	/// Rover0, Rover1 and Rover2; a count of zero gives an empty array.
	/// </summary>
	static Sprite[] BlankSprites(string _name, int _count)
	{
		Sprite[] sprites = new Sprite[_count];
		for (int i = 0; i < _count; i++)
		{
			sprites[i] = new Sprite { name = _name + i };
		}
		return sprites;
	}

	/// <summary>The row prefab of every specialist list: looks, health, four skills and the assignment.</summary>
	static GameObject SpecialistRow(Transform _parent)
	{
		GameObject row = SceneKit.Obj("SpecialistListItem", _parent);
		row.AddComponent<Image>();
		SpecialistDisplayListItem item = row.AddComponent<SpecialistDisplayListItem>();
		// Only the "idle" text is registered; the four skill labels below are set as plain English
		// text.
		item.translator = SceneKit.Texts(row, "idle", "Idle", "Inactif");
		item.socialLabel.text = "Social";
		item.engineeringLabel.text = "Engineering";
		item.explorationLabel.text = "Exploration";
		item.productionLabel.text = "Production";
		// Reroll and selected marks start hidden; the recruit overlay and ToggleSelected turn them
		// on.
		item.rerollDisplay.SetActive(false);
		item.selectedDisplay.SetActive(false);
		// The recall object gets a Button here so the listener has something to attach to.
		item.recallButton.AddComponent<Button>().onClick.AddPersistentListener(item, "RecallSpecialist");
		return row;
	}

	/// <summary>
	/// Every crew menu is placed at the same local position (200, 800) under its parent, with
	/// 120-high rows and 10 margins each way.
	/// </summary>
	static ScrollMenu CrewMenu(string _name, Transform _parent, GameObject _row)
	{
		ScrollMenu menu = SceneKit.Add<ScrollMenu>(_name, _parent);
		menu.transform.localPosition = new Vector3(200f, 800f, 0f);
		menu.buttonPrefab = _row;
		menu.buttonHeight = 120;
		menu.verticalMargin = 10f;
		menu.horizontalMargin = 10f;
		return menu;
	}

	/// <summary>Crew slots side by side, each a drop target showing its specialist, an empty seat or a lock.</summary>
	static SpecialistSlotDisplayController[] CrewSlots(Transform _parent)
	{
		// Slots get indexes 0 to 2 and sit at x 600, 750 and 900 on y 300.
		SpecialistSlotDisplayController[] slots = new SpecialistSlotDisplayController[CREW_SLOTS];
		for (int i = 0; i < CREW_SLOTS; i++)
		{
			GameObject slot = SceneKit.Obj("Slot" + i, _parent);
			slot.transform.localPosition = new Vector3(600f + i * 150f, 300f, 0f);
			slot.AddComponent<Image>();
			slots[i] = slot.AddComponent<SpecialistSlotDisplayController>();
			slots[i].index = i;
			// The lock label goes under the locked display, and the specialist's name, level,
			// health and looks go under the specialist display, so a slot shows one state at a
			// time.
			slots[i].lockedLabel.transform.SetParent(slots[i].lockedSlotDisplayObject.transform, false);
			foreach (Component part in new Component[] { slots[i].nameLabel, slots[i].skillLevelLabel, slots[i].healthBarFill, slots[i].hairImage, slots[i].faceImage })
			{
				part.transform.SetParent(slots[i].specialistDisplayObject.transform, false);
			}
		}
		return slots;
	}
}
