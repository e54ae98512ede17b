/*
 * Turns a tap or click into a response on the 3D scene by raycasting from the camera through the
 * screen point and choosing what was hit. A building is chosen first and a point of interest next,
 * and a rover only when neither was shown. Each choice focuses the camera, opens the matching
 * panel, or collects or speeds up the building. A hit on nothing selectable closes the building
 * view and may offer a resource or explore popup for the tapped map cell. TestRay is meant to be
 * called from outside, since Update does nothing, and SetCanHideBuildingUI lets other code keep
 * the building panels open.
 */
using UnityEngine;

public class BuildingRaycaster : MonoBehaviour {

    private ScanController scanController;
    private PlayerController playerController;
    private UIController uiController;
    private BuildingManager buildingMgr;
    private MapController mapController;
    private POIOverlayController poiOverlay;
    private PremiumSkipController skipController;
    private RoverInfoDisplayController roverInfoController;
    private TutorialController tutorialController;
    public POIController metalPOI;
    public POIController silicaPOI;
    public POIController explorePOI;
    private Vector3 startPos;
    private bool canHideBuildingUI = true;

    void Start() {
        playerController = FindObjectOfType<PlayerController>();
        buildingMgr = FindObjectOfType<BuildingManager>();
        uiController = FindObjectOfType<UIController>();
        mapController = FindObjectOfType<MapController>();
        poiOverlay = FindObjectOfType<POIOverlayController>();
        skipController = FindObjectOfType<PremiumSkipController>();
        scanController = FindObjectOfType<ScanController>();
        roverInfoController = FindObjectOfType<RoverInfoDisplayController>();
        tutorialController = FindObjectOfType<TutorialController>();
    }

    void Update() {}

    public void TestRay() {
        // A touch that moved the camera counts as a drag, not a tap, so nothing is selected.
        if (!playerController.HasMoved()) {
            // A touch takes priority, and the mouse position is used when there is no touch.
            Vector2 touchPos = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
            Ray ray = Camera.main.ScreenPointToRay(touchPos);
            RaycastHit aHit;
            if (Physics.Raycast(ray, out aHit)) {
                Vector2 cellPos = mapController.GetCellFromScreenPos(touchPos);
                BuildingController controller = null;
                POIController poiController = aHit.collider.GetComponent<POIController>();
                // Buildings and points of interest are found on the collider's parent, so a
                // building is recognized only when the collider's own object has no POIController.
                if (poiController == null && aHit.collider.transform.parent != null) {
                    poiController = aHit.collider.transform.parent.GetComponent<POIController>();
                    if (poiController == null) {
                        controller = aHit.collider.transform.parent.GetComponent<BuildingController>();
                    }
                }
                RoverController roverController = aHit.collider.gameObject.GetComponent<RoverController>();

                bool foundOverlay = false;
                if (controller != null) {
                    // Broken buildings and disasters other than storms open the info panel so they
                    // can be dealt with first, ahead of harvesting or speed-up offers.
                    if (controller.IsBroken() || (controller.IsInDisasterMode() && controller.GetDisasterType() != BuildingController.BuildingDisasterType.STORM)) {
                        buildingMgr.DisplayBuildingInfo(controller);
                    } else if (controller.IsInMoveMode()) {
                        //Handle in BuildingController:Update Instead of here!
                    } else if (controller.IsDoneGenerating()) {
                        controller.HarvestResources();
                    } else if (controller.IsConstructing()) {
                        playerController.FocusOnPosition(controller.transform.position);
                        controller.selectionDisplay.SetActive(true);
                        skipController.ShowPremiumSkip(new OnSkipPurchased(controller.FinishConstruction), new SkipTimeUpdate(controller.UpdateConstructionTimeLabel), controller.GetConstructionProgress(), controller.GetBuildTime(), controller.GetName(),PremiumSkipController.PremiumSkipType.BUILDING_BUILD,controller);
                    } else if (controller.IsUpgrading()) {
                        playerController.FocusOnPosition(controller.transform.position);
                        skipController.ShowPremiumSkip(new OnSkipPurchased(controller.PerformUpgrade), new SkipTimeUpdate(controller.UpdateUpgradeTimeLabel), controller.GetUpgradeProgress(), controller.GetUpgradeTime(), controller.GetName(),PremiumSkipController.PremiumSkipType.BUILDING_UPGRADE,controller);
                    } else {
                        playerController.FocusOnPosition(controller.transform.position);
                        buildingMgr.DisplayBuildingInfo(controller);
                        if (controller.GetComponent<MaintenanceController>() != null) {
                            buildingMgr.SetMaintenaceAreasActive(true);
                        } else {
                            buildingMgr.SetMaintenaceAreasActive(false);
                        }
                    }
                    foundOverlay = true;
                }
                // A point of interest is ignored while the tutorial runs.
                if (poiController != null && !tutorialController.IsRunning()) {
                    buildingMgr.SetMaintenaceAreasActive(false);
                    playerController.FocusOnPosition(aHit.point);
                    poiController.ShowMissionPrompt(touchPos);
                    foundOverlay = true;
                }
                // A rover is only selected when nothing else was handled. Every other case closes
                // the rover panel.
                if (roverController != null && !foundOverlay) {
                    roverInfoController.ShowRover(roverController);
                    buildingMgr.SetMaintenaceAreasActive(false);
                    playerController.FocusOnPoint(roverController.transform);
                    foundOverlay = true;
				} else {
					roverInfoController.Hide();
				}
                if (!foundOverlay && canHideBuildingUI) {
                    buildingMgr.SetMaintenaceAreasActive(false);
                    uiController.HideOverlay("BuildingView");
                    if (!scanController.IsInScanMode()) {
                        // Below the map-icon height the camera returns to the default view. Above
                        // it, the tapped cell's resources decide which popup is shown.
                        if (playerController.transform.position.y < playerController.mapIconHeight) {
                            uiController.ShowState("DefaultView");
                        } else {
                            if (mapController.GetVisibilityStateAtCell((int)cellPos.x, (int)cellPos.y) != MapCellVisibilityState.NOT_EXPLORED) {
                                int metalAmt = 0;
                                int silicaAmt = 0;
                                int deuteriumAmt = 0;
                                mapController.GetVeinResourceCounts((int)cellPos.x, (int)cellPos.y, out metalAmt, out silicaAmt, out deuteriumAmt);
                                int metal = mapController.GetMetalAtCell((int)cellPos.x, (int)cellPos.y);
                                int silica = mapController.GetSilicaAtCell((int)cellPos.x, (int)cellPos.y);
                                // The richer resource wins, with ties going to metal. Duration is
                                // a tenth of the vein amount, so 250 gives 25. A cell with neither
                                // shows no popup.
                                if (metal >= silica && metal > 0) {
                                    metalPOI.resourceAmount = metalAmt;
                                    metalPOI.duration = metalAmt / 10f;
                                    poiOverlay.ShowPopup(touchPos, metalPOI);
                                } else if (silica >= metal && silica > 0) {
                                    silicaPOI.resourceAmount = silicaAmt;
                                    silicaPOI.duration = silicaAmt / 10f;
                                    poiOverlay.ShowPopup(touchPos, silicaPOI);
                                }
                            } else {
                                poiOverlay.ShowPopup(touchPos, explorePOI);
                            }
                        }
                    } else {
                        uiController.ShowState("DefaultView");
                    }
                }
            } else {
                // A miss closes maintenance areas unless hiding has been turned off.
                if (canHideBuildingUI) {
                    buildingMgr.SetMaintenaceAreasActive(false);
                }
            }
        }
    }

    public void SetCanHideBuildingUI(bool _canHide) {
        canHideBuildingUI = _canHide;
    }
}
