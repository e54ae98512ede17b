/*
 * Runs the first tutorial stage as a state machine over Tutorial0State. OnStart locks the game
 * down and enters INTRO. Update then polls the dialogue state and the visibility of UI objects
 * each frame, and calls AdvanceState when the current step's condition is met. AdvanceState
 * increments the enum and lets ActivateState set up the arrow, objective text, dialogue and locks
 * for the new step. When the last dialogue ends, the stage marks itself finished and hands control
 * to the tutorial controller. Save and Load persist the step so a reloaded game resumes at a
 * replayable point.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStage0 : TutorialStageBase
{
	/// <summary>
	/// The declared order is the tutorial sequence, because steps advance by state++. Save writes
	/// the numeric value, so reordering members changes what saved data means.
	/// </summary>
	public enum Tutorial0State
	{
		NONE,
		INTRO,
		OPEN_BUILD_MENU,
		SELECT_COMMAND_CENTER,
		CONFIRM_COMMAND_CENTER,
		SELECT_BUILDING_TO_FAST_BUILD,
		CONFIRM_BUILDING_TO_FAST_BUILD,
		FINISH_CONSTRUCTION,
		FINISH_DIALOGUE,
		BUILD_BASE
	}

	public TutorialArrow tutorialArrow;

	public GameObject buildBuildingButton;

	public GameObject confirmBuildingButton;

	public GameObject buyPremiumButton;

	public GameObject premiumPurchaseFirstPackageButton;

	public GameObject[] buildingsToLock;

	public GameObject[] uiToDisable;

	public GameObject commandCenterPrefab;

	public GameObject greenhousePrefab;

	public GameObject solarPrefab;

	public GameObject habitatPrefab;

	public Button buildButton;

	public GameObject buildMenuDisplay;

	public Button[] deleteBuildingButton;

	public Text premiumPurchaseLabel;

	public Button[] premiumPurchaseButtons;

	public DynamicTranslationController translator;

	public HorizontalScrollMenu newBuildingMenu;

	private DialogueController dialogueController;

	private BuildingManager buildingManager;

	private BuildingController commandController;

	private MapController mapController;

	private PlayerController playerController;

	/// <summary>
	/// Guards Initialize, which can be reached from Start, OnStart or Load in either order.
	/// </summary>
	private bool isInitialized;

	public Tutorial0State state;

	private void Start()
	{
		Initialize();
	}

	/// <summary>
	/// Scene lookups are done once; later calls return immediately.
	/// </summary>
	private void Initialize()
	{
		if (!isInitialized)
		{
			tutorialController = UnityEngine.Object.FindObjectOfType<TutorialController>();
			dialogueController = UnityEngine.Object.FindObjectOfType<DialogueController>();
			buildingManager = UnityEngine.Object.FindObjectOfType<BuildingManager>();
			objectiveController = UnityEngine.Object.FindObjectOfType<ObjectiveOverlayController>();
			mapController = UnityEngine.Object.FindObjectOfType<MapController>();
			playerController = UnityEngine.Object.FindObjectOfType<PlayerController>();
			if (translator == null)
			{
				translator = GetComponent<DynamicTranslationController>();
			}
			isInitialized = true;
		}
	}

	/// <summary>
	/// With _startDialogue false, this only initializes and clears the objective. With true, it
	/// disables the two delete buttons at indexes 0 and 1, so that array needs at least two
	/// entries. It then stops and locks buildings and moves from NONE into INTRO.
	/// </summary>
	public override void OnStart(bool _startDialogue = true)
	{
		Initialize();
		objectiveController.ShowObjective(string.Empty);
		if (_startDialogue)
		{
			deleteBuildingButton[0].interactable = false;
			deleteBuildingButton[1].interactable = false;
			tutorialController.SetShouldBuildingsRun(false);
			tutorialController.LockAllNotNeededButtons(true);
			tutorialController.LockAllBuildings(true);
			AdvanceState();
		}
	}

	public override void OnEnd()
	{
	}

	public override void OnTutorialStarted()
	{
	}

	/// <summary>
	/// Because of the else-if chain, at most one step advances per frame. Paired steps watch the
	/// same object in opposite directions: the confirm button appearing, then disappearing.
	/// </summary>
	private void Update()
	{
		if (isFinished)
		{
			return;
		}
		if (state == Tutorial0State.INTRO && !dialogueController.IsConversationRunning())
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.OPEN_BUILD_MENU && buildMenuDisplay.activeSelf)
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.SELECT_COMMAND_CENTER && confirmBuildingButton.activeInHierarchy)
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.CONFIRM_COMMAND_CENTER && !confirmBuildingButton.activeInHierarchy)
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.SELECT_BUILDING_TO_FAST_BUILD && !dialogueController.IsConversationRunning())
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.CONFIRM_BUILDING_TO_FAST_BUILD && buyPremiumButton.activeInHierarchy)
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.FINISH_CONSTRUCTION && !buyPremiumButton.activeInHierarchy)
		{
			AdvanceState();
		}
		else if (state == Tutorial0State.FINISH_DIALOGUE && !dialogueController.IsConversationRunning())
		{
			// The final step increments to BUILD_BASE without calling ActivateState. isFinished
			// stops further polling before the stage is handed on.
			objectiveController.ShowObjective(string.Empty);
			tutorialArrow.HideButton();
			state++;
			isFinished = true;
			tutorialController.AdvanceStage();
		}
	}

	/// <summary>
	/// Depends on the enum order; advancing past BUILD_BASE would leave a value that no branch
	/// handles.
	/// </summary>
	private void AdvanceState()
	{
		state++;
		ActivateState();
	}

	private void ActivateState()
	{
		if (state == Tutorial0State.INTRO)
		{
			// Clears a 5x5 block that starts two cells before the centre on each axis. For
			// example, a 20x20 map clears cells 8 to 12, which centres the block on cell (10,10),
			// where the command center is spawned.
			mapController.ClearArea(mapController.widthInCells / 2 - 2, mapController.lengthInCells / 2 - 2, 5, 5);
			mapController.SpawnBuilding(mapController.widthInCells / 2, mapController.lengthInCells / 2, "Buildings/" + commandCenterPrefab.name, true, 0);
			dialogueController.ShowConversation(conversationNames[0], OnDialogueFinished);
		}
		else if (state == Tutorial0State.OPEN_BUILD_MENU)
		{
			buildButton.interactable = true;
			tutorialArrow.SetArrowToButton(buildBuildingButton, 270f);
			objectiveController.ShowObjective(translator.GetText("open_build_menu"));
			dialogueController.ShowInstruct(conversationNames[1]);
			// Every building is locked first so that only the habitat stays unlocked in the build
			// menu.
			buildingManager.LockAllBuildings();
			buildingManager.UnlockBuilding("Buildings/" + habitatPrefab.name);
		}
		else if (state == Tutorial0State.SELECT_COMMAND_CENTER)
		{
			dialogueController.HideInstruct();
			tutorialArrow.SetArrowToButton(newBuildingMenu.GetButtonByPrefab("Buildings/HabitatPrefab"), 90f, -200f);
			objectiveController.ShowObjective(translator.GetText("select_habitat"));
		}
		else if (state == Tutorial0State.CONFIRM_COMMAND_CENTER)
		{
			// Moves the player to the cell two cells below the centre in width and three below in
			// length, where the habitat is to be placed.
			playerController.SnapToPositionOnGround(mapController.GetCenterOfCell(mapController.widthInCells / 2 - 2, mapController.lengthInCells / 2 - 3));
			objectiveController.ShowObjective(translator.GetText("place_habitat"));
			tutorialArrow.SetArrowToButton(confirmBuildingButton, 270f);
		}
		else if (state == Tutorial0State.SELECT_BUILDING_TO_FAST_BUILD)
		{
			tutorialController.LockHabitat(false);
			for (int i = 0; i < premiumPurchaseButtons.Length; i++)
			{
				premiumPurchaseButtons[i].interactable = false;
			}
			objectiveController.ShowObjective(string.Empty);
			dialogueController.ShowConversation(conversationNames[2], OnDialogueFinished);
		}
		else if (state == Tutorial0State.CONFIRM_BUILDING_TO_FAST_BUILD)
		{
			tutorialController.buildButton.interactable = false;
			// Finds the placed habitat by its instantiated clone name; the first match gets the
			// arrow.
			tutorialArrow.SetArrowToGameObject(GameObject.Find("HabitatPrefab(Clone)").gameObject, 270f, -250f);
			tutorialController.FreezeAllBuildings(true);
			objectiveController.ShowObjective(translator.GetText("select_habitat"));
		}
		else if (state == Tutorial0State.FINISH_CONSTRUCTION)
		{
			tutorialArrow.SetArrowToButton(buyPremiumButton.gameObject, 270f);
			tutorialController.closeBuildButton.interactable = true;
			tutorialController.closeBuildButtonHidePannel.interactable = true;
			objectiveController.ShowObjective(translator.GetText("rush_habitat"));
		}
		else if (state == Tutorial0State.FINISH_DIALOGUE)
		{
			objectiveController.ShowObjective(string.Empty);
			dialogueController.ShowConversation(conversationNames[3], OnDialogueFinished);
		}
	}

	/// <summary>
	/// Only the step is saved, as one Int32; Load reads exactly one Int32 back.
	/// </summary>
	public override void Save(BinaryWriter _writer)
	{
		_writer.Write((int)state);
	}

	public override void Load(BinaryReader _reader, bool _firstBase)
	{
		Initialize();
		// The value is read before the branch so that the stream is always advanced by the same
		// amount.
		state = (Tutorial0State)_reader.ReadInt32();
		// Outside the first base, the tutorial is treated as complete and nothing is replayed.
		if (!_firstBase)
		{
			state = Tutorial0State.BUILD_BASE;
			return;
		}
		if (state > Tutorial0State.NONE)
		{
			if (state == Tutorial0State.INTRO)
			{
				//OnStart advances into the intro again and plays its conversation
				state = Tutorial0State.NONE;
			}
			OnStart(state == Tutorial0State.NONE);
			// Steps in the middle of placing a building are rewound. A saved selection or
			// confirmation of the habitat resumes at opening the build menu, and a pending rush
			// resumes at selecting the habitat.
			if (state == Tutorial0State.SELECT_COMMAND_CENTER || state == Tutorial0State.CONFIRM_COMMAND_CENTER)
			{
				state = Tutorial0State.OPEN_BUILD_MENU;
			}
			else if (state == Tutorial0State.FINISH_CONSTRUCTION)
			{
				state = Tutorial0State.CONFIRM_BUILDING_TO_FAST_BUILD;
			}
			// INTRO has already been activated by OnStart, so it is skipped here to avoid spawning
			// and playing the intro twice.
			if (state != Tutorial0State.INTRO)
			{
				ActivateState();
			}
		}
	}
}
