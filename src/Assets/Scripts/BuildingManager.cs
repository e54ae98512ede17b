/*
 * Keeps every placed building in two views, a map from prefab name to spawned objects and a flat
 * controller list, and drives per-frame power drain, power assignment and building disasters.
 * Building definitions come from XML, and one unlock flag is kept per definition, matched to it by
 * array index. Spawning, removal and loading all end in CalculatePowerGeneratorDistances, which
 * re-sorts the controller list and reassigns power in that order. Initialize must run before the
 * other methods, so Start, SpawnPrefab, Load and InitializeValues each call it. Offline time is
 * replayed through ResolvePassedTime, which caps building work by how long stored power lasts and
 * queues delayed disasters that Update fires later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class BuildingManager : ManagerBase {

    public BuildingViewController buildingView;

    private DisasterManager disasterManager;

    public TextAsset buildingFile;
    public ScrollMenu buildingScrollMenu;
    public SelectionList buildingSelectionList;

    public ObjectPool uiObjectPool;

    private BuildingXMLLoader buildingFactory;
    private bool[] buildingUnlockedFlags;

    public GameObject[] buildingPrefabs;
    /// <summary>
    /// Keyed by prefab name as "Buildings/&lt;prefab&gt;", with one entry for every definition
    /// created up front, so lookups only miss for names not in the data.
    /// </summary>
    private Dictionary<string, List<GameObject>> buildings;
    /// <summary>
    /// Power is handed out in this list's order, so its sort order decides which buildings lose
    /// power first when supply runs short.
    /// </summary>
    private List<BuildingController> buildingControllers;

    private MapController mapController;
    private ResourceController resourceController;
    private GameParameters gameParams;

    private CautionDisplayManager cautionManager;
    private TipManager tipManager;
    private UnlockDisplayController unlockDisplay;

    private LanguageManager languageManager;
    private DynamicTranslationController translator;

    private bool disastersActive = false;
    private float disasterAccumulator = 0f;
    /// <summary>
    /// Holds the fraction of a power unit drained but not yet deducted, so slow drains still add up
    /// across frames.
    /// </summary>
    private float powerAccumulator = 0.0f;

    /// <summary>
    /// Delays in seconds, each measured from the last ResolvePassedTime, not from the previous
    /// entry.
    /// </summary>
    private Queue<float> queuedDisasters;
    private float elapsedQueuedTime;
    public float idealDuration = 60.0f;

    private TutorialController tutorialController;

    public BuildingManager() : base() {
    
    }

    /// <summary>
    /// Lookups run once unless _force is set, and the building data is only loaded if the map is
    /// still null, so a forced call keeps existing buildings but starts a new empty controller
    /// list.
    /// </summary>
    public void Initialize(bool _force = false) {
        if (!isInitialized || _force) {
            mapController = FindObjectOfType<MapController>();
            disasterManager = FindObjectOfType<DisasterManager>();
            resourceController = FindObjectOfType<ResourceController>();
            tutorialController = FindObjectOfType<TutorialController>();
            cautionManager = FindObjectOfType<CautionDisplayManager>();
            tipManager = FindObjectOfType<TipManager>();
            unlockDisplay = FindObjectOfType<UnlockDisplayController>();
            languageManager = FindObjectOfType<LanguageManager>();
            translator = GetComponent<DynamicTranslationController>();
            buildingControllers = new List<BuildingController>();
            gameParams = FindObjectOfType<ParametersManager>().GetParameters();

            if (buildings == null) {
                LoadBuildingFactoryData();
            }

            if (queuedDisasters == null) {
                queuedDisasters = new Queue<float>();
            }
            isInitialized = true;
        }
    }

    void Start() {
        Initialize();
    }

    void Update() {
        CustomUpdate(Time.deltaTime);

        // elapsedQueuedTime is not reset when an entry fires, so stored delays such as 65 and 130
        // fire about 65 seconds apart.
        if (queuedDisasters.Count > 0) {
            elapsedQueuedTime += Time.deltaTime;
            if (elapsedQueuedTime >= queuedDisasters.Peek()) {
                queuedDisasters.Dequeue();
                disasterManager.ForceStartDisaster(DisasterType.BUILDING, buildingControllers.ToArray());
            }
        }

        if (disastersActive) {
            // The timer only advances while at least one building exists, and it restarts from
            // zero after each check.
            if (buildingControllers != null && buildingControllers.Count > 0) {
                disasterAccumulator += Time.deltaTime;
                if (disasterAccumulator >= gameParams.buildings_timeBetweenDisasterChecks) {
                    disasterAccumulator = 0f;
                    disasterManager.CheckDisasters(DisasterType.BUILDING, buildingControllers.ToArray(), true);
                }
            }
        }
    }

    public void CustomUpdate(float _deltaTime) {
        // A zero or negative delta skips the power update entirely, including the low-power
        // caution.
        if (_deltaTime > 0f) {
            CalculatePower(_deltaTime);
        }
    }

    /// <summary>
    /// Each building's drain goes into powerAccumulator, and only whole units are deducted. Power
    /// is assigned greedily in list order: with 10 power and costs 4, 5 and 3, the first two get
    /// power (10-4=6, 6-5=1) and the third does not, and the ideal total of 12 is reported.
    /// </summary>
    private void CalculatePower(float _deltaTime, bool _isResolvingTime = false) {
        int idealPower = 0;
        int power = resourceController.GetCurResourceCount(ResourceType.POWER);
        for (int i = 0; i < buildingControllers.Count; i++) {
            // While the tutorial runs, every building is powered and adds neither drain nor ideal
            // cost.
            if (tutorialController.IsRunning()) {
                buildingControllers[i].SetHasPower(true);
                continue;
            }
            powerAccumulator += _deltaTime * buildingControllers[i].GetPowerCost();
            int powerCost = buildingControllers[i].GetIdealPowerCost();
            idealPower += powerCost;
            if (power >= powerCost) {
                power -= powerCost;
                buildingControllers[i].SetHasPower(true);
            } else {
                buildingControllers[i].SetHasPower(false);
            }
        }
        resourceController.SetIdealResourceCount(ResourceType.POWER, idealPower);

        // Example: a total drain of 0.6 per frame gives 0.6, then 1.2, so 1 unit is deducted and
        // 0.2 carries over.
        if (powerAccumulator >= 1.0f) {
            int intPower = Mathf.FloorToInt(powerAccumulator);
            powerAccumulator -= intPower;

            // During offline replay the whole-unit drain is first scaled by the offline decay
            // modifier.
            if (_isResolvingTime) {
                intPower = Mathf.FloorToInt(intPower * gameParams.buildings_offlinePowerDecayMod);

                int currentPower = resourceController.GetCurResourceCount(ResourceType.POWER, false);
                int maxPower = resourceController.GetMaxResourceCount(ResourceType.POWER);
                if (intPower + currentPower < maxPower * gameParams.buildings_offlinePowerMinLevel) {
                    intPower = Mathf.FloorToInt(maxPower * gameParams.buildings_offlinePowerMinLevel - currentPower);
                    if (intPower > 0) {
                        intPower = 0;
                    }
                }
            }
            resourceController.ModResource(ResourceType.POWER, -intPower, true);
        }

        bool wasPreviouslyShowing = cautionManager.IsCautionShowing(TipType.LOW_POWER);
        // Low power counts as stored power at or below the ideal total, so the tip and caution
        // appear only on the change to low, and the caution hides on the change back.
        bool isCurrentlyLow = (resourceController.GetCurResourceCount(ResourceType.POWER, false) <= idealPower);
        if (!wasPreviouslyShowing && isCurrentlyLow) {
            cautionManager.ShowCaution(TipType.LOW_POWER);
            tipManager.ShowTip(TipType.LOW_POWER);
        } else if (wasPreviouslyShowing && !isCurrentlyLow) {
            cautionManager.HideCaution(TipType.LOW_POWER);
        }
    }

    /// <summary>
    /// A building counts as idle only if it is not constructing, upgrading, in a disaster, broken
    /// or being moved. An unknown name returns false.
    /// </summary>
    public bool IsOneIdleOfType(string _prefabName) {
        List<GameObject> buildingList = new List<GameObject>();
        BuildingController controller = null;
        if (buildings.TryGetValue(_prefabName, out buildingList)) {
            for (int i = 0; i < buildingList.Count; i++) {
                controller = buildingList[i].GetComponent<BuildingController>();
                if (!controller.IsConstructing() && !controller.IsUpgrading() && !controller.IsInDisasterMode() && !controller.IsBroken() && !controller.IsInMoveMode()) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only maintenance buildings are recalculated, found by their fixed key in the building map.
    /// </summary>
    public void RecalculateMaintenanceInfluences() {
        List<GameObject> buildingList = new List<GameObject>();
        if (buildings.TryGetValue("Buildings/MaintenancePrefab", out buildingList)) {
            for (int i = 0; i < buildingList.Count; i++) {
                buildingList[i].GetComponent<MaintenanceController>().CalculateMaintenance();
            }
        }
    }

    public void SetDisastersActive(bool _areActive) {
        disastersActive = _areActive;
    }

    /// <summary>
    /// Every building without its own PowerController gets the straight-line distance to the
    /// nearest generator, or -1 if there is none. The list is then sorted with BuildingController's
    /// own comparison, and power is reassigned with a zero delta, which changes who has power
    /// without draining anything.
    /// </summary>
    public void CalculatePowerGeneratorDistances() {
        PowerController[] powerControllers = FindObjectsOfType<PowerController>();
        for (int i = 0; i < buildingControllers.Count; i++) {
            PowerController pgController = buildingControllers[i].gameObject.GetComponent<PowerController>();
            if (pgController == null) { 
                float distance = -1f;
                for (int j = 0; j < powerControllers.Length; j++) {
                    float currentDistance = (powerControllers[j].transform.position - buildingControllers[i].transform.position).magnitude;
                    if (distance < 0f || currentDistance < distance) {
                        distance = currentDistance;
                    }
                }
                buildingControllers[i].distanceToPower = distance;
            }
        }
        buildingControllers.Sort();
        CalculatePower(0f);
    }

    public void SetMaintenaceAreasActive(bool _areActive) {
        MaintenanceController[] maintenanceControllers = FindObjectsOfType<MaintenanceController>();
        for (int i = 0; i < maintenanceControllers.Length; i++) {
            if (_areActive) {
                maintenanceControllers[i].DisplayMaintenanceArea();
            } else {
                maintenanceControllers[i].HideMaintenanceArea();
            }
        }
    }

    public void RecenterBuildings() {
        for (int i = 0; i < buildingControllers.Count; i++) {
            buildingControllers[i].Recenter();
        }
    }
    
    /// <summary>
    /// A save file on disk makes the definitions come from update data instead of the bundled
    /// asset. Every unlock flag starts false, and Dictionary.Add throws if two definitions share a
    /// prefab name.
    /// </summary>
    public void LoadBuildingFactoryData() {
        if (File.Exists(Application.persistentDataPath + "/data.save")) {
            buildingFactory = BuildingXMLLoader.Load(Utility.LoadXMLBytesFromUpdate(0));
        } else {
            buildingFactory = BuildingXMLLoader.Load(buildingFile.bytes);
        }
        buildings = new Dictionary<string, List<GameObject>>();
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            buildings.Add(buildingFactory.data[i].prefabName, new List<GameObject>());
        }
        buildingUnlockedFlags = new bool[buildingFactory.data.Length];
    }

    public BuildingXMLLoader GetBuildingFactory() {
        return buildingFactory;
    }

    /// <summary>
    /// Matches by prefixing "Buildings/" to the prefab asset's name, and returns null if nothing
    /// matches.
    /// </summary>
    public GameObject GetPrefab(string _prefabName) {
        for (int i = 0; i < buildingPrefabs.Length; i++) {
            if ("Buildings/" + buildingPrefabs[i].name == _prefabName) {
                return buildingPrefabs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when no prefab matches. The name must also be a definition key, or the map
    /// indexer throws. The building is registered and placed on the map before distances and power
    /// are recomputed, so the new building is already in the list when power is reassigned.
    /// </summary>
    public GameObject SpawnPrefab(string _prefabName, int _x, int _z, Vector3 _startPos, bool _isFirstBuild = false) {
        Initialize();
        int prefabIndex = -1;
        for (int i = 0; i < buildingPrefabs.Length; i++) {
            if ("Buildings/" + buildingPrefabs[i].name == _prefabName) {
                prefabIndex = i;
                break;
            }
        }
        if (prefabIndex > -1) {
            GameObject newBuilding = Instantiate(buildingPrefabs[prefabIndex]);
            buildings[_prefabName].Add(newBuilding);
            BuildingController newBC = newBuilding.GetComponent<BuildingController>();
            buildingControllers.Add(newBC);
            newBC.transform.position = _startPos;
            newBC.SetData(GetDataForPrefab(_prefabName), _x, _z, _prefabName, true);
            newBC.uiObjectPool = uiObjectPool;
            mapController.OnObjectSpawned(_x, _z, newBC.GetTileWidth(), newBC.GetTileLength(), newBuilding);
            CalculatePowerGeneratorDistances();
            return newBuilding;
        }
        return null;
    }

    /// <summary>
    /// Returns false without removing anything if a garage has a rover that is not idle, or if
    /// dropping a housing building's capacity would leave people over the cap. Example: population
    /// 18, cap 20 and a building adding 5 gives 18 &gt; 15, so it is refused.
    /// </summary>
    public bool RemoveBuilding(GameObject _building, bool _giveRefund = false) {
        BuildingController controller = _building.GetComponent<BuildingController>();
        if (controller != null) {
            // Rovers are checked as a group first, so none are removed unless every one is idle.
            RoverGarageController garage = controller.GetComponent<RoverGarageController>();
            if (garage != null) {
                RoverController[] rovers = garage.GetRovers();
                for (int i = 0; i < rovers.Length; i++) {
                    if (!rovers[i].IsIdle()) {
                        return false;
                    }
                }
                RoverManager roverMgr = FindObjectOfType<RoverManager>();
                for (int i = 0; i < rovers.Length; i++) {
                    rovers[i].RemoveAllSpecialists();
                    roverMgr.RemoveRover(rovers[i]);
                    rovers[i] = null;
                }
            }
            if (controller.GetResourceCapType() == ResourceType.POPULATION) {
                int currentPop = resourceController.GetCurResourceCount(ResourceType.POPULATION);
                int maxPop = resourceController.GetMaxResourceCount(ResourceType.POPULATION);
                if (currentPop > maxPop - controller.GetResourceCapIncrease()) {
                    return false;
                }
            }
            if (controller.GetResourceCapType() != ResourceType.NONE) {
                controller.RemoveResourceCapMod();
            }
            if (_giveRefund) {
                controller.GiveRefund();
            }
            controller.HideCollectionIcon();
            controller.HideDisasterIcon();
            controller.HideNoPowerIcon();
            controller.HideBrokenIcon();
            controller.HideUpgradePrompt();
            // The building's MaintenanceController, or null if it has none, is taken out of every
            // other building's influence list so they no longer refer to it.
            for (int i = 0; i < buildingControllers.Count; i++) {
                buildingControllers[i].maintenanceInfluences.Remove(controller.GetComponent<MaintenanceController>());
            }
            SpecialistController[] specialists = controller.GetSpecialists();
            for (int i = 0; i < specialists.Length; i++) {
                if (specialists[i] != null) {
                    specialists[i].RemoveFromBuilding();
                }
            }
            buildings[controller.prefabName].Remove(_building);
            buildingControllers.Remove(controller);
            // The map cell is cleared and the footprint released before the object is destroyed,
            // while the controller's coordinates and size can still be read.
            mapController.SetPrefabAtCell(controller.cellXCoord, controller.cellZCoord, string.Empty);
            mapController.OnObjectRemoved(controller.cellXCoord, controller.cellZCoord, controller.GetTileWidth(), controller.GetTileLength());
            Destroy(controller.gameObject);
            CalculatePowerGeneratorDistances();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Loads the definitions on demand if needed, then searches them in order, returning the first
    /// prefab name match or null.
    /// </summary>
    public BuildingData GetDataForPrefab(string _prefabName) {
        if (buildingFactory == null) {
            LoadBuildingFactoryData();
        }

        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (buildingFactory.data[i].prefabName == _prefabName) {
                return buildingFactory.data[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches only the building's anchor cell, not the other cells it covers.
    /// </summary>
    public BuildingController GetControllerInCell(int _x, int _z) {
        for (int i = 0; i < buildingControllers.Count; i++) {
            if (buildingControllers[i].cellXCoord == _x && buildingControllers[i].cellZCoord == _z) {
                return buildingControllers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The newest building is the last one added to that type's list.
    /// </summary>
    public BuildingController GetLatestBuildingOfType(string _prefabName) {
        List<GameObject> bldgList = new List<GameObject>();
        if (buildings.TryGetValue(_prefabName, out bldgList) && bldgList.Count > 0) {
            return bldgList[bldgList.Count - 1].GetComponent<BuildingController>();
        }
        return null;
    }

    public void DisplayBuildingInfo(BuildingController _controllerToDisplay) {
        buildingView.DisplayBuilding(_controllerToDisplay);
    }

    /// <summary>
    /// Unlocking by population is one-way: this never relocks, and a negative threshold never
    /// unlocks automatically. The launch pad is the exception. It is unlocked silently when the
    /// stored base number parses above 1, and relocked otherwise, including when parsing fails and
    /// leaves 0.
    /// </summary>
    public void UnlockBuildings() {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (!buildingUnlockedFlags[i]) {
                if (buildingFactory.data[i].populationToUnlock >= 0 && resourceController.GetCurResourceCount(ResourceType.POPULATION, false) >= buildingFactory.data[i].populationToUnlock) {
                    buildingUnlockedFlags[i] = true;
                }
            }
        }
        int currentBase = 0;
        int.TryParse(SecurePlayerPrefs.GetString("current_base"), out currentBase);
        if (currentBase > 1) {
            UnlockBuilding("Buildings/LaunchPadPrefab", true);
        } else {
            LockBuilding("Buildings/LaunchPadPrefab");
        }
    }

    public void LockAllBuildings() {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            buildingUnlockedFlags[i] = false;
        }
    }

    public void LockBuilding(string _prefabName) {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (buildingFactory.data[i].prefabName == _prefabName) {
                buildingUnlockedFlags[i] = false;
            }
        }
    }

    /// <summary>
    /// The sprite for the unlock popup comes from buildingPrefabs at the same index as the
    /// definition, so both arrays must be in the same order. No popup appears while the tutorial
    /// runs or when _suppressUnlock is set.
    /// </summary>
    public void UnlockBuilding(string _prefabName, bool _suppressUnlock = false) {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (buildingFactory.data[i].prefabName == _prefabName) {
                buildingUnlockedFlags[i] = true;
                if (!tutorialController.IsRunning() && !_suppressUnlock) {
                    string bName = languageManager.IsFrench() ? buildingFactory.data[i].name_FR : buildingFactory.data[i].name;
                    string bDesc = languageManager.IsFrench() ? buildingFactory.data[i].description_FR : buildingFactory.data[i].description;
                    unlockDisplay.QueueUnlock(bName + " " + translator.GetText("unlocked"), bDesc, buildingPrefabs[i].GetComponent<BuildingController>().displayMeshesGround[0].GetComponent<SpriteRenderer>().sprite);
                }
            }
        }
    }

    public void UnlockAllBuildings() {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            buildingUnlockedFlags[i] = true;
        }
    }

    public bool IsBuildingUnlocked(string _prefabName) {
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (buildingFactory.data[i].prefabName == _prefabName) {
                return buildingUnlockedFlags[i];
            }
        }
        return false;
    }

    public void SetViewOfBuilding(bool IsInGroundView) {
        for (int i = 0; i < buildingControllers.Count; ++i) {
            buildingControllers[i].SetSpriteView(IsInGroundView);
        }
    }

    public BuildingData[] GetUnlockedBuildings() {
        List<BuildingData> unlockedBuildings = new List<BuildingData>();
        for (int i = 0; i < buildingFactory.data.Length; i++) {
            if (buildingUnlockedFlags[i]) {
                unlockedBuildings.Add(buildingFactory.data[i]);
            }
        }
        return unlockedBuildings.ToArray();
    }

    public BuildingController GetBuildingWithDisaster() {
        for (int i = 0; i < buildingControllers.Count; i++) {
            if (buildingControllers[i].IsInDisasterMode()) {
                return buildingControllers[i];
            }
        }
        return null;
    }

    public BuildingController GetBuildingOfType(string _prefabName) {
        List<GameObject> buildingList = null;
        buildings.TryGetValue(_prefabName, out buildingList);
        if (buildingList != null && buildingList.Count > 0) {
            return buildingList[0].GetComponent<BuildingController>();
        }
        return null;
    }

    /// <summary>
    /// Returns null, not an empty array, when the type has no buildings or is unknown.
    /// </summary>
    public GameObject[] GetBuildingsOfType(string _prefabName) {
        List<GameObject> buildingList = null;
        buildings.TryGetValue(_prefabName, out buildingList);
        if (buildingList != null && buildingList.Count > 0) {
            return buildingList.ToArray();
        }
        return null;
    }

    public BuildingController[] GetBuildingControllersOfType(string _prefabName) {
        List<GameObject> buildingList = null;
        buildings.TryGetValue(_prefabName, out buildingList);
        if (buildingList != null && buildingList.Count > 0) {
            List<BuildingController> buildingControllers = new List<BuildingController>();
            for (int i = 0; i < buildingList.Count; i++) {
                buildingControllers.Add(buildingList[i].GetComponent<BuildingController>());
            }
            return buildingControllers.ToArray();
        }
        return null;
    }

    public int GetNumBuildingsOfType(string _prefabName) {
        List<GameObject> buildingList = null;
        buildings.TryGetValue(_prefabName, out buildingList);
        if (buildingList != null) {
            return buildingList.Count;
        }
        return 0;
    }

    public int GetNumBuildings() {
        return buildingControllers.Count;
    }

    public override void InitializeValues() {
        Initialize();
        UnlockBuildings();
    }

    /// <summary>
    /// For each type, the save holds its unlock flag, name and count, then cell coordinates and
    /// building data for each instance. The final 0 is read by Load as the number of queued
    /// disaster delays.
    /// </summary>
    public override void Save(BinaryWriter _writer) {
        BuildingController controller = null;
        _writer.Write(disastersActive);
        _writer.Write(buildings.Count);
        int count = 0;
        foreach (KeyValuePair<string,List<GameObject>> kvp in buildings) {
            _writer.Write(buildingUnlockedFlags[count++]);
            _writer.Write(kvp.Key);
            _writer.Write(kvp.Value.Count);
            for (int i = 0; i < kvp.Value.Count; i++) {
                controller = kvp.Value[i].GetComponent<BuildingController>();
                _writer.Write(controller.cellXCoord);
                _writer.Write(controller.cellZCoord);
                controller.SaveData(_writer);
            }
        }
        _writer.Write(0);
    }
    public override void Load(BinaryReader _reader) {
        Initialize();
        disastersActive = _reader.ReadBoolean();
        int numTypes = _reader.ReadInt32();
        // Entries beyond the number of known types are not read.
        if (numTypes > buildings.Count) {
            numTypes = buildings.Count;
        }
        GameObject newBuilding = null;
        SpecialistManager specMgr = FindObjectOfType<SpecialistManager>();
        for (int i = 0; i < numTypes; i++) {
            buildingUnlockedFlags[i] = _reader.ReadBoolean();
            string prefabName = _reader.ReadString();
            int count = _reader.ReadInt32();
            for (int j = 0; j < count; j++) {
                int x = _reader.ReadInt32();
                int z = _reader.ReadInt32();
                // Each building is spawned at the origin from its saved cell, then reads its own
                // data from the same stream, so per-building reads must match SaveData exactly.
                newBuilding = SpawnPrefab(prefabName, x, z, Vector3.zero);
                newBuilding.GetComponent<BuildingController>().LoadData(_reader, specMgr);
            }
        }
        // These run once after all buildings exist, so unlocks, power order and maintenance cover
        // the full restored base.
        UnlockBuildings();
        CalculatePowerGeneratorDistances();
        RecalculateMaintenanceInfluences();
        numTypes = _reader.ReadInt32();
        if (PlayerPrefs.HasKey("try_half_count")) {
            int halfCount = PlayerPrefs.GetInt("try_half_count");
            numTypes -= halfCount;
            Debug.Log(numTypes + " " + halfCount);
            PlayerPrefs.DeleteKey("try_half_count");
        }
        // Each remaining stored delay is queued as seconds for Update to count toward.
        queuedDisasters = new Queue<float>();
        int badDelayCount = 0;
        bool foundBadDelay = false;
        for (int i = 0; i < numTypes; i++) {
            int delay = _reader.ReadInt32();
            if (delay < 60||foundBadDelay || delay >= 20000) {
                badDelayCount++;
                foundBadDelay = true;
            }
            Debug.Log(delay);
            queuedDisasters.Enqueue(delay);
        }
        PlayerPrefs.SetInt("try_half_count", badDelayCount);
    }
    /// <summary>
    /// Reloading the definitions replaces the unlock array, so every building becomes locked again.
    /// </summary>
    public override void Reset() {
        buildings.Clear();
        buildingControllers.Clear();
        LoadBuildingFactoryData();
    }
    /// <summary>
    /// Building work is capped at how long stored power lasts at the offline drain rate. Example:
    /// 100 power with a drain of 2 and decay 0.5 lasts 100 seconds, so a 300-second gap advances
    /// buildings only 100 seconds. With no drain, they get the full gap.
    /// </summary>
    public override void ResolvePassedTime(float _deltaTime) {
        float totalPower = 0f;
        for (int i = 0; i < buildingControllers.Count; i++) {
            totalPower += buildingControllers[i].GetPowerCost();
        }
        totalPower *= gameParams.buildings_offlinePowerDecayMod;
        float intervalTime = totalPower == 0f ? _deltaTime : Mathf.Min(_deltaTime, resourceController.GetCurResourceCount(ResourceType.POWER) / totalPower);

        disasterAccumulator += _deltaTime;
        // Example: 25 seconds left over plus a 300-second gap with a 60-second interval gives 5
        // checks and 25 seconds kept.
        int iterations = Mathf.FloorToInt(disasterAccumulator / gameParams.buildings_timeBetweenDisasterChecks);
        disasterAccumulator -= iterations * gameParams.buildings_timeBetweenDisasterChecks;

        for (int i = 0; i < buildingControllers.Count; i++) {
            buildingControllers[i].ResolvePassedTime(intervalTime);
        }

        for (int i = 0; i < iterations; i++) {
            // Each failed offline check can queue a disaster, up to 5, at about 60 to 70 seconds
            // times its queue position, so they fire in spread-out order after the player returns.
            if (disastersActive && disasterManager.CheckDisasters(DisasterType.BUILDING, buildingControllers.ToArray(), false) && queuedDisasters.Count < 5) {
                queuedDisasters.Enqueue(((60f + UnityEngine.Random.Range(0f, 10f)) * (queuedDisasters.Count+1)));
            }
        }
        elapsedQueuedTime = 0f;

        // Power is drained last, in offline mode, after buildings have used their time.
        CalculatePower(_deltaTime, true);
    }
}
