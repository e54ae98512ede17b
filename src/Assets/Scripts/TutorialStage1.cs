/*
 * Runs the first tutorial stage as a linear state machine over Tutorial1State. Each frame, Update
 * checks the current step's completion condition: dialogue ended, the build menu or confirm button
 * showing or hidden, or a resource count above zero. When the condition holds, Update increments
 * state and calls ActivateState, which sets up the new step's arrow, objective text, unlocked
 * building and player position. Save stores the step as one int, and Load restores it, rewinding
 * half-done placements to their open-menu step. Initialize caches scene references once and is
 * called from Start, OnStart and Load, so whichever runs first finds them set.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStage1 : TutorialStageBase
{
	/// <summary>
	/// Member order is the tutorial sequence, because Update advances with state++. Save and Load
	/// store the numeric value, so reordering members changes what saved data means.
	/// </summary>
	public enum Tutorial1State
	{
		NONE,
		INTRO,
		OPEN_MENU_SOLAR,
		OPEN_MENU_SELECT_SOLAR,
		CONFIRM_SOLAR,
		OPEN_MENU_GREEN,
		OPEN_MENU_SELECT_GREEN,
		CONFIRM_GREEN,
		OPEN_MENU_ROVER,
		OPEN_MENU_SELECT_ROVER,
		CONFIRM_ROVER,
		COLLECT_INFO,
		COLLECTSOLAR,
		COLLECTGREEN,
		FINISH
	}

	public TutorialArrow tutorialArrow;

	public GameObject buildBuildingButton;

	public GameObject buildMenuDisplay;

	public GameObject confirmBuildingButton;

	public GameObject buildingMenuContent;

	public GameObject leftResourceDisplay;

	public GameObject foodBar;

	public GameObject happinessBar;

	public GameObject powerBar;

	public GameObject buildingViewDisplay;

	public Button upgradeButton;

	public GameObject habitatPrefab;

	public GameObject solarPrefab;

	public GameObject greenhousePrefab;

	public GameObject roverPrefab;

	private ResourceController resourceController;

	private BuildingManager buildingManager;

	private DialogueController dialogueController;

	public HorizontalScrollMenu newBuildingMenu;

	private bool isInitialized;

	private MapController mapController;

	private BuildingController activeBuilding;

	private DynamicTranslationController translator;

	private PlayerController playerController;

	/// <summary>
	/// After the FINISH branch in Update runs, this holds one past FINISH, so no branch of Update
	/// or ActivateState matches it again.
	/// </summary>
	public Tutorial1State state;

	private void Start()
	{
		Initialize();
	}

	/// <summary>
	/// The isInitialized guard makes repeated calls cheap. Besides its own fields, this also fills
	/// objectiveController and tutorialController, which every step uses.
	/// </summary>
	private void Initialize()
	{
		if (!isInitialized)
		{
			resourceController = UnityEngine.Object.FindObjectOfType<ResourceController>();
			buildingManager = UnityEngine.Object.FindObjectOfType<BuildingManager>();
			dialogueController = UnityEngine.Object.FindObjectOfType<DialogueController>();
			objectiveController = UnityEngine.Object.FindObjectOfType<ObjectiveOverlayController>();
			tutorialController = UnityEngine.Object.FindObjectOfType<TutorialController>();
			mapController = UnityEngine.Object.FindObjectOfType<MapController>();
			translator = GetComponent<DynamicTranslationController>();
			playerController = UnityEngine.Object.FindObjectOfType<PlayerController>();
			isInitialized = true;
		}
	}

	/// <summary>
	/// The else-if chain allows at most one step change per frame. Each building repeats the same
	/// three checks: the menu opens, then the confirm button appears once a building is picked,
	/// then that button disappears once it is placed.
	/// </summary>
	private void Update()
	{
		if (isFinished)
		{
			return;
		}
		if (state == Tutorial1State.INTRO && !dialogueController.IsConversationRunning())
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_SOLAR && buildMenuDisplay.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_SOLAR && confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.CONFIRM_SOLAR && !confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_GREEN && buildMenuDisplay.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_GREEN && confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.CONFIRM_GREEN && !confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_ROVER && buildMenuDisplay.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_ROVER && confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.CONFIRM_ROVER && !confirmBuildingButton.activeInHierarchy)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.COLLECT_INFO && !dialogueController.IsConversationRunning())
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.COLLECTSOLAR && resourceController.GetCurResourceCount(ResourceType.POWER) > 0)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.COLLECTGREEN && resourceController.GetCurResourceCount(ResourceType.FOODWATER) > 0)
		{
			state++;
			ActivateState();
		}
		else if (state == Tutorial1State.FINISH && !dialogueController.IsConversationRunning())
		{
			tutorialController.LockAllBuildings(true);
			dialogueController.ShowConversation(conversationNames[6], OnDialogueFinished);
			isFinished = true;
			tutorialController.AdvanceStage();
			state++;
		}
	}

	/// <summary>
	/// Performs the one-time setup for the step just entered. It relies on Initialize having filled
	/// the cached references.
	/// </summary>
	private void ActivateState()
	{
		if (state == Tutorial1State.INTRO)
		{
			objectiveController.ShowObjective(string.Empty);
			tutorialController.buildButton.interactable = true;
			dialogueController.ShowConversation(conversationNames[0], OnDialogueFinished);
		}
		else if (state == Tutorial1State.OPEN_MENU_SOLAR)
		{
			dialogueController.ShowInstruct(conversationNames[1]);
			tutorialArrow.SetArrowToButton(buildBuildingButton, 270f);
			// Locking everything and then unlocking only the solar prefab leaves the build menu
			// offering a single choice.
			buildingManager.LockAllBuildings();
			buildingManager.UnlockBuilding("Buildings/" + solarPrefab.name);
			objectiveController.ShowObjective(translator.GetText("open_build_menu"));
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_SOLAR)
		{
			dialogueController.HideInstruct();
			// The arrow targets the menu entry looked up by prefab path, drawn at 90 degrees with
			// a -200 offset.
			tutorialArrow.SetArrowToButton(newBuildingMenu.GetButtonByPrefab("Buildings/SolarPrefab"), 90f, -200f);
			objectiveController.ShowObjective(translator.GetText("select_solar"));
		}
		else if (state == Tutorial1State.CONFIRM_SOLAR)
		{
			tutorialArrow.SetArrowToButton(confirmBuildingButton, 270f);
			// Moves the player next to the spot near map centre meant for the building. On a 20 by
			// 20 map this is cell (8, 8). The greenhouse uses (6, 8) and the rover bay (6, 6), so
			// each building gets a different cell.
			playerController.SnapToPositionOnGround(mapController.GetCenterOfCell(mapController.widthInCells / 2 - 2, mapController.lengthInCells / 2 - 2));
			objectiveController.ShowObjective(translator.GetText("place_solar"));
		}
		else if (state == Tutorial1State.OPEN_MENU_GREEN)
		{
			dialogueController.ShowInstruct(conversationNames[2]);
			tutorialController.LockAllBuildings(true);
			tutorialArrow.SetArrowToButton(buildBuildingButton, 270f);
			buildingManager.LockAllBuildings();
			buildingManager.UnlockBuilding("Buildings/" + greenhousePrefab.name);
			// Finds the solar building placed in the last step by its clone name and completes its
			// construction. All buildings are then frozen.
			GameObject.Find("SolarPrefab(Clone)").GetComponent<BuildingController>().FinishConstruction(true);
			tutorialController.FreezeAllBuildings(true);
			objectiveController.ShowObjective(translator.GetText("open_build_menu"));
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_GREEN)
		{
			dialogueController.HideInstruct();
			tutorialArrow.SetArrowToButton(newBuildingMenu.GetButtonByPrefab("Buildings/GreenhousePrefab"), 90f, -200f);
			objectiveController.ShowObjective(translator.GetText("select_greenhouse"));
		}
		else if (state == Tutorial1State.CONFIRM_GREEN)
		{
			tutorialArrow.SetArrowToButton(confirmBuildingButton, 270f);
			playerController.SnapToPositionOnGround(mapController.GetCenterOfCell(mapController.widthInCells / 2 - 4, mapController.lengthInCells / 2 - 2));
			objectiveController.ShowObjective(translator.GetText("place_greenhouse"));
		}
		else if (state == Tutorial1State.OPEN_MENU_ROVER)
		{
			// Unlike the solar and greenhouse steps, this one opens a full conversation rather
			// than an instruction line.
			dialogueController.ShowConversation(conversationNames[3], OnDialogueFinished);
			tutorialController.LockAllBuildings(true);
			tutorialArrow.SetArrowToButton(buildBuildingButton, 270f);
			buildingManager.LockAllBuildings();
			buildingManager.UnlockBuilding("Buildings/" + roverPrefab.name);
			GameObject.Find("GreenhousePrefab(Clone)").GetComponent<BuildingController>().FinishConstruction(true);
			tutorialController.FreezeAllBuildings(true);
			objectiveController.ShowObjective(translator.GetText("open_build_menu"));
		}
		else if (state == Tutorial1State.OPEN_MENU_SELECT_ROVER)
		{
			tutorialArrow.SetArrowToButton(newBuildingMenu.GetButtonByPrefab("Buildings/RoverBayPrefab"), 90f, -200f);
			objectiveController.ShowObjective(translator.GetText("select_rover_bay"));
		}
		else if (state == Tutorial1State.CONFIRM_ROVER)
		{
			tutorialArrow.SetArrowToButton(confirmBuildingButton, 270f);
			playerController.SnapToPositionOnGround(mapController.GetCenterOfCell(mapController.widthInCells / 2 - 4, mapController.lengthInCells / 2 - 4));
			objectiveController.ShowObjective(translator.GetText("place_rover_bay"));
		}
		else if (state == Tutorial1State.COLLECT_INFO)
		{
			// The rover bay is completed the same way as the earlier buildings, and unneeded
			// buttons and all buildings are locked while the explanation plays.
			tutorialController.LockAllNotNeededButtons(true);
			tutorialController.LockAllBuildings(true);
			GameObject.Find("RoverBayPrefab(Clone)").GetComponent<BuildingController>().FinishConstruction(true);
			tutorialController.FreezeAllBuildings(true);
			dialogueController.ShowConversation(conversationNames[5], OnDialogueFinished);
			objectiveController.ShowObjective(string.Empty);
		}
		else if (state == Tutorial1State.COLLECTSOLAR)
		{
			// All four tutorial buildings are unlocked with the extra true flag. The tutorial lock
			// that follows, plus the solar exception, limits interaction to the solar panel.
			buildingManager.UnlockBuilding("Buildings/" + habitatPrefab.name, true);
			buildingManager.UnlockBuilding("Buildings/" + solarPrefab.name, true);
			buildingManager.UnlockBuilding("Buildings/" + greenhousePrefab.name, true);
			buildingManager.UnlockBuilding("Buildings/" + roverPrefab.name, true);
			tutorialController.LockAllBuildings(true);
			tutorialController.LockSolarPannels(false);
			tutorialArrow.SetArrowToGameObject(GameObject.Find("SolarPrefab(Clone)").gameObject, 270f, -250f);
			// Solar progress is set full and greenhouse progress empty, and POWER is zeroed. Only
			// collecting from the solar panel can then satisfy Update's POWER > 0 check.
			GameObject.Find("SolarPrefab(Clone)").GetComponent<BuildingController>().SetResourceGenProgress(1f);
			GameObject.Find("GreenhousePrefab(Clone)").GetComponent<BuildingController>().SetResourceGenProgress(0f);
			resourceController.SetResource(ResourceType.POWER, 0);
			objectiveController.ShowObjective(translator.GetText("collect_resources"));
		}
		else if (state == Tutorial1State.COLLECTGREEN)
		{
			tutorialController.LockAllBuildings(true);
			tutorialController.LockGreenHouse(false);
			tutorialArrow.SetArrowToGameObject(GameObject.Find("GreenhousePrefab(Clone)").gameObject, 270f, -250f);
			// This mirrors the solar step. Only the greenhouse is ready, FOODWATER is zeroed, and
			// the greenhouse is marked powered.
			GameObject.Find("SolarPrefab(Clone)").GetComponent<BuildingController>().SetResourceGenProgress(0f);
			GameObject.Find("GreenhousePrefab(Clone)").GetComponent<BuildingController>().SetResourceGenProgress(1f);
			resourceController.SetResource(ResourceType.FOODWATER, 0);
			GameObject.Find("GreenhousePrefab(Clone)").GetComponent<BuildingController>().SetHasPower(true);
		}
		else if (state == Tutorial1State.FINISH)
		{
			tutorialController.LockAllBuildings(true);
			tutorialArrow.HideButton();
			objectiveController.ShowObjective(string.Empty);
		}
	}

	/// <summary>
	/// Load passes false when resuming past INTRO, so the opening locks and intro are skipped and
	/// Load picks the step itself.
	/// </summary>
	public override void OnStart(bool _startDialogue = true)
	{
		Initialize();
		leftResourceDisplay.SetActive(true);
		if (_startDialogue)
		{
			tutorialController.LockAllBuildings(true);
			tutorialController.LockAllNotNeededButtons(true);
			state = Tutorial1State.INTRO;
			ActivateState();
		}
	}

	/// <summary>
	/// Lets buildings run again once this stage ends.
	/// </summary>
	public override void OnEnd()
	{
		tutorialController.SetShouldBuildingsRun(true);
	}

	/// <summary>
	/// The whole saved form of this stage is the step as a single int32.
	/// </summary>
	public override void Save(BinaryWriter _writer)
	{
		_writer.Write((int)state);
	}

	/// <summary>
	/// Restores the step and applies three overrides in order. A tutorial that is not running
	/// forces FINISH. A non-first base that is not already finished skips the tutorial, sets metal
	/// and silica to 7000, unlocks buildings and returns. Otherwise loading resumes at the stored
	/// step.
	/// </summary>
	public override void Load(BinaryReader _reader, bool _firstBase)
	{
		Initialize();
		state = (Tutorial1State)_reader.ReadInt32();
		if (!tutorialController.IsRunning())
		{
			state = Tutorial1State.FINISH;
		}
		if (!_firstBase && state != Tutorial1State.FINISH)
		{
			resourceController.SetResource(ResourceType.METAL, 7000);
			resourceController.SetResource(ResourceType.SILICA, 7000);
			state = Tutorial1State.FINISH;
			tutorialController.LockAllBuildings(false);
			isFinished = true;
			return;
		}
		if (state == Tutorial1State.FINISH)
		{
			isFinished = true;
		}
		// OnStart plays the intro only for INTRO. Select and confirm steps are rewound to their
		// open-menu step, since the menu and confirm UI they wait on are not open after loading.
		// ActivateState then rebuilds that step's setup.
		if (state > Tutorial1State.NONE)
		{
			OnStart(state == Tutorial1State.INTRO);
			if (state == Tutorial1State.CONFIRM_SOLAR || state == Tutorial1State.OPEN_MENU_SELECT_SOLAR)
			{
				state = Tutorial1State.OPEN_MENU_SOLAR;
			}
			else if (state == Tutorial1State.CONFIRM_GREEN || state == Tutorial1State.OPEN_MENU_SELECT_GREEN)
			{
				state = Tutorial1State.OPEN_MENU_GREEN;
			}
			else if (state == Tutorial1State.CONFIRM_ROVER || state == Tutorial1State.OPEN_MENU_SELECT_ROVER)
			{
				state = Tutorial1State.OPEN_MENU_ROVER;
			}
			ActivateState();
		}
	}
}
