/*
 * Drives the flow for placing a new building. ShowBuildingMenu lists building data with unlocked
 * entries first, SetObject spawns a display-only preview prefab whose SnapToMapGrid handles
 * placement, and ConfirmPurchase or CancelPurchase ends the flow. Scene controllers are looked up
 * in Start, and the other methods use them without null checks. The preview (buildingPrefab) and
 * its snapper are shared by SetObject, Rotate, the move methods and ConfirmPurchase.
 * ConfirmPurchase charges metal and silica, spawns the real building at the snapped cell, destroys
 * the preview and records names that callers can query.
 */
using System;
using UnityEngine;

public class NewBuildingViewController : MonoBehaviour
{
    private UIController uiController = null;
    private MapController mapController = null;
    private ResourceController resourceController = null;
    private BuildingManager buildingManager = null;
    private PlayerController playerController = null;
    private AchievementManager achievementManager = null;

    public GameObject buildingMenu = null;
    public GameObject confirmScreen = null;
    public GameObject movePanel = null;
    public HorizontalScrollMenu buildingScrollMenu = null;
    public DynamicTranslationController translator = null;
    public AudioSource buildAudio = null;
    public AudioSource cantNotBuildAudio = null;
    public AudioSource cancelBuildAudio = null;
    public Sprite[] buildingSprites = null;

    private BuildingData activeData = null;
    private GameObject buildingPrefab = null;
    private SnapToMapGrid snapper = null;
    private String lastBuiltName = null;
    private String lastSelectedName = null;
    private GameObject lastBuilt = null;
    /// <summary>
    /// When true the menu lists every building from the factory, locked ones included; when false
    /// it lists only what GetUnlockedBuildings returns.
    /// </summary>
    private bool shouldShowLockedBuildings = true;

    // Use this for initialization
    void Start ()
    {
        mapController = GameObject.FindObjectOfType<MapController>();
        resourceController = GameObject.FindObjectOfType<ResourceController>();
        uiController = GameObject.FindObjectOfType<UIController>();
        buildingManager = GameObject.FindObjectOfType<BuildingManager>();
        playerController = GameObject.FindObjectOfType<PlayerController>();
        achievementManager = GameObject.FindObjectOfType<AchievementManager>();
        // Starts as "none" so GetLastBuiltName returns a non-null value before anything is built.
        lastBuiltName = "none";
    }

	// Update is called once per frame
	void Update ()
    {
	}

    public void EnableActiveBuildingMove()
    {
        // snapper is null before any building is selected and after a purchase, so these calls do
        // nothing then.
        if (snapper != null)
        {
            snapper.SetCanMove(true);
        }
    }

    public void DisableActiveBuildingMove()
    {
        if (snapper != null)
        {
            snapper.SetCanMove(false);
        }
    }

    public void ShowBuildingMenu()
    {
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("New Building View");
        }
        movePanel.SetActive(false);
        playerController.SetCanMove(false);
        mapController.ShowGrids();

        BuildingData[] data = null;
        if (shouldShowLockedBuildings)
        {
            data = buildingManager.GetBuildingFactory().data;
        }
        else
        {
            data = buildingManager.GetUnlockedBuildings();
        }

        // The menu gets one slot per entry, and the two passes below fill it with unlocked
        // buildings first, then locked ones, each group keeping the order of data; for example
        // data [A locked, B unlocked, C unlocked] gives slots B, C, A.
        GameObject[] arr = buildingScrollMenu.CreateMenu(data.Length);
        int index = 0;

        for (int i = 0; i < data.Length; i++)
        {
            if (buildingManager.IsBuildingUnlocked(data[i].prefabName))
            {
                arr[index++].GetComponent<BuildingInfoController>().DisplayData(data[i]);
            }
        }

        for (int i = 0; i < data.Length; i++)
        {
            if (!buildingManager.IsBuildingUnlocked(data[i].prefabName))
            {
                arr[index++].GetComponent<BuildingInfoController>().DisplayData(data[i]);
            }
        }

        buildingMenu.SetActive(true);
        confirmScreen.SetActive(false);

        uiController.ShowState("NewBuildingView");
    }

    public void ShowConfirmScreen()
    {
        movePanel.SetActive(true);
        buildingMenu.SetActive(false);
        confirmScreen.SetActive(true);
    }

    public void SetObject(BuildingData _data)
    {
        activeData = _data;

        // The previous preview is destroyed at once, so switching selection leaves only one
        // preview in the scene.
        if (buildingPrefab != null)
        {
            DestroyImmediate(buildingPrefab);
        }

        buildingPrefab = Instantiate(buildingManager.GetPrefab(activeData.prefabName));
        // The preview's BuildingController is disabled so it only displays; SetData gets cell 0,0
        // because the real cell is read from the snapper at purchase time.
        buildingPrefab.GetComponent<BuildingController>().enabled = false;
        buildingPrefab.GetComponent<BuildingController>().SetData(activeData, 0, 0, activeData.prefabName, false);
        buildingPrefab.GetComponent<BuildingController>().displayMeshesGround[0].SetActive(true);

        // Only buildings that have a MaintenanceController show their maintenance area during
        // placement.
        if (buildingPrefab.GetComponent<MaintenanceController>())
        {
            buildingPrefab.GetComponent<MaintenanceController>().DisplayMaintenanceArea();
        }
        snapper = buildingPrefab.GetComponent<SnapToMapGrid>();
        snapper.enabled = true;
        lastSelectedName = activeData.prefabName;

        ShowConfirmScreen();
    }

    public void Rotate(float _amount)
    {
        if (buildingPrefab != null)
        {
            // Adds _amount to the Y Euler angle and wraps it by one 360 step; for example 350 + 20
            // = 370 becomes 10.
            Vector3 rotation = buildingPrefab.transform.rotation.eulerAngles;

            rotation.y += _amount;

            if (rotation.y >= 360)
            {
                rotation.y -= 360;
            }
            else if (rotation.y <= -360)
            {
                rotation.y += 360;
            }

            buildingPrefab.transform.rotation = Quaternion.Euler(rotation);
        }
    }

    public void SetObjectToBuildNextTo(GameObject _target)
    {
        // Needs a preview selected through SetObject, since snapper is null otherwise.
        snapper.SetMustBuildNextTo(_target);
    }

    public void ConfirmPurchase()
    {
        // Nothing is charged or spawned unless the snapper reports the current position as
        // buildable; otherwise only the refusal sound plays.
        if (snapper.CanBeBuilt())
        {
            buildAudio.Play();
            // Costs are subtracted by passing their negated values.
            resourceController.ModResource(ResourceType.METAL, -activeData.metalCost, true);
            resourceController.ModResource(ResourceType.SILICA, -activeData.silicaCost, true);
            Vector2 pos = snapper.GetCurrentCell();
            // The snapped cell is cast from float to int and the first tile sizes give the
            // footprint; the spawned object, not the preview, becomes lastBuilt and takes the
            // preview's rotation.
            lastBuilt = mapController.SpawnPrefabAtCell((int)pos.x, (int)pos.y, activeData.xTileSizes[0], activeData.zTileSizes[0], activeData.prefabName);
            lastBuilt.transform.rotation = snapper.transform.rotation;
            lastBuilt.GetComponent<BuildingController>().BeginConstructing();


            // Buildings whose object name contains "Command" skip the construction wait and are
            // finished at once.
            if (lastBuilt.name.Contains("Command"))
            {
                lastBuilt.GetComponent<BuildingController>().FinishConstruction(true, false);
            }

            lastBuiltName = activeData.prefabName;
            // The preview is destroyed and both references are cleared, so Rotate and the move
            // methods do nothing until the next SetObject.
            DestroyImmediate(buildingPrefab);
            buildingPrefab = null;
            snapper = null;
            if (GoogleAnalyticsV4.instance != null)
            {
                // The label is read from lastBuilt because the preview has already been destroyed.
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().
                    SetEventCategory("Building").
                    SetEventAction("Built").
                    SetEventLabel(lastBuilt.GetComponent<BuildingController>().GetName()));
            }

            achievementManager.ReportProgress(AchievementType.BUILD_BUILDINGS, 1, string.Empty);
            Hide();
        }
        else
        {
            cantNotBuildAudio.Play();
        }
    }

    public void CancelPurchase()
    {
        cancelBuildAudio.Play();
        // The menu is shown again before the preview is removed; Destroy defers removal to the end
        // of the frame, unlike the DestroyImmediate used elsewhere.
        ShowBuildingMenu();
        Destroy(buildingPrefab);
        buildingPrefab = null;
    }

    public void Hide()
    {
        // Reverses the grid, view and player-movement changes made by ShowBuildingMenu; the
        // preview is left as it is.
        mapController.HideGrids();
        uiController.ShowState("DefaultView");
        playerController.SetCanMove(true);
    }

    public string GetLastBuiltName()
    {
        return lastBuiltName;
    }

    public GameObject GetLastBuilt()
    {
        return lastBuilt;
    }

    public String GetLastSelectedName()
    {
        return lastSelectedName;
    }

    public void SetShouldShowLockedBuildings(bool _shouldShow)
    {
        shouldShowLockedBuildings = _shouldShow;
    }
}
