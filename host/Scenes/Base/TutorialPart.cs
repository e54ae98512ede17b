/*
 * Builds the base's tutorial stages 0 and 1 and the first story event, wiring them to UI built by
 * other parts of the scene. BuildTutorial finds the dialogue controller and build view, then uses
 * TutorialKit.ButtonCalling to reuse any button already wired to a given method, or makes a blank
 * one. Both stages and the story event share one arrow, build button, confirm button, build menu
 * and card menu. TutorialKit.PrefabNamed hands out inactive objects that carry only a prefab's
 * name. The tutorial and story objects are each registered as a handler in the ORDER_OTHERS group.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base's tutorial (stages 0 and 1), its story events, the tutorial arrow and the conversations they play.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// Population at which story event 1 starts, and the maintenance value it requires.
	/// </summary>
	public const int STORY1_POPULATION = 20;
	public const int STORY1_MAINTENANCE = 30;

	/// <summary>
	/// Flat triples of key, English, French; the same array feeds both stages and the story event.
	/// </summary>
	static readonly string[] TUTORIAL_TEXTS =
	{
		"open_build_menu", "Open the build menu", "Ouvrez le menu de construction",
		"select_habitat", "Select the habitat", "Choisissez l'habitat",
		"place_habitat", "Place the habitat", "Placez l'habitat",
		"rush_habitat", "Finish the habitat now", "Terminez l'habitat maintenant",
		"select_solar", "Select the solar panels", "Choisissez les panneaux solaires",
		"place_solar", "Place the solar panels", "Placez les panneaux solaires",
		"select_greenhouse", "Select the greenhouse", "Choisissez la serre",
		"place_greenhouse", "Place the greenhouse", "Placez la serre",
		"select_rover_bay", "Select the rover bay", "Choisissez la baie des rovers",
		"place_rover_bay", "Place the rover bay", "Placez la baie des rovers",
		"collect_resources", "Collect power and food", "Récoltez l'énergie et la nourriture",
		"select_maintenance", "Select the maintenance building", "Choisissez le bâtiment d'entretien",
		"place_maintenance", "Place it next to the greenhouse", "Placez-le à côté de la serre",
		"deploy_maintenance", "Deploy the maintenance crew", "Déployez l'équipe d'entretien",
		"story_2_goal", "Keep the colony growing", "Faites grandir la colonie"
	};

	static partial void BuildTutorial()
	{
		Transform hud = StateNamed("DefaultView").display.transform;
		// The dialogue box and the instruction show their lines only while they show
		DialogueController dialogue = UnityEngine.Object.FindObjectOfType<DialogueController>();
		// Speaker and line go under the dialogue display, the instruction under its own, so each
		// hides with its box.
		dialogue.speakerLabel.transform.SetParent(dialogue.dialogueDisplay.transform, false);
		dialogue.lineLabel.transform.SetParent(dialogue.dialogueDisplay.transform, false);
		dialogue.instructLabel.transform.SetParent(dialogue.instructDisplay.transform, false);
		NewBuildingViewController buildView = UnityEngine.Object.FindObjectOfType<NewBuildingViewController>();

		// What the tutorial points at and locks: the build menu's buttons, the rush button and the store's
		Button build = TutorialKit.ButtonCalling<NewBuildingViewController>("ShowBuildingMenu", "BuildButton", hud);
		// A button found by ButtonCalling already calls ShowBuildingMenu; a freshly made one has
		// no calls, and only then is it wired to the build view, if one exists.
		if (buildView != null && build.onClick.persistentCalls.Count == 0)
		{
			build.onClick.AddPersistentListener(buildView, "ShowBuildingMenu");
		}
		GameObject confirm = TutorialKit.ButtonCalling<NewBuildingViewController>("ConfirmPurchase", "ConfirmBuildButton", Canvas).gameObject;
		// Without a build view, a stand-alone BuildMenu object and card menu are made, so the
		// stages still get something to show and hide.
		GameObject buildMenu = buildView != null ? buildView.buildingMenu : SceneKit.Obj("BuildMenu", Canvas);
		buildMenu.SetActive(false); // closed until the build button opens it: the stages wait for it to open
		HorizontalScrollMenu buildCards = buildView != null ? buildView.buildingScrollMenu : SceneKit.Add<HorizontalScrollMenu>("BuildCards", buildMenu.transform);

		TutorialArrow arrow = SceneKit.Add<TutorialArrow>("TutorialArrow", Canvas);
		// The arrow points through an Offset child, starts 150 off center, falls back to the
		// canvas as its parent and starts hidden.
		arrow.tutorialArrowOffset = SceneKit.Obj("Offset", arrow.transform);
		arrow.orgOffsetFromCenter = -150f;
		arrow.defaultParent = Canvas.GetComponent<RectTransform>();
		arrow.gameObject.SetActive(false);

		GameObject tutorialObject = new GameObject("TutorialController");
		TutorialController tutorial = tutorialObject.AddComponent<TutorialController>();
		tutorial.buildButton = build;
		tutorial.closeBuildButton = TutorialKit.ButtonCalling<NewBuildingViewController>("Hide", "CloseBuildButton", Canvas);
		tutorial.closeBuildButtonHidePannel = TutorialKit.ButtonCalling<NewBuildingViewController>("CancelPurchase", "CancelBuildButton", Canvas);
		// The array always holds one entry, which is null when no active button named CommsButton
		// exists.
		tutorial.notNeededButtons = new[] { Array.Find(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.name == "CommsButton") };

		TutorialStage0 stage0 = SceneKit.Add<TutorialStage0>("TutorialStage0", tutorialObject.transform);
		// Four conversation names for stage 0: intro, opening the build menu, rushing the build
		// and done.
		stage0.conversationNames = new[] { "tutorial0_intro", "tutorial0_open_build", "tutorial0_rush", "tutorial0_done" };
		stage0.tutorialArrow = arrow;
		stage0.buildBuildingButton = build.gameObject;
		stage0.buildButton = build;
		stage0.confirmBuildingButton = confirm;
		stage0.buyPremiumButton = TutorialKit.ButtonCalling<PremiumSkipController>("PurchaseSkip", "BuyPremiumButton", Canvas).gameObject;
		stage0.buildMenuDisplay = buildMenu;
		stage0.newBuildingMenu = buildCards;
		// The demolish button is found or made, but the confirm button is always a new one.
		stage0.deleteBuildingButton = new[] { TutorialKit.ButtonCalling<BuildingViewController>("Demolish", "DemolishButton", Canvas), SceneKit.Add<Button>("DemolishConfirmButton", Canvas) };
		// Picks every existing button with a persistent call aimed at a ResourceStoreController;
		// buttons made after this runs are not included.
		stage0.premiumPurchaseButtons = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.onClick.persistentCalls.Exists(c => c.target is ResourceStoreController));
		// These are name carriers only, not the real building prefabs; see PrefabNamed.
		stage0.commandCenterPrefab = TutorialKit.PrefabNamed("CommandCenterPrefab");
		stage0.habitatPrefab = TutorialKit.PrefabNamed("HabitatPrefab");
		stage0.translator = SceneKit.Texts(stage0.gameObject, TUTORIAL_TEXTS);

		TutorialStage1 stage1 = SceneKit.Add<TutorialStage1>("TutorialStage1", tutorialObject.transform);
		// Seven conversation names for stage 1: intro, solar, greenhouse, rover bay, two collect
		// steps and done.
		stage1.conversationNames = new[] { "tutorial1_intro", "tutorial1_build_solar", "tutorial1_build_green", "tutorial1_build_rover", "tutorial1_collect", "tutorial1_collect", "tutorial1_done" };
		stage1.tutorialArrow = arrow;
		stage1.buildBuildingButton = build.gameObject;
		stage1.confirmBuildingButton = confirm;
		stage1.buildMenuDisplay = buildMenu;
		stage1.newBuildingMenu = buildCards;
		stage1.leftResourceDisplay = SceneKit.Obj("LeftResourceDisplay", hud);
		// Stage 1 reuses stage 0's habitat object, so both stages compare against the same name.
		stage1.habitatPrefab = stage0.habitatPrefab;
		stage1.solarPrefab = TutorialKit.PrefabNamed("SolarPrefab");
		stage1.greenhousePrefab = TutorialKit.PrefabNamed("GreenhousePrefab");
		stage1.roverPrefab = TutorialKit.PrefabNamed("RoverBayPrefab");
		SceneKit.Texts(stage1.gameObject, TUTORIAL_TEXTS);
		// Stage order here is the order the tutorial runs them in: stage 0 before stage 1.
		tutorial.stages = new TutorialStageBase[] { stage0, stage1 };
		AddHandler(tutorialObject, ORDER_OTHERS);

		GameObject storyObject = new GameObject("StoryEventManager");
		StoryEvent1 story1 = SceneKit.Add<StoryEvent1>("StoryEvent1", storyObject.transform);
		story1.startConvo = "story1_start";
		story1.endConvo = "story1_end";
		// Story event 1 starts at population 20 and requires maintenance 30.
		story1.populationToStart = STORY1_POPULATION;
		story1.maintenanceRequired = STORY1_MAINTENANCE;
		story1.arrow = arrow;
		story1.buildMenuScroll = buildCards;
		story1.buildButton = build.gameObject;
		story1.confirmBuildButton = confirm;
		story1.buildMenuDisplay = buildMenu;
		SceneKit.Texts(story1.gameObject, TUTORIAL_TEXTS);
		// The manager gets story event 1 as its only event.
		storyObject.AddComponent<StoryEventManager>().storyEvents = new StoryEventController[] { story1 };
		AddHandler(storyObject, ORDER_OTHERS);
	}

	static class TutorialKit
	{
		/// <summary>The button an earlier part wired to _method of a T, else a blank one.</summary>
		public static Button ButtonCalling<T>(string _method, string _name, Transform _parent)
		{
			// Returns the first active button with a persistent call whose target is a T and whose
			// method name matches; Unity's FindObjectsOfType skips inactive objects, so a button
			// under a hidden display is missed and a blank one is made instead.
			Button found = Array.Find(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.onClick.persistentCalls.Exists(c => c.target is T && c.method == _method));
			return found != null ? found : SceneKit.Add<Button>(_name, _parent);
		}

		/// <summary>A prefab as the tutorial names it: only its name is used.</summary>
		public static GameObject PrefabNamed(string _name)
		{
			// The object is made inactive and has no components, so only its name can be compared
			// with real prefabs.
			GameObject prefab = new GameObject(_name);
			prefab.SetActive(false);
			return prefab;
		}
	}
}
