/*
 * Plays the first base's tutorial, its stages and story event 1 through the helpers at the end of
 * the class, which press whatever button the tutorial arrow's parent is, read dialogues to their
 * end and drag building previews onto cells. The tests check the tutorial state after each stage,
 * what stays locked or held back while it runs, that stages resume after a save and reload, and
 * that the story event waits for its conditions. A skipped or finished tutorial must leave
 * buildings running and the build button usable.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial played as a player goes: the dialogue read with its next button, then a tap wherever the arrow points.
/// </summary>
public class TutorialTests : BaseSceneTest
{
	[Fact]
	public void NewGameWithoutTheTutorialRunsNoTutorial()
	{
		StartGame();
		// Skipping the tutorial and loading level 2 leaves the tutorial idle, with no arrow or
		// dialogue, and buildings free to run.
		Run("call MainMenuController.StartNewGame_NoTutorial true");
		Run("wait 6");
		Run("call LoadLevel.LoadLevelNum 2");
		Run("frames 30");
		TutorialController tutorial = Find<TutorialController>();
		Assert.False(tutorial.IsRunning());
		Assert.True(tutorial.ShouldBuildingsRun());
		Assert.True(tutorial.buildButton.interactable);
		Assert.Null(Find<TutorialArrow>());
		Assert.False(Find<DialogueController>().IsConversationRunning());

		// The Command Center comes from the build menu, and sets the area the habitats go in
		map = Find<MapController>();
		BuildingManager manager = Find<BuildingManager>();
		Assert.Null(manager.GetBuildingOfType("Buildings/CommandCenterPrefab"));
		// The second build card is expected to be the Command Center; confirming places it and two
		// seconds finish it.
		Run("press BuildButton");
		Run("frames 1");
		Run("press BuildingCard 1");
		Run("frames 1");
		Run("press ConfirmButton");
		Run("wait 2");
		BuildingController commandCenter = manager.GetBuildingOfType("Buildings/CommandCenterPrefab");
		Assert.False(commandCenter.IsConstructing());
		int x = commandCenter.cellXCoord;
		int z = commandCenter.cellZCoord;
		// These calls use the inherited three-argument Build. Cells near the Command Center take
		// habitats, two left and two right and three up, while eight right lies outside its area
		// and cannot be built, so confirming still leaves three buildings.
		Assert.True(Build("HabitatPrefab", x - 2, z).IsConstructing());
		Assert.True(Build("HabitatPrefab", x + 2, z + 3).IsConstructing());
		Place("HabitatPrefab", x + 8, z + 3);
		Assert.False(Preview().CanBeBuilt());
		Run("call NewBuildingViewController.ConfirmPurchase");
		Assert.Equal(3, manager.GetNumBuildings());

		// After a save and reload, stage 1 reads FINISH and the build button stays usable.
		Run("call DataManager.Save");
		EnterBase();
		Assert.False(Find<TutorialController>().IsRunning());
		Assert.True(Find<TutorialController>().buildButton.interactable);
		Assert.Equal(TutorialStage1.Tutorial1State.FINISH, Find<TutorialStage1>().state);
	}

	[Fact]
	public void StageZeroPlacesTheCommandCentreAndHasTheHabitatBuiltAndRushed()
	{
		EnterBase(0, true);
		Assert.True(Find<DialogueController>().IsConversationRunning());
		// Entering stage 0 has already placed the Command Center at 64 64 and started a
		// conversation.
		Assert.Equal("CommandCenterPrefab(Clone)", Find<BuildingManager>().GetControllerInCell(64, 64).name);
		PlayStageZero();
		Assert.False(Building("HabitatPrefab").IsConstructing());
		// Rushing the habitat leaves the premium balance at 0.
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Assert.Equal(TutorialStage1.Tutorial1State.OPEN_MENU_SOLAR, Find<TutorialStage1>().state);
		Assert.True(Find<TutorialController>().IsRunning());
	}

	[Fact]
	public void StageOneBuildsCollectsAndFinishesTheTutorial()
	{
		EnterBase(0, true);
		PlayStageZero();
		PlayStageOne();
		TutorialController tutorial = Find<TutorialController>();
		Assert.False(tutorial.IsRunning());
		Assert.True(tutorial.ShouldBuildingsRun());
		Assert.True(tutorial.buildButton.interactable);
		Assert.True(Building("RoverBayPrefab").myCollider.enabled);
		Assert.Equal(1, SecurePlayerPrefs.GetInt("tutorial_finished"));
		// Stage 1's collection leaves 20 power.
		Assert.Equal(20, Find<ResourceController>().GetCurResourceCount(ResourceType.POWER));
	}

	[Fact]
	public void TheArrowPointsAtWhatTheStageAsksFor()
	{
		EnterBase(0, true);
		// No arrow shows until the opening dialogue ends; then it sits on the build button, then
		// on the habitat card.
		Assert.Null(Find<TutorialArrow>());
		Talk();
		Assert.Equal(Find<TutorialController>().buildButton.transform, Find<TutorialArrow>().transform.parent);
		TapArrow();
		HorizontalScrollMenu cards = Find<HorizontalScrollMenu>();
		Assert.Equal(cards.GetButtonByPrefab("Buildings/HabitatPrefab").transform, Find<TutorialArrow>().transform.parent);
		// After a press on the solar card, away from the arrow, stage 0 is expected at
		// SELECT_COMMAND_CENTER, and the next arrow tap lands on the confirm button.
		cards.GetButtonByPrefab("Buildings/SolarPrefab").GetComponent<Button>().Press();
		Assert.Equal(TutorialStage0.Tutorial0State.SELECT_COMMAND_CENTER, Find<TutorialStage0>().state);
		TapArrow();
		Assert.Equal("ConfirmButton", Find<TutorialArrow>().transform.parent.name);
	}

	[Fact]
	public void WhileTheTutorialRunsBuildingsWaitAndOtherButtonsAreLocked()
	{
		EnterBase(0, true);
		Talk();
		Build(62, 62);
		// Thirty seconds later the habitat is still building while the tutorial runs, and unneeded
		// buttons and other buildings stay locked.
		Run("wait 30");
		Assert.True(Building("HabitatPrefab").IsConstructing());
		Assert.False(Find<TutorialController>().notNeededButtons[0].interactable);
		Assert.False(Find<BuildingManager>().IsBuildingUnlocked("Buildings/SolarPrefab"));
		Assert.False(Find<BuildingManager>().IsBuildingUnlocked("Buildings/CommandCenterPrefab"));
	}

	[Fact]
	public void TheTutorialRunsOnlyInTheFirstBase()
	{
		// Entering with 1 instead of 0 starts no tutorial and no conversation.
		EnterBase(1, true);
		Assert.False(Find<TutorialController>().IsRunning());
		Assert.False(Find<DialogueController>().IsConversationRunning());
	}

	[Fact]
	public void TheTutorialStageResumesAfterSaveAndLoad()
	{
		EnterBase(0, true);
		PlayStageZero();
		// Building the solar panels at 62 63 and saving should resume at the greenhouse step with
		// the arrow back on the build button; building the greenhouse then moves on to the rover
		// step.
		Build(62, 63);
		Run("call DataManager.Save");
		EnterBase(0, true);
		Assert.Equal(TutorialStage1.Tutorial1State.OPEN_MENU_GREEN, Find<TutorialStage1>().state);
		Assert.True(Find<TutorialController>().IsRunning());
		Assert.False(Building("SolarPrefab").IsConstructing());
		Assert.Equal(Find<TutorialController>().buildButton.transform, Find<TutorialArrow>().transform.parent);
		Build(66, 62);
		Assert.Equal(TutorialStage1.Tutorial1State.OPEN_MENU_ROVER, Find<TutorialStage1>().state);
	}

	[Fact]
	public void StoryEventOneDamagesTheGreenhouseAndTeachesMaintenance()
	{
		EnterBase(0, true);
		PlayStageZero();
		PlayStageOne();
		int metal = Find<ResourceController>().GetCurResourceCount(ResourceType.METAL);
		// Reaching the story population grants 150 metal and puts a CUSTOM disaster on the
		// greenhouse.
		Run("call ResourceController.SetResource POPULATION " + BaseScene.STORY1_POPULATION);
		Run("frames 2");
		Assert.Equal(metal + 150, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(BuildingController.BuildingDisasterType.CUSTOM, Building("GreenhousePrefab").GetDisasterType());
		PlayStoryEventOne();
		Assert.True(Find<StoryEvent1>().IsFinished());
		Assert.True(Find<BuildingManager>().IsBuildingUnlocked("Buildings/MaintenancePrefab"));
		Assert.True(Find<BuildingManager>().IsBuildingUnlocked("Buildings/SolarPrefab"));
		// The event leaves one unread journal entry and the standing objective.
		Assert.Equal(1, Find<JournalManager>().GetNumUnread());
		Assert.Equal("Keep the colony growing", Find<ObjectiveOverlayController>().objectiveLabel.text);

		GameParameters p = Find<ParametersManager>().parameters;
		p.storm_minTimeBetween = 0f;
		// The chained assignment sets both the storm maximum and the disaster check interval to 1
		// second, so with the minimum at 0 a sandstorm is due within the two-second wait.
		p.storm_maxTimeBetween = p.buildings_timeBetweenDisasterChecks = 1f;
		Run("wait 2");
		Assert.True(Find<SandstormDisaster>().IsHappening());
	}

	[Fact]
	public void StoryEventOneResumesAfterSaveAndLoad()
	{
		EnterBase(0, true);
		PlayStageZero();
		PlayStageOne();
		Run("call ResourceController.SetResource POPULATION " + BaseScene.STORY1_POPULATION);
		Run("frames 2");
		Talk();
		// Saving mid-event, after the maintenance building is placed, should resume at deployment
		// with the arrow shown.
		Build(66, 63);
		Run("call DataManager.Save");
		EnterBase(0, true);
		Assert.Equal("Deploy the maintenance crew", Find<ObjectiveOverlayController>().objectiveLabel.text);
		Assert.NotNull(Find<TutorialArrow>());
		Assert.False(Building("MaintenancePrefab").IsConstructing());
		TapBuilding("MaintenancePrefab");
		Talk();
		Run("frames 2");
		Assert.True(Find<StoryEvent1>().IsFinished());
		Assert.True(Find<BuildingManager>().IsBuildingUnlocked("Buildings/MaintenancePrefab"));
	}

	[Fact]
	public void StoryEventOneSavedInItsIntroReplaysItWithoutGrantingAgain()
	{
		EnterBase(0, true);
		PlayStageZero();
		PlayStageOne();
		Run("call ResourceController.SetResource POPULATION " + BaseScene.STORY1_POPULATION);
		Run("frames 2");
		int metal = Find<ResourceController>().GetCurResourceCount(ResourceType.METAL);
		// Saved during the intro dialogue, the reload replays it without granting the metal a
		// second time.
		Run("call DataManager.Save");
		EnterBase(0, true);
		Assert.Equal(metal, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
		Assert.True(Find<DialogueController>().IsConversationRunning());
		PlayStoryEventOne();
		Assert.True(Find<StoryEvent1>().IsFinished());
	}

	[Fact]
	public void StoryEventWaitsForItsPopulationOutsideSkyViewAndAGreenhouse()
	{
		// Marking the tutorial finished lets the story event be checked on its own.
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		EnterBase();
		Run("call ResourceController.SetResource POPULATION " + (BaseScene.STORY1_POPULATION - 1));
		Run("frames 2");
		// "= False" is the call command's reply text; one person short, the event is not ready.
		Assert.Equal("= False", Run("call StoryEvent1.IsReady"));
		// Pinching out at screen centre into sky view keeps the event not ready even at its
		// population, and no dialogue starts.
		Run("pinch 960 540 -400");
		Run("call ResourceController.SetResource POPULATION " + BaseScene.STORY1_POPULATION);
		Run("frames 2");
		Assert.Equal("= False", Run("call StoryEvent1.IsReady"));
		Assert.False(Find<DialogueController>().IsConversationRunning());

		// Zooming back in is not enough without a greenhouse; spawning one makes the event ready.
		Run("pinch 960 540 400");
		Run("frames 2");
		Assert.Equal("= False", Run("call StoryEvent1.IsReady"));
		Run("call MapController.SpawnBuilding 62 62 Buildings/GreenhousePrefab true 0 false 1 1");
		Assert.Equal("= True", Run("call StoryEvent1.IsReady"));
	}

	// HELPERS =================================================================================================
	/// <summary>Stage 0 as a player goes: reads, opens the menu, picks and places the habitat, taps it and rushes it.</summary>
	void PlayStageZero()
	{
		Talk();
		Build(62, 62);
		TapBuilding("HabitatPrefab");
		TapArrow();
		Talk();
	}

	/// <summary>Stage 1: solar panels, greenhouse and rover bay, then the power and the food collected.</summary>
	void PlayStageOne()
	{
		Build(62, 63);
		Build(66, 62);
		Build(62, 65);
		TapBuilding("SolarPrefab");
		TapBuilding("GreenhousePrefab");
		Talk();
	}

	/// <summary>Story event 1: the maintenance building placed next to the greenhouse, then deployed.</summary>
	void PlayStoryEventOne()
	{
		Talk();
		Build(66, 63);
		TapBuilding("MaintenancePrefab");
		Talk();
		Run("frames 2");
	}

	/// <summary>Taps the build button, the card and, once the preview is dragged onto the cell, confirm: each where the arrow points.
	/// The cells are in the area stage 0 clears around the Command Center, as the map's rocks lie anywhere else.</summary>
	void Build(int _x, int _z)
	{
		// The first tap opens the build menu and the second picks the card the arrow marks.
		TapArrow();
		TapArrow();
		MapController map = Find<MapController>();
		// Only the enabled grid-snapping object is the live preview; the drag starts from the
		// centre of the cell it sits on.
		SnapToMapGrid preview = Array.Find(UnityEngine.Object.FindObjectsOfType<SnapToMapGrid>(), s => s.enabled);
		Vector2 cell = map.GetCellFromWorldPos(preview.transform.position);
		Run("drag " + At(map.GetCenterOfCell((int)cell.x, (int)cell.y)) + " " + At(map.GetCenterOfCell(_x, _z)));
		// The third tap confirms, and Talk reads any dialogue the placement starts.
		TapArrow();
		Talk();
	}

	void TapArrow()
	{
		Button button = Find<TutorialArrow>().transform.parent.GetComponent<Button>();
		// The button's name is the failure message, so a step that finds its button locked reports
		// which button it was.
		Assert.True(button.interactable, button.name);
		button.Press();
		Run("frames 2");
	}

	void TapBuilding(string _prefab)
	{
		Run("touch " + At(Building(_prefab).transform.position));
		Run("frames 2");
	}

	/// <summary>Reads each conversation to its end with the dialogue's next button.</summary>
	void Talk()
	{
		// The next button is found once, and the loop stops after 50 presses so a conversation
		// that never ends cannot loop forever.
		Button next = Array.Find(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.name == "NextButton");
		for (int i = 0; i < 50 && Find<DialogueController>().IsConversationRunning(); i++)
		{
			next.Press();
			Run("frames 1");
		}
		Run("frames 2");
	}

	BuildingController Building(string _prefab)
	{
		// Instantiated prefabs carry the (Clone) suffix; GameObject.Find returns a single match,
		// so this suits prefabs placed once.
		return GameObject.Find(_prefab + "(Clone)").GetComponent<BuildingController>();
	}

	static string At(Vector3 _world)
	{
		// Converts a world point to screen pixels and formats it invariantly for the touch and
		// drag commands.
		Vector3 point = Camera.main.WorldToScreenPoint(_world);
		return point.x.ToString(CultureInfo.InvariantCulture) + " " + point.y.ToString(CultureInfo.InvariantCulture);
	}
}
