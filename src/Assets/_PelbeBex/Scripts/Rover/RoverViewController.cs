/*
 * Builds the rover list from RoverManager: one ScrollMenu row per rover, then one purchase row per
 * rover bay slot. It also switches the UIController between the rover view and the default view.
 * Each public method calls Initialize first, and Initialize looks up the managers only once, so
 * any of those methods may be the first one called.
 */
using UnityEngine;

/// <summary>
/// The rover list: one row per rover, then one per rover bay slot that is building or free.
/// </summary>
public class RoverViewController : MonoBehaviour
{
	public ScrollMenu roverMenu;

	private RoverManager roverManager;
	private UIController uiController;
	private UpgradeOverlayController upgradeOverlay;

	private void Initialize()
	{
		if (roverManager == null)
		{
			roverManager = FindObjectOfType<RoverManager>();
			uiController = FindObjectOfType<UIController>();
			upgradeOverlay = FindObjectOfType<UpgradeOverlayController>();
		}
	}

	public void Show()
	{
		Initialize();
		Refresh();
		uiController.ShowState("RoverView");
	}

	public void Hide()
	{
		Initialize();
		uiController.ShowState("DefaultView");
	}

	public void Refresh()
	{
		Initialize();
		RoverController[] rovers = roverManager.GetRovers();
		RoverGarageController[] slots = roverManager.GetRoverSlots();
		GameObject[] items = roverMenu.CreateMenu(rovers.Length + slots.Length);

		for (int i = 0; i < rovers.Length; i++)
		{
			items[i].GetComponent<RoverDisplayListItem>().DisplayRover(rovers[i], i);
		}

		for (int i = 0; i < slots.Length; i++)
		{
			// Slot rows are numbered after the rovers: with 3 rovers and 2 slots, the slots get
			// rows and indices 3 and 4.
			items[rovers.Length + i].GetComponent<RoverDisplayListItem>().DisplayPurchase(slots[i], rovers.Length + i);
		}

		// Only a free slot's row can be bought
		for (int i = 0; i < items.Length; i++)
		{
			items[i].transform.Find("BuildButton").gameObject.SetActive(i >= rovers.Length);
		}
	}

	public void UpgradeRover(RoverController _rover)
	{
		Initialize();
		upgradeOverlay.DisplayRoverUpgrade(_rover, Refresh);
	}
}
