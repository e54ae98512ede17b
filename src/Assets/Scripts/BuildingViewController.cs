/*
 * Drives the action panel of one selected building. DisplayBuilding deselects the previous
 * building, selects the new one, sets the buttons from its state and shows the panel as a
 * UIController overlay. Each button handler acts on that active building and calls Refresh so the
 * buttons follow its new state. Hide cancels an unfinished move and deselects. Scene references
 * are found once, on Start or on the first DisplayBuilding.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The action panel of the tapped building: info, upgrade, move, fix and demolish.
/// </summary>
public class BuildingViewController : MonoBehaviour
{
	// UI ======================================================================================================
	public Text nameLabel;
	public Text levelLabel;
	public Button upgradeButton;
	public Button moveButton;
	public Button demolishButton;
	public Button fixButton;
	public GameObject actionPanel;
	public GameObject movePanel;
	// Confirm buttons of building placement and moves, usable only on a valid spot.
	public Button[] buildConfirmButtons = new Button[0];

	// MISC DATA ===============================================================================================
	private const string STATE_NAME = "BuildingView";

	private UIController uiController;
	private BuildingManager buildingManager;
	private UpgradeOverlayController upgradeOverlay;
	private SimpleBuildingInfoView simpleView;
	private TrainingBuildingInfoView trainingView;
	private RoverBayInfoView roverBayView;

	private BuildingController activeBuilding;



	void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		// uiController doubles as the flag that all the references were already found.
		if (uiController == null)
		{
			uiController = FindObjectOfType<UIController>();
			buildingManager = FindObjectOfType<BuildingManager>();
			upgradeOverlay = FindObjectOfType<UpgradeOverlayController>();
			simpleView = FindObjectOfType<SimpleBuildingInfoView>();
			trainingView = FindObjectOfType<TrainingBuildingInfoView>();
			roverBayView = FindObjectOfType<RoverBayInfoView>();
		}
	}



	// MISC METHODS ============================================================================================
	public void DisplayBuilding(BuildingController _building)
	{
		Initialize();

		if (activeBuilding != null && activeBuilding != _building)
		{
			activeBuilding.SetSelectionActive(false);
		}

		activeBuilding = _building;
		activeBuilding.SetSelectionActive(true);
		Refresh();
		uiController.ShowStateAsOverlay(STATE_NAME);
	}

	public void Refresh()
	{
		if (activeBuilding == null)
		{
			return;
		}

		nameLabel.text = activeBuilding.GetName();
		// Levels are zero-based in the building, so level 0 shows as 1.
		levelLabel.text = string.Empty + (activeBuilding.GetCurrentLevel() + 1);

		bool isMoving = activeBuilding.IsInMoveMode();
		// A busy building (constructing, upgrading, broken or in disaster mode) can be neither
		// upgraded nor moved.
		bool isBusy = activeBuilding.IsConstructing() || activeBuilding.IsUpgrading() || activeBuilding.IsBroken() || activeBuilding.IsInDisasterMode();

		// Upgrading needs a level below the last: with 3 upgrade levels, only levels 0 and 1 can
		// upgrade.
		upgradeButton.interactable = !isBusy && activeBuilding.GetCurrentLevel() < activeBuilding.GetNumUpgradeLevels() - 1;
		moveButton.interactable = !isBusy;
		demolishButton.interactable = !activeBuilding.IsInDisasterMode();
		fixButton.gameObject.SetActive(activeBuilding.IsBroken());
		// Move mode switches between the two panels, so only one of them shows.
		actionPanel.SetActive(!isMoving);
		movePanel.SetActive(isMoving);
	}

	public void SetCanBuild(bool _canBuild)
	{
		// Enables or disables every confirm button together, from whether the current spot is
		// valid.
		for (int i = 0; i < buildConfirmButtons.Length; i++)
		{
			buildConfirmButtons[i].interactable = _canBuild;
		}
	}

	public void Hide()
	{
		if (activeBuilding != null)
		{
			if (activeBuilding.IsInMoveMode())
			{
				activeBuilding.CancelMoveMode();
			}

			activeBuilding.SetSelectionActive(false);
			activeBuilding = null;
		}

		// Hides the overlay even when no building was active.
		uiController.HideOverlay(STATE_NAME);
	}



	// BUTTONS =================================================================================================
	public void ShowInfo()
	{
		// A rover garage gets the rover bay view even if it can also hold specialists.
		if (activeBuilding.GetComponent<RoverGarageController>() != null)
		{
			roverBayView.ShowRoverBay(activeBuilding);
		}
		else if (activeBuilding.canHaveSpecialists)
		{
			trainingView.ShowTrainingBuilding(activeBuilding);
		}
		else
		{
			simpleView.ShowSimpleBuilding(activeBuilding);
		}
	}

	public void ShowUpgrade()
	{
		// Passes Refresh for the upgrade overlay to call back.
		upgradeOverlay.DisplayBuildingUpgrade(activeBuilding, Refresh);
	}

	public void StartMove()
	{
		activeBuilding.StartMoveMode();
		Refresh();
	}

	public void ConfirmMove()
	{
		// Refreshes only when ConfirmMoveMode returns true; otherwise the panels stay as they are.
		if (activeBuilding.ConfirmMoveMode())
		{
			Refresh();
		}
	}

	public void CancelMove()
	{
		activeBuilding.CancelMoveMode();
		Refresh();
	}

	public void Fix()
	{
		activeBuilding.Fix();
		Refresh();
	}

	public void Demolish()
	{
		// Only a successful removal clears the active building and hides the overlay.
		if (buildingManager.RemoveBuilding(activeBuilding.gameObject, true))
		{
			activeBuilding = null;
			uiController.HideOverlay(STATE_NAME);
		}
	}
}
