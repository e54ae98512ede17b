using System.IO;
using UnityEngine;

/// <summary>
/// Class corresponding to the second story event in the game (intro maintenance).
/// </summary>
public class StoryEvent1 : StoryEventController
{
	/// <summary>
	/// States tracking the progress of this event
	/// </summary>
	private enum Story1State
	{
		/// <summary>
		/// Order matters: Update advances with state + 1, Save and Load compare ranges, and the
		/// value is stored as an int in saves, so inserting or reordering entries breaks both the
		/// flow and existing save files.
		/// </summary>
		NONE,
		INTRO,
		OPEN_BUILD_MENU,
		SELECT_MAINTENANCE,
		PLACE_MAINTENANCE,
		TAP_MAINTENANCE,
		OUTRO,
		FINISHED
	}

	/// <summary>
	/// Reference to the tutorial arrow object
	/// </summary>
	public TutorialArrow arrow;

	/// <summary>
	/// Reference to the horizontal build menu scroll object.
	/// </summary>
	public HorizontalScrollMenu buildMenuScroll;

	/// <summary>
	/// Reference to the visible build button object.
	/// </summary>
	public GameObject buildButton;

	/// <summary>
	/// Reference to the confirm build button object.
	/// </summary>
	public GameObject confirmBuildButton;

	/// <summary>
	/// Reference to the entire build menu display object.
	/// </summary>
	public GameObject buildMenuDisplay;

	/// <summary>
	/// Building to repair with maintenance.
	/// </summary>
	private BuildingController maintenanceBuilding;

	/// <summary>
	/// The damaged building to fix.
	/// </summary>
	private BuildingController damagedBuilding;

    /// <summary>
    /// Passed to the damaged greenhouse through SetMaintenanceToFix.
    /// </summary>
    public int maintenanceRequired;

    /// <summary>
    /// The building manager. Required to remove buildings.
    /// </summary>
    private BuildingManager buildingManager;

    /// <summary>
    /// The resource controller.
    /// </summary>
    private ResourceController resourceController;

	/// <summary>
	/// The new building view controller.
	/// </summary>
	private NewBuildingViewController newBuildingView;

    private JournalManager journalManager;

    private ObjectiveOverlayController objectiveController;

    private TutorialController tutorialController;

    private DynamicTranslationController translator;

    private UIController uiController;

    private PlayerController playerController;

    /// <summary>
    /// The unlocked buildings
    /// </summary>
    private string[] unlockedBuildings;

    /// <summary>
    /// Internal tracking for the story state
    /// </summary>
    private Story1State state = Story1State.NONE;

    /// <summary>
    /// Start, OnStart and Load can each run first, so lookups happen once in whichever comes first.
    /// </summary>
    private bool isInitialized;


    /// <summary>
    /// Called by Unity when the scene loads.
    /// </summary>
    void Start()
	{
        Initialize();
	}

	private void Initialize()
	{
		if (!isInitialized)
		{
			uiController = FindObjectOfType<UIController> ();
			buildingManager = FindObjectOfType<BuildingManager>();
			resourceController = FindObjectOfType<ResourceController>();
			newBuildingView = FindObjectOfType<NewBuildingViewController>();
            journalManager = FindObjectOfType<JournalManager>();
			objectiveController = FindObjectOfType<ObjectiveOverlayController>();
            tutorialController = FindObjectOfType<TutorialController>();
            translator = GetComponent<DynamicTranslationController>();

            playerController = FindObjectOfType<PlayerController>();

			isInitialized = true;
		}
	}
	
	/// <summary>
	/// Called by Unity every frame.
	/// </summary>
	void Update()
	{
		if (state != Story1State.NONE && state != Story1State.FINISHED)
		{
			//If the intro dialogue is done, begin state progress to the next one
			if (state == Story1State.INTRO && !dialogueController.IsConversationRunning())
			{
				state = state + 1;

				ActivateState();
			}

			//If the build menu is open, move to the next state
			else if (state == Story1State.OPEN_BUILD_MENU && buildMenuDisplay.activeSelf)
			{
				state = state + 1;

				ActivateState();
			}

			//If the last selected building was a maintenance, move to the next state.
			else if (state == Story1State.SELECT_MAINTENANCE && newBuildingView.GetLastSelectedName() == "Buildings/MaintenancePrefab")
			{
				state = state + 1;

				ActivateState();
			}
			//If the maintenance building was built, move to the next state
			else if (state == Story1State.PLACE_MAINTENANCE && newBuildingView.GetLastBuiltName() == "Buildings/MaintenancePrefab")
			{
				state = state + 1;

				ActivateState();
			}

			//If the maintenance building is producing, move to the next state
			else if (state == Story1State.TAP_MAINTENANCE && maintenanceBuilding.GetResourceGenProgress() < 1.0f)
			{
				// Progress was forced to 1.0 when this step began, so any drop below 1.0 means
				// production was started.
				state = state + 1;

				ActivateState();
			}

            //If the outro dialogue is done, finish the story event
            else if (state == Story1State.OUTRO && !dialogueController.IsConversationRunning())
            {
                state = state + 1;
                // FINISHED has no ActivateState branch; only the button locks are released here.
                tutorialController.LockAllNotNeededButtons(false);
            }
        }
	}

	/// <summary>
	/// Turns the object involved in the current story state on and off.
	/// </summary>
	private void ActivateState()
	{
		//Starts here after the call to OnStart from the StoryEventManager 
		if (state == Story1State.INTRO)
		{
			//Before conversation, grant some resources to be used for this place
			resourceController.ModResource(ResourceType.SILICA, 350);
			resourceController.ModResource(ResourceType.METAL, 150);
			
			//Find a greenhouse in the scene
			GameObject[] selected = buildingManager.GetBuildingsOfType("Buildings/GreenhousePrefab");
        	// Integer Random.Range excludes the max, so any index from 0 to Length - 1 can be
        	// picked; at least one greenhouse must exist or this throws.
        	damagedBuilding = selected[Random.Range(0, selected.Length)].GetComponent<BuildingController>();
			damagedBuilding.SetDisasterType(BuildingController.BuildingDisasterType.CUSTOM);
            damagedBuilding.SetMaintenanceToFix(maintenanceRequired);
			
			//Save all the buildings' state that were unlocked at the time
			BuildingData[] unlocked = buildingManager.GetUnlockedBuildings();
			// Snapshot taken before OPEN_BUILD_MENU locks everything, so TAP_MAINTENANCE can
			// restore exactly this set.
			unlockedBuildings = new string[unlocked.Length];
			
			for (int i = 0; i < unlocked.Length; i++)
			{
				unlockedBuildings[i] = unlocked[i].prefabName;
			}
		}
		else if (state == Story1State.OPEN_BUILD_MENU)
		{
			//Reset the building menu open button so the player can click on it
			buildButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
			
			//Lock all the buildings from view
			buildingManager.LockAllBuildings();
			buildingManager.UnlockBuilding("Buildings/MaintenancePrefab", true);
			
			//Point out where to click now
            arrow.SetArrowToButton(buildButton, 270);

            //Show the post-it in English or French
            objectiveController.ShowObjective(translator.GetText("open_build_menu"));
		}
		else if (state == Story1State.SELECT_MAINTENANCE)
		{
			//Point out the maintenance selection
            arrow.SetArrowToButton(buildMenuScroll.GetButtonByPrefab("Buildings/MaintenancePrefab"), 90, -200);

            //Post-it - English or French
            objectiveController.ShowObjective(translator.GetText("select_maintenance"));
		}
		else if (state == Story1State.PLACE_MAINTENANCE)
		{
			//Point out the confirm build button
			arrow.SetArrowToButton(confirmBuildButton, 270);
			
			//Set the view to where to build something
			newBuildingView.SetObjectToBuildNextTo(damagedBuilding.gameObject);

            //Post-it - English or French
            objectiveController.ShowObjective(translator.GetText("place_maintenance"));
		}
		else if (state == Story1State.TAP_MAINTENANCE)
		{
			// Locking then unlocking the snapshot returns the build menu to its pre-tutorial set.
			buildingManager.LockAllBuildings();
			
			//Unlock the same buildings as before
			for (int i = 0; i < unlockedBuildings.Length; i++)
			{
				buildingManager.UnlockBuilding(unlockedBuildings[i], true);
			}
			
			//Finish the maintenance building construction
			maintenanceBuilding = buildingManager.GetBuildingOfType("Buildings/MaintenancePrefab");
			// Construction completes instantly and progress is set to full, which is the baseline
			// Update compares against.
			maintenanceBuilding.FinishConstruction(true, false);
            maintenanceBuilding.SetResourceGenProgress(1.0f);
			
			//Point the arrow at it
            arrow.SetArrowToGameObject(maintenanceBuilding.gameObject, 270, -250.0f);

            //Post-it - English or French
            objectiveController.ShowObjective(translator.GetText("deploy_maintenance"));
		}
		else if (state == Story1State.OUTRO)
		{
			//Remove the information and display the ending conversation
			arrow.HideButton();
			// Update moves to FINISHED once this conversation stops running.
			dialogueController.ShowConversation(endConvo, null);

            //Post-it - English or French
            objectiveController.ShowObjective(string.Empty);
		}
	}
	
	/// <summary>
	/// Called by the StoryEventManager to denote the beginning of the story
	/// </summary>
	public override void OnStart(bool _startStory)
	{
		Initialize();
		uiController.ShowState ("DefaultView");

		//Begin story progression
		if (_startStory)
		{
            tutorialController.LockAllNotNeededButtons(true);
            tutorialController.LockAllBuildings(true);
			//A save made in the intro has its resources and damaged greenhouse already
			if (state != Story1State.INTRO)
			{
				state = Story1State.INTRO;
				ActivateState();
			}
		}

        base.OnStart(_startStory);
	}

	public override void OnFinish()
	{
		//Unlock the maintenance building and give some rewards
		buildingManager.UnlockBuilding("Buildings/MaintenancePrefab", false);
		resourceController.ModResource(ResourceType.METAL, 500);
		state = Story1State.FINISHED;
		buildingManager.SetDisastersActive(true);
		// Requires a SandstormDisaster in the scene.
		FindObjectOfType<SandstormDisaster>().SetCanRandomlyHappen(true);

        //Release the tutorial locks and unlock the next journal entry
        tutorialController.LockAllBuildings(false);
        tutorialController.LockAllNotNeededButtons(false);

        journalManager.UnlockEntry(1);
        objectiveController.ShowObjective(translator.GetText("story_2_goal"));
	}
	
	/// <summary>
	/// Called by the StoryEventManager to save the state of this object.
	/// </summary>
	/// <param name="_writer">The savefile stream.</param>
	public override void Save(BinaryWriter _writer)
	{
		//Save the state of this class specifically
		_writer.Write((int)state);
		
		// The snapshot list is written only for INTRO through TAP_MAINTENANCE, and Load reads it
		// under the same condition, so both checks must change together. Layout: state int, count
		// int, then count strings.
		if (state > Story1State.NONE && state <= Story1State.TAP_MAINTENANCE)
		{
			_writer.Write(unlockedBuildings.Length);
			
			for (int i = 0; i < unlockedBuildings.Length; i++)
			{
				_writer.Write(unlockedBuildings[i]);
			}
		}
	}

	/// <summary>
	/// Called by the StoryEventManager to load the state of this object.
	/// </summary>
	/// <param name="_reader">The savefile stream.</param>
	public override void Load(BinaryReader _reader)
	{
		Initialize();
	
		state = (Story1State)_reader.ReadInt32();

        // Values past FINISHED are clamped; anything at or below NONE skips the rest of loading.
        if (state > Story1State.FINISHED)
        {
            state = Story1State.FINISHED;
        }

        if (state > Story1State.NONE)
		{
			// The story flow restarts only for a saved INTRO; state is already INTRO then, so
			// OnStart re-locks the buttons without granting resources again.
			OnStart(state == Story1State.INTRO);
			
            //Reload buildings that were unlocked at time of save
			if (state > Story1State.NONE && state <= Story1State.TAP_MAINTENANCE)
			{
				int unlockCount = _reader.ReadInt32();
				unlockedBuildings = new string[unlockCount];
				
				for (int i = 0; i < unlockCount; i++)
				{
					unlockedBuildings[i] = _reader.ReadString();
				}
			}

            //Reload the maintenance-requiring building
			if (state > Story1State.NONE && state < Story1State.OUTRO)
			{
                // The random greenhouse pick is not saved, so it is found again as the building
                // carrying a disaster.
                damagedBuilding = buildingManager.GetBuildingWithDisaster();
			}
			
			if (state == Story1State.SELECT_MAINTENANCE || state == Story1State.PLACE_MAINTENANCE)
			{
				// The build menu selection these steps wait on is not saved, so the player resumes
				// from opening the menu.
				state = Story1State.OPEN_BUILD_MENU;
			}

            if (state == Story1State.FINISHED)
            {
                objectiveController.ShowObjective(translator.GetText("story_2_goal"));
                tutorialController.LockAllBuildings(false);
                tutorialController.LockAllNotNeededButtons(false);
            }
			
			if (state != Story1State.INTRO)
			{
				// INTRO is skipped so the resources and the greenhouse pick are not applied twice;
				// TAP_MAINTENANCE re-runs and resets progress to 1.0.
				ActivateState();
			}
		}
	}
	
	public override bool IsReady()
	{
        // Ready only when unstarted, population has reached populationToStart, the player is not
        // in sky view and the greenhouse lookup returns non-null.
        return state == Story1State.NONE && resourceController.GetCurResourceCount(ResourceType.POPULATION, false) >= populationToStart && !playerController.IsInSkyView() && buildingManager.GetBuildingsOfType("Buildings/GreenhousePrefab") != null;
	}
	
	/// <summary>
	/// Called by the StoryEventManager to check if this object is in fact finished.
	/// </summary>
	/// <returns><c>true</c>, if is finished, <c>false</c> otherwise.</returns>
	public override bool IsFinished()
	{
		return state == Story1State.FINISHED;
	}
}
