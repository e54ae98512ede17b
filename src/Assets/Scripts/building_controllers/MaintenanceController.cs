/*
 * Tracks the buildings inside a maintenance building's square area and feeds them maintenance.
 * CalculateMaintenance rebuilds the list from the map cells around this building's cell and
 * registers this controller with each neighbour through AddInfluence. DistributeMaintenance then
 * splits an amount among those neighbours that are in disaster mode. ActivateInfluence and
 * DeactivateInfluence keep a count that sets resource generation to MAINTENANCE while it is
 * positive and back to NONE at zero. Some methods can run before Start, so they look up their
 * components lazily.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MaintenanceController : MonoBehaviour {
	public GameObject maintenanceAreaDisplay;
	private BuildingController buildingController;
	private MapController mapController;
	private int influenceCount;
	private List<BuildingController> buildings;

	// Use this for initialization
	void Start () {
		buildingController = this.GetComponent<BuildingController>();
		// Resets generation only when no influence has been counted yet, so an influence recorded
		// earlier is kept.
		if(influenceCount == 0) {
			buildingController.SetResourceGenerationType(ResourceType.NONE);
		}
		mapController = FindObjectOfType<MapController>();
		// The list may already exist if CalculateMaintenance ran before Start.
		if(buildings == null) {
			buildings = new List<BuildingController>();
		}
	}

	// Update is called once per frame
	void Update () {
	
	}

	public GameObject[] GetBuildings() {
		List<GameObject> disasterBuildings = new List<GameObject>();
		for(int i = 0; i < buildings.Count; i++) {
			if(buildings[i].IsInDisasterMode()) {
				disasterBuildings.Add(buildings[i].gameObject);
			}
		}
		return disasterBuildings.ToArray();
	}

	public void DisplayMaintenanceArea() {
		if(buildingController == null) {
			buildingController = this.GetComponent<BuildingController>();
			mapController = FindObjectOfType<MapController>();
		}
		int aoe = buildingController.GetCurrentAreaOfEffect();
		// Scales x and y to cell size times the area of effect, so a cell size of 2 and an area of
		// 3 give 6, and keeps the current z scale.
		maintenanceAreaDisplay.transform.localScale = new Vector3(mapController.GetCellSize() * aoe, mapController.GetCellSize() * aoe, maintenanceAreaDisplay.transform.localScale.z);
		maintenanceAreaDisplay.SetActive(true);
	}
	
	public void HideMaintenanceArea() {
		maintenanceAreaDisplay.SetActive(false);
	}

	public int GetMaintenanceRadius() {
		return buildingController.GetCurrentAreaOfEffect();
	}

	public void ActivateInfluence() {
		buildingController.SetResourceGenerationType(ResourceType.MAINTENANCE);
		influenceCount++;
	}
	
	public void DeactivateInfluence() {
		influenceCount--;
		// Clamps at zero so extra deactivations cannot leave the count negative.
		if(influenceCount <= 0) {
			influenceCount = 0;
			buildingController.SetResourceGenerationType(ResourceType.NONE);
		}
	}

	public void DistributeMaintenance(int _amount) {
		int disasterCount = 0;
		for(int i = 0; i < buildings.Count; i++) {
			if(buildings[i].IsInDisasterMode()) {
				disasterCount++;
			}
		}
		if(disasterCount > 0) {
			// Integer division drops the remainder: 10 split among 3 buildings gives 3 each, and 1
			// is not assigned.
			int amountEach = Mathf.FloorToInt(_amount / disasterCount);
			for(int i = 0; i < buildings.Count; i++) {
				if(buildings[i].IsInDisasterMode()) {
					buildings[i].AssignMaintenance(amountEach);
				}
			}
		}
	}

	public void CalculateMaintenance() {
		if(buildingController == null) {
			buildingController = this.GetComponent<BuildingController>();
			mapController = FindObjectOfType<MapController>();
			buildings = new List<BuildingController>();
		}
		// Unregisters from the previous neighbours before rebuilding, so buildings that left the
		// area stop holding this influence.
		foreach(BuildingController b in buildings) {
			b.maintenanceInfluences.Remove(this);
		}
		buildings.Clear();
		influenceCount = 0;
		buildingController.SetResourceGenerationType(ResourceType.NONE);
		if(!buildingController.IsConstructing()) {
			int r = buildingController.GetCurrentAreaOfEffect();
			int x = buildingController.cellXCoord;
			int z = buildingController.cellZCoord;
			GameObject obj;
			BuildingController bc;
			// Scans the square of side 2r+1 centred on this cell and skips the centre: r = 1
			// checks 8 cells.
			for(int i = -r; i <= r; i++) {
				for(int j = -r; j <= r; j++) {
					if(i != 0 || j != 0) {
						obj = mapController.GetObjectAtCell(x + i, z + j);
						if(obj != null) {
							bc = obj.GetComponent<BuildingController>();
							if(bc != null) {
								// A building that covers several cells is found once per cell, so
								// duplicates are skipped.
								if(!buildings.Contains(bc)) {
									buildings.Add(bc);
								}
								if(!bc.maintenanceInfluences.Contains(this)) {
									bc.AddInfluence(this);
								}
							}
						}
					}
				}
			}
		}
	}
}
