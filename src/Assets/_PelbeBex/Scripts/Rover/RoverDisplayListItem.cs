/*
 * Drives one row of a rover list UI that shows either a built rover or a garage slot that is still
 * constructing one. DisplayRover or DisplayPurchase binds the row to a RoverController or a
 * RoverGarageController and fills the labels that rarely change. Update then refreshes health,
 * timers, specialist levels and button states every frame from whichever object is bound. When the
 * row's parent holds a SelectionList, taps go through that list, and OnSelected/OnDeselected turn
 * the upgrade and edit buttons on or off and point the POI overlay at the rover. Recall, upgrade,
 * build overlay and premium skip actions are passed on to scene controllers that Start finds by
 * type.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoverDisplayListItem : MonoBehaviour, ISelectionListItem
{
	/// <summary>
	/// The top level gameobject.
	/// </summary>
	public GameObject roverDisplay;
	/// <summary>
	/// The rover construction overlay.
	/// </summary>
	public GameObject roverConstructionOverlay;
	public Color recallButtonStartColour;
	public Color recallingColour;
	public Image recallButton;
	public Button upgradeButton;
	public Button editButton;
	public GameObject selectButton;
	public GameObject selectionDisplay;
	public DynamicTranslationController translator;
	public Text roverIndexLabel;
	public Text levelLabel;
	public Text timeLabel;
	public Image healthFill;
	public Image roverSprite;
	public Text[] specialistNameLabels;
	public Text[] specialistLevelLabels;
	public Image[] specialistHealthFills;
	public GameObject editDisplay;
	public GameObject recallDisplay;

	private RoverManager roverManager;
	private RoverGarageController activeGarage;
	private RoverController activeRover;
	private RoverViewController roverViewController;
	private SelectionList roverList;
	private PremiumSkipController skipController;
	private POIOverlayController poiController;
	private BuildingInfoOverlayController specialistDisplay;
	private RoverBuildOverlayController buildOverlay;
	private TutorialController tutorialController;

	int index;
	bool isSelected;
	bool isBuilding;

	void Start()
	{
		roverManager = FindObjectOfType<RoverManager>();
		roverViewController = FindObjectOfType<RoverViewController>();
		// Null when the parent has no SelectionList. DisplayRover then treats the row as
		// standalone: it hides the select button and leaves upgrade and edit usable without a
		// selection.
		roverList = transform.parent.GetComponent<SelectionList>();
		skipController = FindObjectOfType<PremiumSkipController>();
		poiController = FindObjectOfType<POIOverlayController>();
		specialistDisplay = FindObjectOfType<BuildingInfoOverlayController>();
		buildOverlay = FindObjectOfType<RoverBuildOverlayController>();
		tutorialController = FindObjectOfType<TutorialController>();
	}

	void Update()
	{
		// DisplayPurchase sets activeGarage and DisplayRover clears it, so only a row bound to a
		// garage slot enters this branch.
		if(activeGarage != null)
		{
			// find out if we are still building
			roverConstructionOverlay.SetActive(activeGarage.IsBuilding());

			if(activeGarage.IsBuilding())
			{
				isBuilding = true;
				activeGarage.UpdateBuildTimeLabel(timeLabel);
			}
			else if(isBuilding)
			{
				// Reached after a build that this row saw in progress has finished. The row never
				// switches to the new rover by itself, so the view is asked to refresh.
				roverViewController.Refresh();
			}
		}

		if (activeRover != null)
		{
			// Upgrading is offered only to an idle rover that is not already upgrading, and never
			// while the tutorial runs. Because this runs every frame, it overrides the button
			// state that selection set.
			upgradeButton.interactable = activeRover.IsIdle() && !activeRover.IsUpgrading() && !tutorialController.IsRunning();
			healthFill.fillAmount = activeRover.GetCurrentHealthAsPercent();
			// DisplayRover picks the edit or recall panel from the idle state. If the rover's
			// state has changed since then, the row is redrawn so that the other panel shows.
			if (editDisplay != null && editDisplay.activeSelf && !activeRover.IsIdle())
			{ // redisplay(refresh icons)
				DisplayRover(activeRover, index);
			}
			else if (recallDisplay != null && recallDisplay.activeSelf && activeRover.IsIdle())
			{
				DisplayRover(activeRover, index);
			}

			// update stuff
			if (activeRover.IsUpgrading ())
			{
				activeRover.UpdateUpgradeTimeLabel(timeLabel);			
			}
			else if(roverConstructionOverlay.activeSelf)
			{
				// Hides the construction overlay once an upgrade ends, since DisplayRover shows it
				// only for a rover that is upgrading.
				roverConstructionOverlay.SetActive(false);
			}

			// Only level and health are refreshed per frame; specialist names and the empty or
			// locked slot text are set in DisplayRover.
			for (int i = 0; i < specialistNameLabels.Length; i++)
			{
				SpecialistController spec = activeRover.GetSpecialist(i);
				if (spec != null)
				{
					specialistLevelLabels[i].text = string.Empty + spec.GetActiveSkill().curLevel;
					specialistHealthFills[i].fillAmount = spec.GetCurrentHealthPercent();
				}
			}

			recallButton.color = activeRover.IsRecalling() ? recallingColour : recallButtonStartColour;
		}
	}

	public void DisplayRover(RoverController _controller, int _index)
	{
		// Looked up again here, and roverManager below as well, so the row works even when
		// DisplayRover runs before Start.
		roverList = transform.parent.GetComponent<SelectionList>();
		if(roverConstructionOverlay != null)
		{
			roverConstructionOverlay.SetActive(_controller.IsUpgrading());
		}

		// Clearing the garage makes Update take the rover branch, and makes TriggerPremiumSkip and
		// OnSkipPurchased act on the rover.
		activeGarage = null;
		activeRover = _controller;
		index = _index;

		if(roverManager == null)
		{
			roverManager = FindObjectOfType<RoverManager>();
		}

		// The sprite is picked by specialist capacity: a rover holding up to 3 specialists uses
		// roverSprites[2].
		roverSprite.sprite = roverManager.roverSprites[activeRover.GetMaxSpecialists() - 1];
		// Shows a 1-based number padded to two digits: index 0 gives "01" and index 9 gives "10".
		roverIndexLabel.text = index < 9 ? "0" + (index + 1) : string.Empty + (index + 1);
		selectButton.SetActive(roverList != null);
		// Inside a list these buttons stay disabled until OnSelected enables them; a standalone
		// row enables them at once.
		upgradeButton.interactable = roverList == null;
		editButton.interactable = roverList == null;

		if (editDisplay != null && activeRover.IsIdle())
		{
			editDisplay.SetActive(true);
			recallDisplay.SetActive(false);
		}
		else if (recallDisplay != null && !activeRover.IsIdle())
		{
			editDisplay.SetActive(false);
			recallDisplay.SetActive(true);
		}

		// The current level is 0-based, so level 0 is shown as 1.
		levelLabel.text = string.Empty + (activeRover.GetCurrentLevel() + 1);

		// Example with three labels, a capacity of 2 and a specialist only in slot 0: slot 0 shows
		// the name, slot 1 shows the slot_available text and slot 2 shows the locked text.
		for (int i = 0; i < specialistNameLabels.Length; i++)
		{
			SpecialistController spec = activeRover.GetSpecialist(i);
			if (spec != null)
			{
				specialistNameLabels[i].text = spec.firstName + " " + spec.lastName;
			}
			else if (i < activeRover.GetMaxSpecialists())
			{
				specialistNameLabels[i].text = translator.GetText("slot_available");
				specialistLevelLabels[i].text = string.Empty;
				specialistHealthFills[i].fillAmount = 0f;
			}
			else
			{
				specialistNameLabels[i].text = translator.GetText("locked");
				specialistLevelLabels[i].text = string.Empty;
				specialistHealthFills[i].fillAmount = 0f;
			}
		}

		if (roverDisplay != null)
		{
			roverDisplay.SetActive(true);
		}
	}

	/// <summary>
	/// Binds the row to a garage slot whose rover is not built yet and shows placeholder text;
	/// Update then shows the build timer while the garage is building.
	/// </summary>
	public void DisplayPurchase(RoverGarageController _garage, int _index)
	{
		roverDisplay.SetActive(true);
		activeGarage = _garage;
		index = _index;
		roverIndexLabel.text = "--";
		levelLabel.text = "--";
		for (int i = 0; i < specialistNameLabels.Length; i++)
		{
			specialistNameLabels[i].text = string.Empty;
			specialistLevelLabels[i].text = string.Empty;
			specialistHealthFills[i].fillAmount = 0f;
		}

		roverConstructionOverlay.SetActive(activeGarage.IsBuilding());
	}

	public void SelectToggle()
	{
		// this is the logic that allows you to tap the rover and have the poi outline appear
		if (roverList != null)
		{
			// Tapping the selected row passes -1 to clear the list's selection; tapping any other
			// row selects this row's index.
			if (isSelected)
			{
				roverList.SetActiveItem(-1);
			}
			else
			{
				roverList.SetActiveItem(index);
			}
		}
	}

	public void OnSelected()
	{
		// Selection can arrive before Start has run, so the scene lookups are done here first
		// while poiController is still unset.
		if (poiController == null)
		{
			Start();
		}

		// Hands the bound rover to the POI overlay; OnDeselected passes null to clear it.
		poiController.SetActiveRover(activeRover);
		selectButton.SetActive(false);
		upgradeButton.interactable = true;
		editButton.interactable = true;
		selectionDisplay.SetActive(true);
		isSelected = true;
	}

	public void OnDeselected()
	{
		if (poiController == null)
		{
			Start();
		}

		poiController.SetActiveRover(null);
		selectButton.SetActive(true);
		upgradeButton.interactable = false;
		editButton.interactable = false;
		selectionDisplay.SetActive(false);
		isSelected = false;
	}

	public void OnOtherSelected()
	{
	}

	public void OnSelectionCleared()
	{
		// Clearing the list's selection is handled the same way as deselecting this row.
		OnDeselected();
	}

	public void RecallRover()
	{
		if (activeRover != null)
		{
			activeRover.Recall();
			// The view is refreshed right away instead of waiting for Update to notice the rover's
			// change of state.
			roverViewController.Refresh();
		}
	}

	public void TriggerBuildOverlay()
	{
		buildOverlay.Display(activeGarage);
	}

	public void ShowSpecialistSelection()
	{
		specialistDisplay.DisplaySpecialistSelection(activeRover);
	}

	public void TriggerUpgrade()
	{
		// Ignored while the tutorial runs, which matches the button state that Update sets.
		if (!tutorialController.IsRunning())
		{
			roverViewController.UpgradeRover(activeRover);
		}
	}

	public void TriggerPremiumSkip()
	{
		// A garage row skips the rest of the rover build. Otherwise the bound rover's upgrade is
		// skipped, with its total duration taken from upgradeTimes at the current level.
		if (activeGarage != null)
		{
			skipController.ShowPremiumSkip(OnSkipPurchased,
										   activeGarage.UpdateBuildTimeLabel,
										   activeGarage.GetBuildProgress(),
										   activeGarage.roverBuildTime,
										   "ROVER",
										   PremiumSkipController.PremiumSkipType.ROVER_BUILD,
										   activeGarage.GetComponent<BuildingController>());
		}
		else
		{
			skipController.ShowPremiumSkip(OnSkipPurchased,
										   activeRover.UpdateUpgradeTimeLabel,
										   activeRover.GetUpgradeProgress(),
										   activeRover.data.upgradeTimes[activeRover.GetCurrentLevel()],
										   "ROVER UPGRADE",
										   PremiumSkipController.PremiumSkipType.ROVER_UPGRADE,
										   activeRover);
		}
	}

	/// <summary>
	/// Both flags are ignored. The purchase completes the build or the upgrade at once, and then
	/// the view is refreshed.
	/// </summary>
	public void OnSkipPurchased(bool _dud, bool _dud2)
	{
		if (activeGarage != null)
		{
			activeGarage.FinishBuilding();
		}
		else
		{
			activeRover.PerformUpgrade();
		}

		roverViewController.Refresh();
	}
}
