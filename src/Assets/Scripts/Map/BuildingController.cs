/*
 * Runs one placed building on the map: its build, move, repair and upgrade timers, its repeating
 * resource generation and harvest, its disasters (fire, decompression, custom and the solar dust
 * storm), its specialist slots and the pooled status icons that float over it. SetData supplies
 * the BuildingData tables and is the only place that assigns resourceController and
 * languageManager, so it has to run before generation, harvesting, names or saving. Start finds
 * the other scene managers, and Update swaps icons between sky and ground view and then hands the
 * frame delta to CustomUpdate. ResolvePassedTime spends an offline span across disaster,
 * construction, upgrade and generation in that order. SaveData and LoadData write and read the
 * same fields in the same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.UI;

/// <summary>
/// CompareTo orders buildings by distanceToPower, smallest first, so a sorted list starts with the
/// building nearest to power.
/// </summary>
public class BuildingController : MonoBehaviour, IComparable
{
    /// <summary>
    /// Saved as an int in SaveData, so the order of the members is part of the save format. FIRE
    /// and DECOMPRESSION run on a timer from the game parameters, CUSTOM has no timer and ends at
    /// maintenanceToFix, and STORM is set by CustomUpdate on solar buildings and is driven by
    /// accumulated dust.
    /// </summary>
    public enum BuildingDisasterType
    {
        NONE = 0,
        FIRE,
        DECOMPRESSION,
        STORM,
        CUSTOM,
    }

    /// <summary>
    /// Four slots per array; the same index in each array describes one displayed stat.
    /// </summary>
    [System.Serializable]
    public class DataStatsToDisplay
    {
        public float[] stateCurrent = new float[4];
        public float[] stateNext = new float[4];
        public float[] stateFinal = new float[4];
        public string[] stateName = new string[4];
        public string[] useIconBarName = new string[4];
        public int[] startValue = new int[4];
    }

    /// <summary>
    /// CanUpgrade checks in this order: MAX_LEVEL, then NOT_ENOUGH_RESOURCES_SOFT, NO_POWER,
    /// IS_BROKEN and IN_DISASTER. AttemptUpgrade adds NOT_ENOUGH_RESOURCES_HARD when a premium
    /// spend fails.
    /// </summary>
    public enum CanUpgradeResult
    {
        CAN_UPGRADE = 0,
        NO_POWER,
        IN_DISASTER,
        IS_BROKEN,
        MAX_LEVEL,
        NOT_ENOUGH_RESOURCES_SOFT,
        NOT_ENOUGH_RESOURCES_HARD,
        NOT_ENOUGH_SPACE
    }

    /// <summary>
    /// Per-level tables read by index curLevel. DisplayUpgradeStats also reads curLevel + 1, so
    /// each per-level array needs numUpgradeLevels entries.
    /// </summary>
    private BuildingData data;

    /// <summary>
    /// Degrees per second about the gear's local z axis; the sign sets which way it turns.
    /// </summary>
    public float constructionGearSpeed = -40f;

    /// <summary>
    /// Optional helper that gets OnDataSet, whatever delta is left over in ResolvePassedTime, and
    /// its own Save and Load after this building's fields.
    /// </summary>
    public BuildingDataHandler dataHandler;

    public AnimationCurve resourceGenerationCurve;

    /// <summary>
    /// Anchor cell on the map. Combined with the current level's tile sizes it gives the world
    /// position, and ConfirmMoveMode replaces it.
    /// </summary>
    public int cellXCoord = 0;
    public int cellZCoord = 0;

    public string prefabName;
    /// <summary>
    /// Ground and top sprite sets, one entry per visual stage, both indexed by
    /// activeDisplayObjectIndex. SetSpriteView and SetMaterialColor call members on every entry
    /// without a null check, while UpdateDisplayObject skips null entries.
    /// </summary>
    public GameObject[] displayMeshesGround;
    public GameObject[] displayMeshesTop;
    /// <summary>
    /// Points at either displayMeshesGround or displayMeshesTop; it holds the same array, so a
    /// change through it shows up in that set.
    /// </summary>
    public GameObject[] displayMeshes;
    public Collider myCollider;

    /// <summary>
    /// Spun while constructing or upgrading, and hidden in sky view.
    /// </summary>
    public GameObject constructionGearDisplay;
    public GameObject selectionDisplay;
    public Animator objectSelection;
    public Renderer gridDisplay;
    /// <summary>
    /// CalculateLightColour tints these sprites with one of the four colours below.
    /// </summary>
    public SpriteRenderer[] lightSprites;
    public Color defaultColour;
    public Color disasterColour;
    public Color disabledColour;
    public Color idleColour;
    public GameObject smokeEffect;

    /// <summary>
    /// When false, GetNumSpecialists returns 0 and the bonus stays at 1.
    /// </summary>
    public bool canHaveSpecialists = false;
    /// <summary>
    /// Set from outside this class; only CompareTo reads it here.
    /// </summary>
    public float distanceToPower;

    /// <summary>
    /// Only the names of these prefabs are used, as keys for uiObjectPool.GetObjectOfType.
    /// </summary>
    public GameObject harvestNotificationPrefab;
    public GameObject noPowerNotificationPrefab;
    public GameObject disasterNotificationPrefab;
    public GameObject brokenNotificationPrefab;
    public GameObject upgradePromptPrefab;
    /// <summary>
    /// Component on the current disasterIcon. It is set and cleared together with that icon, and
    /// progress updates are skipped while it is null.
    /// </summary>
    private DisasterNotificationController disasterNotification;
    public ObjectPool uiObjectPool;
    // Particle System to play when the building is finished upgrading
    public GameObject upgradeParticles;

    private ResourceController resourceController;
    private MapController mapController;
    private TutorialController tutorialController;
    private UIController uiController;
    private SpecialistManager specialistManager;
    private GameParameters gameParams;
    private DialogueController dialogueController;
    private RewardsScreenController rewardController;
    private FeedbackPool feedBackEffect;
    private PlayerController playerController;
    private AchievementManager achievementManager;
    private LanguageManager languageManager;
    private DisasterManager disasterManager;
    private DynamicTranslationController buildingMgrTranslator;
    private SnapToMapGrid snapper;

    // Maintenance Buildings that affect this Building
    public List<MaintenanceController> maintenanceInfluences;

    //For in game Resource icon display
    private bool shouldGenerateResources;
    /// <summary>
    /// Seconds of progress in the current generation cycle. In CustomUpdate it grows more slowly
    /// while dust is on a solar panel.
    /// </summary>
    private float elapsedResourceGenerationTime = 0f;
    /// <summary>
    /// Each icon field is null while its icon is not shown. A Show method takes an instance from
    /// the pool once, and the matching Hide returns it and sets the field back to null.
    /// </summary>
    private PooledObject resourceIcon;
    private PooledObject noPowerIcon;
    private PooledObject disasterIcon;
    private PooledObject upgradePromptIcon;
    private PooledObject brokenIcon;
    /// <summary>
    /// World-space offset added to the building position before it is projected to the screen for
    /// every icon.
    /// </summary>
    public Vector3 iconOffset;

    // Specialist members
    private SpecialistController[] activeSpecialists = null;
    /// <summary>
    /// Multiplier on the generation period. CalculateSpecialistBonus sets it to 1 and subtracts
    /// each skill's bonus, so a 0.2 bonus turns a 100 s period into 80 s. It stays 0 until SetData
    /// or LoadData calls CalculateSpecialistBonus.
    /// </summary>
    private float currentSpecialistBonus = 0f;

    // Disaster text
    public string fireStartConvoName;
    public string fireFailConvoName;
    public string fireSucceedConvoName;
    public string decompressStartConvoName;
    public string decompressFailConvoName;
    public string decompressSucceedConvoName;

    /// <summary>
    /// May be null when the scene has no storm, which CustomUpdate checks before use.
    /// </summary>
    private SandstormDisaster sandstorm;

    // Normal Members
    private int curLevel = 0;
    /// <summary>
    /// Payout for the next harvest. It is recomputed as floor(generation amount × happiness bonus)
    /// while generating and is saved.
    /// </summary>
    private int curResources = 0;
    /// <summary>
    /// Visual stage picked by UpdateDisplayObject and reused by SetSpriteView and
    /// GetActiveDisplayObject.
    /// </summary>
    private int activeDisplayObjectIndex = 0;

    private bool isDoneGenerating = false;
    private bool hasPower = false;
    private bool isConstructing = false;
    private bool isUpgrading = false;
    /// <summary>
    /// Records that this building's cap increase is currently added to the resource caps.
    /// ModResourceCap and RemoveResourceCapMod use it so the increase is added or removed at most
    /// once, and it is saved with the building.
    /// </summary>
    private bool hasModdedResourceCap = false;
    private bool isBroken = false;

    // Building Fire/Decompression Reporting.
    private ResourceType resourceGenType;
    /// <summary>
    /// NONE means no disaster. Any other value, STORM included, counts as disaster mode for lights,
    /// power checks and upgrades.
    /// </summary>
    private BuildingDisasterType disasterType;
    /// <summary>
    /// Seconds since the current timed disaster began. It is compared with curDisasterDuration.
    /// </summary>
    private float elapsedDisasterTime = 0f;
    /// <summary>
    /// Total maintenance delivered through AssignMaintenance. It is reset only when SetDisasterType
    /// starts a FIRE, DECOMPRESSION or STORM disaster; starting a CUSTOM disaster does not reset
    /// it.
    /// </summary>
    private int collectedDisasterMaintenance = 0;

    // Holds the duration for the current disaster warning.
    private float curDisasterDuration = 0f;

    /// <summary>
    /// Set from buildTime, moveTime or recoveryTimes[curLevel], depending on whether a build, a
    /// move or a repair started the construction.
    /// </summary>
    private float targetConstructionTime = 0f;
    private float elapsedConstructionTime = 0f;

    private float elapsedUpgradeTime = 0f;
    /// <summary>
    /// Idle time counted while generating with no prompt showing. Past
    /// buildings_timeBeforeUpgradePrompt the upgrade prompt appears. AttemptUpgrade and
    /// PerformUpgrade reset it to 0.
    /// </summary>
    private float elapsedTimeSinceUpgrade = 0f;

    /// <summary>
    /// Dust on a solar panel, kept between 0 and storm_maxSolarPanelDust. Maintenance removes it
    /// one unit per point, and it slows generation in CustomUpdate.
    /// </summary>
    private float accumulatedDust = 0f;

    /// <summary>
    /// Maintenance needed to end a CUSTOM disaster, set through SetMaintenanceToFix.
    /// </summary>
    private int maintenanceToFix = 0;

    public Material buildingInProgressMaterial;
    /// <summary>
    /// SetMaterialColor takes only the alpha of this colour.
    /// </summary>
    public Color inConstructionColour;

    // Used to stop the base manager from being able to affect buildings while events are active.
    public bool isBuildingFrozen = false;

    // To set whether the building should be sprite or model based.
    private bool isInGroundView = true;


    // Command Center Members
    MaintenanceController maintenance;
    /// <summary>
    /// Both are GetComponent results and are null on buildings without those components.
    /// </summary>
    RoverGarageController garage;

    public DataStatsToDisplay dataStatsToDisplay;

    /// <summary>
    /// numUpgradeLevels / 3, set in SetData. It sets how many levels pass between visual stages and
    /// between specialist slots.
    /// </summary>
    [HideInInspector]
    public int levelMod;

    /// <summary>
    /// Caches the scene managers used by later calls. displayMeshes starts on the ground set,
    /// matching isInGroundView starting as true.
    /// </summary>
    public void Start()
    {
        sandstorm = FindObjectOfType<SandstormDisaster>();
        mapController = FindObjectOfType<MapController>();
        snapper = GetComponent<SnapToMapGrid>();
        tutorialController = FindObjectOfType<TutorialController>();
        uiController = FindObjectOfType<UIController>();
        specialistManager = FindObjectOfType<SpecialistManager>();
        // LoadData fetches gameParams again, because it may run before Start.
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();
        dialogueController = FindObjectOfType<DialogueController>();
        playerController = FindObjectOfType<PlayerController>();
        feedBackEffect = FindObjectOfType<FeedbackPool>();
        displayMeshes = displayMeshesGround;

        maintenance = GetComponent<MaintenanceController>();
        garage = GetComponent<RoverGarageController>();
        rewardController = FindObjectOfType<RewardsScreenController>();
        achievementManager = FindObjectOfType<AchievementManager>();
        disasterManager = FindObjectOfType<DisasterManager>();

        buildingMgrTranslator = FindObjectOfType<BuildingManager>().GetComponent<DynamicTranslationController>();
    }

    /// <summary>
    /// isInGroundView makes each branch run only on the frame the view changes, instead of toggling
    /// icons every frame.
    /// </summary>
    public void Update()
    {
        //Change all UI based item to the sky view.
        if (playerController.IsInSkyView() && isInGroundView)
        {
            isInGroundView = false;
            if (resourceIcon != null)
            {
                resourceIcon.gameObject.SetActive(false);
            }
            if (noPowerIcon != null)
            {
                noPowerIcon.gameObject.SetActive(false);
            }
            if (upgradePromptIcon != null)
            {
                upgradePromptIcon.gameObject.SetActive(false);
            }
            if (disasterIcon != null)
            {
                disasterIcon.gameObject.SetActive(false);
            }
            if (brokenIcon != null)
            {
                brokenIcon.gameObject.SetActive(false);
            }

            // The gear is hidden in sky view whatever the building is doing. Returning to ground
            // view turns it back on only while constructing or upgrading.
            constructionGearDisplay.SetActive(false);
        }
            //Swap back to ground view.
        else if (playerController.IsInSkyView() == false && isInGroundView == false)
        {
            isInGroundView = true;
            if (resourceIcon != null)
            {
                resourceIcon.gameObject.SetActive(true);
            }
            if (noPowerIcon != null)
            {
                noPowerIcon.gameObject.SetActive(true);
            }
            if (upgradePromptIcon != null)
            {
                upgradePromptIcon.gameObject.SetActive(true);
            }
            if (disasterIcon != null)
            {
                disasterIcon.gameObject.SetActive(true);
            }
            if (brokenIcon != null)
            {
                brokenIcon.gameObject.SetActive(true);
            }
            //Turn the construction gear display on if its constructing or upgrading.
            if (isConstructing || isUpgrading)
            {
                constructionGearDisplay.SetActive(true);
            }
        }



        // Icon following, timers and generation all run from CustomUpdate with the real frame
        // delta.
        CustomUpdate(Time.deltaTime);
    }

    /// <summary>
    /// Looks up the component again before enabling it. It runs after construction, after each
    /// upgrade and after loading a building that is not under construction.
    /// </summary>
    public void ActivateMaintenance()
    {
        maintenance = GetComponent<MaintenanceController>();
        if (maintenance != null)
        {
            maintenance.enabled = true;
        }
    }

    /// <summary>
    /// Applies a block of elapsed time in one call. Each stage takes only what it needs and passes
    /// the rest on: with 100 s passed and 30 s of construction left, construction finishes on 30 s
    /// and the remaining 70 s go to upgrade, specialists and generation. Broken buildings and a
    /// running tutorial take no time.
    /// </summary>
    public void ResolvePassedTime(float _deltaTime)
    {
        if (isBroken || tutorialController.IsRunning())
        {
            return;
        }

        if (IsInDisasterMode())
        {
            // A negative duration marks the untimed CUSTOM disaster, and STORM has no timer, so
            // only FIRE and DECOMPRESSION count down here.
            if (curDisasterDuration >= 0f && disasterType != BuildingDisasterType.STORM)
            {
                //Resolve active fire time.
                float amountLeft = curDisasterDuration - elapsedDisasterTime;
                float amountToCountDown = Mathf.Min(amountLeft, _deltaTime);
                elapsedDisasterTime += amountToCountDown;

                _deltaTime -= amountToCountDown;
                //Fire goes out, shit gets fucked up.
                if (elapsedDisasterTime >= curDisasterDuration)
                {
                    // A disaster that runs out breaks the building, and the rest of the delta is
                    // dropped.
                    OnDisasterFailed();
                    return;
                }
            }
        }

        if (isConstructing)
        {
            //Resolve remaining contruction time.
            float amountLeft = targetConstructionTime - elapsedConstructionTime;
            float amountToCountDown = Mathf.Min(amountLeft, _deltaTime);
            elapsedConstructionTime += amountToCountDown;

            _deltaTime -= amountToCountDown;
            if (elapsedConstructionTime >= targetConstructionTime)
            {
                // No particles when construction finishes off screen.
                FinishConstruction(false);
            }
        }

        if (isUpgrading)
        {
            //Resolve remaining upgrading time.
            float amountLeft = data.upgradeTimes[curLevel] - elapsedUpgradeTime;
            float amountToCountDown = Mathf.Min(amountLeft, _deltaTime);
            elapsedUpgradeTime += amountToCountDown;

            _deltaTime -= amountToCountDown;
            if (elapsedUpgradeTime >= data.upgradeTimes[curLevel])
            {
                PerformUpgrade(false);
            }
        }

        if (shouldGenerateResources)
        {
            // Each specialist gets the delta left after construction and upgrade, before
            // generation consumes its share. activeSpecialists is allocated in SetData and
            // LoadData.
            for (int i = 0; i < activeSpecialists.Length; i++)
            {
                if (activeSpecialists[i] != null)
                {
                    activeSpecialists[i].CustomUpdate(_deltaTime);
                }
            }
        }

        // Fills at most one cycle: with a 60 s period, 50 s elapsed and 30 s passed, it adds 10 s,
        // reaches 1.0, flags completion and leaves 20 s for the data handler. Unlike CustomUpdate,
        // this path does not check power and ignores dust and the specialist bonus.
        if (shouldGenerateResources && !isDoneGenerating)
        {
            //Generate resource if needed.
            float amountLeft = data.resourceGenPeriods[curLevel] - elapsedResourceGenerationTime;
            float amountToCountDown = Mathf.Min(amountLeft, _deltaTime);
            elapsedResourceGenerationTime += amountToCountDown;

            _deltaTime -= amountToCountDown;

            SetResourceGenProgress(elapsedResourceGenerationTime / data.resourceGenPeriods[curLevel]);
        }

        // data handler
        if (dataHandler != null)
        {
            // The handler gets only the time the stages above did not use.
            dataHandler.ResolvePassedTime(_deltaTime);
        }
    }

    /// <summary>
    /// Null entries in lightSprites are skipped.
    /// </summary>
    private void SetLightColours(Color _color)
    {
        for (int i = 0; i < lightSprites.Length; i++)
        {
            if (lightSprites[i] != null)
            {
                lightSprites[i].color = _color;
            }
        }
    }

    /// <summary>
    /// Priority from highest: broken or unpowered, then any disaster including STORM, then
    /// construction or upgrade, then normal.
    /// </summary>
    private void CalculateLightColour()
    {
        if (isBroken || !hasPower)
        {
            SetLightColours(disabledColour);
        }
        else if (IsInDisasterMode())
        {
            SetLightColours(disasterColour);
        }
        else if (isUpgrading || isConstructing)
        {
            SetLightColours(idleColour);
        }
        else
        {
            SetLightColours(defaultColour);
        }
    }

    /// <summary>
    /// Only visually process current Building, for performance
    /// </summary>
    public void CustomUpdate(float _deltaTime)
    {
        // Each shown icon follows the building on screen. The building position plus iconOffset is
        // projected with the main camera and then moved down by the camera's orthographic size in
        // screen units. The Show methods place icons with the same formula.
        if (resourceIcon != null)
        {
            (resourceIcon.GetComponent<RectTransform>()).transform.position =
                RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
                new Vector2(0f, -Camera.main.orthographicSize);
        }

        if (disasterIcon != null)
        {
            (disasterIcon.GetComponent<RectTransform>()).transform.position =
                RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
                new Vector2(0f, -Camera.main.orthographicSize);
        }

        if (noPowerIcon != null)
        {
            (noPowerIcon.GetComponent<RectTransform>()).transform.position =
                RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
                new Vector2(0f, -Camera.main.orthographicSize);
        }

        if (upgradePromptIcon != null)
        {
            (upgradePromptIcon.GetComponent<RectTransform>()).transform.position =
                RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
                new Vector2(0f, -Camera.main.orthographicSize);
        }

        if (brokenIcon != null)
        {
            (brokenIcon.GetComponent<RectTransform>()).transform.position =
                RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
                new Vector2(0f, -Camera.main.orthographicSize);
        }

        //We are in a sand storm, this building is a solar panel, and we aren't broken.
        if (sandstorm != null && sandstorm.IsHappening() && prefabName.Contains("Solar") && isBroken == false)
        {
            // Dust builds up on any unbroken building whose prefab name contains "Solar" for as
            // long as the storm lasts, and is held at the configured maximum.
            accumulatedDust += _deltaTime * gameParams.storm_solarPanelDustPerSecond;
            if (accumulatedDust > gameParams.storm_maxSolarPanelDust)
            {
                accumulatedDust = gameParams.storm_maxSolarPanelDust;
            }

            // The first storm frame creates the icon and sets STORM. A building already in another
            // disaster keeps that type.
            if (disasterIcon == null)
            {
                ShowDisasterIcon();
            }

            if (disasterType == BuildingDisasterType.NONE)
            {
                SetDisasterType(BuildingDisasterType.STORM);
            }

            // Storm progress is the dust fraction: 30 dust of a 120 maximum shows 0.25. Failure is
            // checked only while a notification exists.
            if (disasterNotification != null)
            {
                //PROGRESS!
                float progress = accumulatedDust / gameParams.storm_maxSolarPanelDust;
                disasterNotification.SetProgress(progress);

                if (progress >= 1f)
                {
                    // Reset dust back to 0 before failing, so that the maintenance isn't applied to the next failure.
                    accumulatedDust = 0f;
                    // A full panel ends like a lost disaster: the building breaks and loses its
                    // cap increase and its specialists.
                    OnDisasterFailed();
                }
            }
        }

        // Ok if broken just idle.
        if (isBroken)
        {

        }
        else if (isConstructing && hasPower && tutorialController.IsRunning() == false)
        {
            // The chain is exclusive: on a frame where the building is broken, constructing, in a
            // timed disaster or upgrading, generation does not advance. Construction needs power
            // and pauses while the tutorial runs.
            elapsedConstructionTime += _deltaTime;
            if (constructionGearDisplay.activeInHierarchy == false && playerController.IsInSkyView() == false)
            {
                constructionGearDisplay.SetActive(true);
            }
            // The gear turns with Time.deltaTime, not the passed-in delta.
            constructionGearDisplay.transform.Rotate(new Vector3(0f, 0f, constructionGearSpeed) * Time.deltaTime);
            if (elapsedConstructionTime >= targetConstructionTime)
            {
                FinishConstruction();
            }
        }
        else if (disasterType != BuildingDisasterType.NONE && disasterType != BuildingDisasterType.STORM)
        {
            //Wait for fire to be out or die.
            elapsedDisasterTime += _deltaTime;

            // Reads disasterNotification directly; SetDisasterType and LoadData create the icon
            // before this branch can run for a FIRE, DECOMPRESSION or CUSTOM disaster.
            UpdateDisasterTimeLabel(disasterNotification.timeLabel);
            // CUSTOM sets the duration to -1, so it never runs out here and ends only through
            // maintenance.
            if (curDisasterDuration >= 0f)
            {
                if (elapsedDisasterTime >= curDisasterDuration)
                {
                    //FIRE OUT!
                    OnDisasterFailed();
                }
            }
        }
        else if (isUpgrading && hasPower)
        {
            // Upgrading needs power and no timed or custom disaster, since that branch comes
            // first.
            elapsedUpgradeTime += _deltaTime;
            if (constructionGearDisplay.activeInHierarchy == false && playerController.IsInSkyView() == false)
            {
                constructionGearDisplay.SetActive(true);
            }
            constructionGearDisplay.transform.Rotate(new Vector3(0f, 0f, constructionGearSpeed) * Time.deltaTime);
            if (elapsedUpgradeTime >= data.upgradeTimes[curLevel])
            {
                PerformUpgrade();
            }
        }
        else if (tutorialController.ShouldBuildingsRun())
        {
            // Power and maintenance generators run without grid power; every other building needs
            // it.
            if (hasPower || resourceGenType == ResourceType.POWER || resourceGenType == ResourceType.MAINTENANCE)
            {
                if (shouldGenerateResources && !isDoneGenerating)
                {
                    // Progress per second is clamp(1 - dust/max × reduction, 0, 1). With 60 of 120
                    // dust and a reduction of 0.5 that is 0.75 s per second. A configured maximum
                    // of 0 is replaced by 1.
                    elapsedResourceGenerationTime += _deltaTime * Mathf.Clamp(1f - (accumulatedDust / (gameParams.storm_maxSolarPanelDust == 0? 1: gameParams.storm_maxSolarPanelDust ) )* gameParams.storm_maxSolarPowerOutputReduction, 0, 1);
                    // The period is scaled by the specialist bonus: a 100 s period with a bonus of
                    // 0.8 completes after 80 s of progress.
                    float currentPercentFinished = elapsedResourceGenerationTime / (data.resourceGenPeriods[curLevel] * currentSpecialistBonus);

                    // Completion is clamped, flagged once and shown with the collection icon;
                    // while isDoneGenerating is true this block no longer runs.
                    if (currentPercentFinished >= 1f)
                    {
                        currentPercentFinished = 1f;
                        isDoneGenerating = true;
                        ShowCollectionIcon();
                    }

                    // Recomputed every frame so changes in happiness apply until harvest: 10 ×
                    // 1.25 floors to 12.
                    curResources = Mathf.FloorToInt(data.resourceGenAmounts[curLevel] * resourceController.GetHappinessBonus());
                }

                // The prompt timer runs only while no prompt exists. Once past the threshold,
                // ShowUpgradePrompt is retried each frame until other icons stop blocking it.
                if (upgradePromptIcon == null)
                {
                    elapsedTimeSinceUpgrade += _deltaTime;
                    if (elapsedTimeSinceUpgrade > gameParams.buildings_timeBeforeUpgradePrompt)
                    {
                        ShowUpgradePrompt();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a lost disaster into a broken building. It tells the disaster manager the disaster has
    /// ended, hides the icon, removes all specialists, plays the failure dialogue, clears the
    /// disaster, ends maintenance influence, removes the cap increase and shows the broken icon.
    /// </summary>
    void OnDisasterFailed()
    {
        // A storm was never started through the disaster manager here, so it is not reported as
        // ended.
        if (disasterType != BuildingDisasterType.STORM)
            disasterManager.OnDisasterEnded();
        HideDisasterIcon();

        // Each specialist is taken off through the manager and its slot cleared, so a repaired
        // building starts with empty slots.
        for (int i = 0; i < activeSpecialists.Length; i++)
        {
            if (activeSpecialists[i] != null)
            {
                specialistManager.RemoveSpecialist(activeSpecialists[i]);
                activeSpecialists[i] = null;
            }
        }

        // Stays empty for STORM and CUSTOM, which play no dialogue.
        string tempAnalyticsName = string.Empty;

        //We have failed the current fire, or get sucked into space.
        if (disasterType == BuildingDisasterType.FIRE)
        {
            smokeEffect.SetActive(false);
            dialogueController.ShowConversation(fireFailConvoName, null);
            tempAnalyticsName = "Fire";


        }
        else if (disasterType == BuildingDisasterType.DECOMPRESSION)
        {
            dialogueController.ShowConversation(decompressFailConvoName, null);
            tempAnalyticsName = "Decompression";
        }

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Disaster")
                .SetEventAction("failed")
                .SetEventLabel(tempAnalyticsName));
        }

        // The type is cleared before the second hide, so icons that the hides restore are checked
        // against a building with no disaster. ShowBrokenIcon then removes them again.
        disasterType = BuildingDisasterType.NONE;
        HideDisasterIcon();

        //End current maintenance building influence.
        for (int i = 0; i < maintenanceInfluences.Count; i++)
        {
            maintenanceInfluences[i].DeactivateInfluence();
        }

        //End playing this building.
        isBroken = true;

        //Don't give out rewards for this building.
        RemoveResourceCapMod();

        ShowBrokenIcon();

        CalculateLightColour();
    }

    /// <summary>
    /// Based on the cached component lookup.
    /// </summary>
    public bool IsMaintenanceBuilding()
    {
        return maintenance != null;
    }

    public float GetConstructionProgress()
    {
        // A fraction of the target time; FinishConstruction runs at 1 or more.
        return elapsedConstructionTime / targetConstructionTime;
    }

    public float GetUpgradeProgress()
    {
        // Uses the current level's time, before PerformUpgrade increments the level.
        return elapsedUpgradeTime / data.upgradeTimes[curLevel];
    }

    public float GetRemainingUpgradeTime()
    {
        return data.upgradeTimes[curLevel] - elapsedUpgradeTime;
    }

    public float GetResourceGenProgress()
    {
        // Uses the bonus-scaled period like CustomUpdate, while GetGenerationSecondsRemaining uses
        // the raw period.
        return elapsedResourceGenerationTime / (data.resourceGenPeriods[curLevel] * currentSpecialistBonus);
    }

    public bool IsBroken()
    {
        return isBroken;
    }

    /// <summary>
    /// Buildings that generate nothing ignore this. Otherwise the fraction is applied to the raw
    /// period: 0.5 of a 60 s period sets 30 s, and 1 or more marks the cycle complete and shows the
    /// collection icon.
    /// </summary>
    public void SetResourceGenProgress(float _percent)
    {
        if (resourceGenType != ResourceType.NONE)
        {
            elapsedResourceGenerationTime = _percent * data.resourceGenPeriods[curLevel];
            isDoneGenerating = _percent >= 1f;
            curResources = Mathf.FloorToInt(data.resourceGenAmounts[curLevel] * resourceController.GetHappinessBonus());
            if (isDoneGenerating)
            {
                ShowCollectionIcon();
            }
        }
    }

    /// <summary>
    /// Pays out curResources and restarts the cycle, but only with power (or as a power or
    /// maintenance generator), when not broken, and with no disaster other than STORM.
    /// </summary>
    public void HarvestResources()
    {
        if (hasPower || resourceGenType == ResourceType.POWER || resourceGenType == ResourceType.MAINTENANCE)
        {
            if (isBroken == false)
            {
                if (disasterType == BuildingDisasterType.NONE || disasterType == BuildingDisasterType.STORM)
                {
                    if (resourceGenType == ResourceType.MAINTENANCE)
                    {
                        if (isInGroundView)
                        {
                            // The feedback animation plays only in ground view; the resources are
                            // applied in either view.
                            feedBackEffect.CollectResource(gameObject, resourceGenType, curResources, maintenance.GetBuildings());
                        }
                        // Maintenance buildings pass their output to the buildings they serve
                        // instead of to the stockpile.
                        maintenance.DistributeMaintenance(curResources);

                    }
                    else
                    {
                        resourceController.ModResource(resourceGenType, curResources, true);
                        // The mission manager is looked up on each harvest.
                        FindObjectOfType<MissionManager>().OnResourcesGathered(resourceGenType, curResources);
                        if (isInGroundView)
                        {
                            feedBackEffect.CollectResource(gameObject, resourceGenType, curResources, null);
                        }
                    }
                    // The flag is cleared first, so the icon hide below may bring back the upgrade
                    // prompt.
                    isDoneGenerating = false;
                    HideCollectionIcon();
                    elapsedResourceGenerationTime = 0f;
                }
            }
        }
    }

    public BuildingDisasterType GetDisasterType()
    {
        return disasterType;
    }

    /// <summary>
    /// Maintenance from service buildings is applied in three ways. On a solar panel in a storm it
    /// scrubs dust, one unit per point. A CUSTOM disaster ends once the total reaches
    /// maintenanceToFix. FIRE and DECOMPRESSION end once the total reaches their configured target,
    /// which also gives a reward.
    /// </summary>
    public void AssignMaintenance(int _amount)
    {
        collectedDisasterMaintenance += _amount;

        if (prefabName.Contains("Solar"))
        {
            if (disasterType == BuildingDisasterType.STORM)
            {
                // Dust 50 with 20 maintenance leaves 30. The storm ends only when dust reaches
                // exactly 0, after clamping.
                accumulatedDust -= _amount;

                if (accumulatedDust < 0f)
                {
                    accumulatedDust = 0f;
                }

                if (disasterNotification != null)
                {
                    disasterNotification.SetProgress(accumulatedDust / gameParams.storm_maxSolarPanelDust);
                }

                if (accumulatedDust == 0f)
                {
                    // Clearing the storm to NONE here means neither later branch runs on this
                    // call.
                    disasterType = BuildingDisasterType.NONE;
                    HideDisasterIcon();

                    //End current maintenance building influence.
                    for (int i = 0; i < maintenanceInfluences.Count; i++)
                    {
                        maintenanceInfluences[i].DeactivateInfluence();
                    }

                    CalculateLightColour();
                }
            }
        }

        // A CUSTOM success gives no dialogue or reward and is not reported to the disaster
        // manager. Progress is the delivered share: 15 of 40 shows 0.375.
        if (disasterType == BuildingDisasterType.CUSTOM)
        {
            if (collectedDisasterMaintenance >= maintenanceToFix)
            {
                disasterType = BuildingDisasterType.NONE;
                HideDisasterIcon();

                for (int i = 0; i < maintenanceInfluences.Count; i++)
                {
                    maintenanceInfluences[i].DeactivateInfluence();
                }

                CalculateLightColour();
            }

            else
            {
                if (disasterNotification != null)
                {
                    disasterNotification.SetProgress((float)collectedDisasterMaintenance / (float)maintenanceToFix);
                }
            }
        }

        else if (disasterType != BuildingDisasterType.NONE && disasterType != BuildingDisasterType.STORM)
        {
            // Only FIRE and DECOMPRESSION reach this branch, so one of the two targets is always
            // chosen.
            int maintenanceTargetForPrevent = 0;
            if (disasterType == BuildingDisasterType.FIRE)
            {
                maintenanceTargetForPrevent = gameParams.fire_maintenanceToFix;
            }
            else if (disasterType == BuildingDisasterType.DECOMPRESSION)
            {
                maintenanceTargetForPrevent = gameParams.decompression_maintenanceToFix;
            }

            // Fire target 50 with 30 collected shows 0.6. Reaching the target ends the disaster
            // without breaking the building or removing specialists.
            if (collectedDisasterMaintenance >= maintenanceTargetForPrevent)
            {
                string tempAnalyticsName = string.Empty;

                //We Won! We stopped the fire!
                if (disasterType == BuildingDisasterType.FIRE)
                {
                    smokeEffect.SetActive(false);
                    dialogueController.ShowConversation(fireSucceedConvoName, null);
                    rewardController.ShowReward("Success!", "You put out the fire!",
                        gameParams.fire_metalReward, gameParams.fire_silicaReward, gameParams.fire_happinessReward);
                    tempAnalyticsName = "Fire";
                }

                //We Won! We got away before being sucked into space!
                else if (disasterType == BuildingDisasterType.DECOMPRESSION)
                {
                    dialogueController.ShowConversation(decompressSucceedConvoName, null);
                    rewardController.ShowReward("Success!", "You survived the decompression!",
                        gameParams.decompression_metalReward, gameParams.decompression_silicaReward, gameParams.decompression_happinessReward);
                    tempAnalyticsName = "Decompression";

                }

                // End the disaster
                disasterManager.OnDisasterEnded();

                if (GoogleAnalyticsV4.instance != null)
                {
                    GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                        .SetEventCategory("Disaster")
                        .SetEventAction("Succeeded")
                        .SetEventLabel(tempAnalyticsName));
                }


                disasterType = BuildingDisasterType.NONE;
                HideDisasterIcon();

                //End current maintenance building influence.
                for (int i = 0; i < maintenanceInfluences.Count; i++)
                {
                    maintenanceInfluences[i].DeactivateInfluence();
                }

                CalculateLightColour();
            }
            else
            {
                if (disasterNotification != null)
                {
                    disasterNotification.SetProgress((float)collectedDisasterMaintenance / (float)maintenanceTargetForPrevent);
                }
            }
        }
    }

    /// <summary>
    /// Adds the current level's increase to the cap of the configured type. A metal cap raises the
    /// silica cap by the same amount, and the flag stops it being added twice.
    /// </summary>
    public void ModResourceCap()
    {
        if (hasModdedResourceCap == false)
        {
            resourceController.ModResourceCap((ResourceType)data.resourceCapType, data.resourceCapIncreases[curLevel]);
            if (data.resourceCapType == (int)ResourceType.METAL)
            {
                resourceController.ModResourceCap(ResourceType.SILICA, data.resourceCapIncreases[curLevel]);
            }
            hasModdedResourceCap = true;
        }
    }

    /// <summary>
    /// Subtracts the increase for the current level, so it mirrors ModResourceCap only while
    /// curLevel is unchanged. PerformUpgrade moves the cap from the old level's increase to the new
    /// one directly.
    /// </summary>
    public void RemoveResourceCapMod()
    {
        if (hasModdedResourceCap == true)
        {
            resourceController.ModResourceCap((ResourceType)data.resourceCapType, -data.resourceCapIncreases[curLevel]);
            if (data.resourceCapType == (int)ResourceType.METAL)
            {
                resourceController.ModResourceCap(ResourceType.SILICA, -data.resourceCapIncreases[curLevel]);
            }
            hasModdedResourceCap = false;
        }
    }

    /// <summary>
    /// UpdateDisplayObject hides every mesh while isConstructing is set. SetSpriteView then
    /// switches to the ground set and shows the current stage again, with the construction alpha
    /// applied.
    /// </summary>
    public void BeginConstructing()
    {
        isConstructing = true;

        SetMaterialColor(inConstructionColour);
        UpdateDisplayObject();
        SetSpriteView(true);

        constructionGearDisplay.SetActive(true);
        targetConstructionTime = data.buildTime;
        elapsedConstructionTime = 0f;


    }

    /// <summary>
    /// A move rebuilds the building over moveTime. Its cap increase is taken away until
    /// FinishConstruction adds it back.
    /// </summary>
    public void BeginMoveConstructing()
    {
        isConstructing = true;

        SetMaterialColor(inConstructionColour);
        UpdateDisplayObject();
        SetSpriteView(true);

        constructionGearDisplay.SetActive(true);
        targetConstructionTime = data.moveTime;
        elapsedConstructionTime = 0f;

        RemoveResourceCapMod();
    }

    /// <summary>
    /// Repair is a construction run over recoveryTimes[curLevel]. Hiding the broken icon first may
    /// bring back the no-power, collection or upgrade icons.
    /// </summary>
    public void Fix()
    {
        if (isBroken)
        {
            HideBrokenIcon();

            isBroken = false;

            CalculateLightColour();

            isConstructing = true;

            SetMaterialColor(inConstructionColour);
            UpdateDisplayObject();
            SetSpriteView(true);

            constructionGearDisplay.SetActive(true);
            targetConstructionTime = data.recoveryTimes[curLevel];
            elapsedConstructionTime = 0f;
        }
    }

    /// <summary>
    /// _force completes it even when no construction is running. The cap increase is added back,
    /// broken is cleared, the alpha is restored, maintenance is enabled and the influences of
    /// maintenance buildings are recalculated.
    /// </summary>
    public void FinishConstruction(bool _playParticles = true, bool _force = false)
    {
        if (isConstructing || _force)
        {
            if (garage != null)
            {
                garage.OnUpgrade();
            }

            ModResourceCap();

            isConstructing = false;
            isBroken = false;

            // Only the alpha is used, so white just restores full opacity.
            SetMaterialColor(Color.white);

            if (_playParticles)
            {
                ActivateParticles();
            }

            UpdateDisplayObject();

            ActivateMaintenance();

            constructionGearDisplay.SetActive(false);

            FindObjectOfType<BuildingManager>().RecalculateMaintenanceInfluences();

            // An upgrade that was queued during construction keeps the construction look and the
            // gear.
            if (isUpgrading)
            {
                SetMaterialColor(inConstructionColour);
                UpdateDisplayObject();
                constructionGearDisplay.SetActive(true);
            }

            CalculateLightColour();

            FindObjectOfType<BuildingViewController>().Refresh();
        }
    }

    /// <summary>
    /// True only for a finished cycle that could actually be harvested, using the same power and
    /// disaster rules as HarvestResources.
    /// </summary>
    public bool IsDoneGenerating()
    {
        return ((isDoneGenerating && (hasPower || resourceGenType == ResourceType.POWER || resourceGenType == ResourceType.MAINTENANCE)) && (disasterType == BuildingDisasterType.NONE || disasterType == BuildingDisasterType.STORM));
    }

    public bool IsConstructing()
    {
        return isConstructing;
    }

    public bool IsUpgrading()
    {
        return isUpgrading;
    }

    /// <summary>
    /// Base cost plus every upgrade already paid for: base 100 with upgrade costs 50 and 80 gives
    /// 230 at level 2.
    /// </summary>
    public int GetCurrentMetalCost()
    {
        int ret = data.metalCost;
        for (int i = 0; i < curLevel; i++)
        {
            ret += data.metalUpgradeCosts[i];
        }
        return ret;
    }

    public int GetCurrentSilicaCost()
    {
        int ret = data.silicaCost;
        for (int i = 0; i < curLevel; i++)
        {
            ret += data.silicaUpgradeCosts[i];
        }
        return ret;
    }

    public int GetCurrentResourceAmount()
    {
        return curResources;
    }

    public int GetResourceGenAmount()
    {
        return data.resourceGenAmounts[curLevel];
    }

    public void UpdateConstructionTimeLabel(Text _timeLabel)
    {
        _timeLabel.text = Utility.SecondsToTimeString(targetConstructionTime - elapsedConstructionTime, true);
    }

    public void UpdateUpgradeTimeLabel(Text _timeLabel)
    {
        _timeLabel.text = Utility.SecondsToTimeString(data.upgradeTimes[curLevel] - elapsedUpgradeTime, true);
    }

    /// <summary>
    /// Counts down from curDisasterDuration. A CUSTOM disaster's -1 duration would give a negative
    /// value, and ShowDisasterIcon hides this label for CUSTOM and STORM.
    /// </summary>
    public void UpdateDisasterTimeLabel(Text _timeLabel)
    {
        _timeLabel.text = Utility.SecondsToTimeString(curDisasterDuration - elapsedDisasterTime, false);
    }

    public float GetDisasterPreventionProgress()
    {
        // The target depends on the type. Any type other than FIRE or CUSTOM, including NONE and
        // STORM, divides by the decompression target.
        return (float)collectedDisasterMaintenance / (float)(disasterType == BuildingDisasterType.FIRE ? gameParams.fire_maintenanceToFix : disasterType == BuildingDisasterType.CUSTOM ? maintenanceToFix : gameParams.decompression_maintenanceToFix);
    }

    /// <summary>
    /// Starts from 1 and subtracts each active skill's bonus at that skill's level: bonuses of 0.1
    /// and 0.15 give 0.75, meaning 75% of the base period.
    /// </summary>
    private void CalculateSpecialistBonus()
    {
        currentSpecialistBonus = 1f;

        if (canHaveSpecialists)
        {
            for (int i = 0; i < activeSpecialists.Length; i++)
            {
                if (activeSpecialists[i] != null && activeSpecialists[i].GetActiveSkill() != null)
                {
                    currentSpecialistBonus -= activeSpecialists[i].GetActiveSkill().data.bonuses[activeSpecialists[i].GetActiveSkill().curLevel];
                }
            }
        }
    }

    /// <summary>
    /// Use the raw value so that it can be added to other percentages.
    /// </summary>
    public float GetRawSpecialistBonus()
    {
        // With a stored multiplier of 0.75 this returns 0.25.
        return (1f - currentSpecialistBonus);
    }

    /// <summary>
    /// Use this value for the inverse percent, 1+ %bonus, using the raw number will result in negative production.
    /// </summary>
    public float GetSpecialistBonus()
    {
        // With a stored multiplier of 0.75 this returns 1.25.
        return (1f + (1f - currentSpecialistBonus));
    }

    public void SetMaintenanceToFix(int _maintenance)
    {
        maintenanceToFix = _maintenance;
    }

    /// <summary>
    /// Any move in progress is cancelled first, so the building returns to its registered cell.
    /// CUSTOM starts untimed with no dialogue or analytics. The other types reset the timer and the
    /// maintenance total, activate influences and show the icon. Setting NONE only recolours the
    /// lights; it does not hide the icon or end influences.
    /// </summary>
    public void SetDisasterType(BuildingDisasterType _type)
    {
        disasterType = _type;

        if (IsInMoveMode())
        {
            CancelMoveMode();
        }

        if (disasterType == BuildingDisasterType.CUSTOM)
        {
            elapsedDisasterTime = 0f;
            curDisasterDuration = -1f;
            //Activate maintenance buildings for fire influence.
            for (int i = 0; i < maintenanceInfluences.Count; i++)
            {
                maintenanceInfluences[i].ActivateInfluence();
            }

            ShowDisasterIcon();
        }
        else if (disasterType != BuildingDisasterType.NONE)
        {
            string tempAnalyticsName = string.Empty;

            //We have a new fire, inform the player.
            if (disasterType == BuildingDisasterType.FIRE)
            {
                smokeEffect.SetActive(true);
                dialogueController.ShowConversation(fireStartConvoName, null);
                tempAnalyticsName = "Fire";
                // The warning durations come from parameters and are looked up again by LoadData,
                // so only the elapsed time is saved.
                curDisasterDuration = gameParams.fire_warningDuration;

            }
            //We have a new decompression, inform the player.
            else if (disasterType == BuildingDisasterType.DECOMPRESSION)
            {
                dialogueController.ShowConversation(decompressStartConvoName, null);
                tempAnalyticsName = "Decompression";
                curDisasterDuration = gameParams.decompression_warningDuration;
            }

            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("Disaster")
                    .SetEventAction("Began")
                    .SetEventLabel(tempAnalyticsName));
            }

            elapsedDisasterTime = 0f;
            collectedDisasterMaintenance = 0;

            //Activate maintenance buildings for fire influence.
            for (int i = 0; i < maintenanceInfluences.Count; i++)
            {
                maintenanceInfluences[i].ActivateInfluence();
            }

            ShowDisasterIcon();
        }

        CalculateLightColour();
    }

    public void ShowBrokenIcon()
    {
        // The hides run in this order because a Hide can restore lower icons: hiding the disaster
        // icon may show no-power, that hide may show collection and the prompt, and each later
        // hide removes what the earlier one brought back.
        HideDisasterIcon();
        HideNoPowerIcon();
        HideCollectionIcon();
        HideUpgradePrompt();
        if (brokenIcon == null)
        {
            brokenIcon = uiObjectPool.GetObjectOfType(brokenNotificationPrefab.name).GetComponent<PooledObject>();
        }

        (brokenIcon.GetComponent<RectTransform>()).transform.position =
            RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
            new Vector2(0f, -Camera.main.orthographicSize);

        // The icon is kept but made inactive in sky view, and Update turns it back on.
        if (isInGroundView == false)
        {
            brokenIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With _checkOthers, whichever icons still apply are restored: the prompt if it is due, and
    /// then either no-power or, with power, collection.
    /// </summary>
    public void HideBrokenIcon(bool _checkOthers = true)
    {
        if (brokenIcon != null)
        {
            brokenIcon.ReturnToPool();
            brokenIcon = null;
        }
        if (_checkOthers)
        {
            if (gameParams != null && elapsedTimeSinceUpgrade >= gameParams.buildings_timeBeforeUpgradePrompt)
            {
                ShowUpgradePrompt();
            }
            if (hasPower == false)
            {
                ShowNoPowerIcon();
            }
            else if (isDoneGenerating)
            {
                ShowCollectionIcon();
            }
        }
    }

    public void ShowDisasterIcon()
    {
        HideCollectionIcon();
        HideNoPowerIcon();
        HideUpgradePrompt();
        if (uiController == null)
        {
            uiController = FindObjectOfType<UIController>();
        }

        if (disasterIcon == null)
        {
            // The notification controller is cached here and then used for progress and time
            // updates.
            disasterIcon = uiObjectPool.GetObjectOfType(disasterNotificationPrefab.name).GetComponent<PooledObject>();

            disasterNotification = disasterIcon.GetComponent<DisasterNotificationController>();
        }

        // The countdown label is shown only for FIRE and DECOMPRESSION.
        disasterNotification.timeLabel.gameObject.SetActive(disasterType != BuildingDisasterType.STORM && disasterType != BuildingDisasterType.CUSTOM);

        (disasterIcon.GetComponent<RectTransform>()).transform.position =
            RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
            new Vector2(0f, -Camera.main.orthographicSize);

        if (isInGroundView == false)
        {
            disasterIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With _checkOthers, the icons that apply once the disaster is gone are restored: no-power
    /// first, otherwise collection, and then the prompt if it is due.
    /// </summary>
    public void HideDisasterIcon(bool _checkOthers = true)
    {
        if (disasterIcon != null)
        {
            disasterIcon.ReturnToPool();
            disasterNotification = null;
            disasterIcon = null;
        }
        if (_checkOthers)
        {

            if (hasPower == false)
            {
                ShowNoPowerIcon();
            }
            else if (isDoneGenerating)
            {
                ShowCollectionIcon();
            }
            if (gameParams != null && elapsedTimeSinceUpgrade >= gameParams.buildings_timeBeforeUpgradePrompt)
            {
                ShowUpgradePrompt();
            }
        }
    }

    public void ShowCollectionIcon()
    {
        // A disaster, no-power or broken icon blocks this icon; when shown, it replaces the
        // upgrade prompt.
        if (disasterIcon == null && noPowerIcon == null && brokenIcon == null)
        {
            HideUpgradePrompt();
            if (uiController == null)
            {
                uiController = FindObjectOfType<UIController>();
            }

            if (resourceIcon == null)
            {
                resourceIcon = uiObjectPool.GetObjectOfType(harvestNotificationPrefab.name).GetComponent<PooledObject>();
                // Gives the icon a reference to this building; HideCollectionIcon clears it when
                // the icon goes back to the pool.
                resourceIcon.GetComponent<ResourceCollectionIconController>().buildingController = this;
            }

            (resourceIcon.GetComponent<RectTransform>()).transform.position =
            RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
            new Vector2(0f, -Camera.main.orthographicSize);

            if (isInGroundView == false)
            {
                resourceIcon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With _checkUpgrade, the prompt comes back if its delay has already passed.
    /// </summary>
    public void HideCollectionIcon(bool _checkUpgrade = true)
    {
        if (resourceIcon != null)
        {
            resourceIcon.ReturnToPool();
            resourceIcon.GetComponent<ResourceCollectionIconController>().buildingController = null;
            resourceIcon = null;
        }
        if (_checkUpgrade)
        {
            if (gameParams != null && elapsedTimeSinceUpgrade >= gameParams.buildings_timeBeforeUpgradePrompt)
            {
                ShowUpgradePrompt();
            }
        }
    }

    public void ShowNoPowerIcon()
    {
        // Blocked by disaster and broken icons. It replaces both the collection icon and the
        // prompt.
        if (disasterIcon == null && brokenIcon == null)
        {
            HideCollectionIcon();
            HideUpgradePrompt();
            if (uiController == null)
            {
                uiController = FindObjectOfType<UIController>();
            }

            if (noPowerIcon == null)
            {
                noPowerIcon = uiObjectPool.GetObjectOfType(noPowerNotificationPrefab.name).GetComponent<PooledObject>();
            }

            (noPowerIcon.GetComponent<RectTransform>()).transform.position =
            RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
            new Vector2(0f, -Camera.main.orthographicSize);


            if (isInGroundView == false)
            {
                noPowerIcon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With _checkOthers, the collection icon comes back if a cycle is finished, and then the
    /// prompt if it is due.
    /// </summary>
    public void HideNoPowerIcon(bool _checkOthers = true)
    {
        if (noPowerIcon != null)
        {
            noPowerIcon.ReturnToPool();
            noPowerIcon = null;
        }

        if (_checkOthers)
        {
            if (isDoneGenerating)
            {
                ShowCollectionIcon();
            }
            if (gameParams != null && elapsedTimeSinceUpgrade >= gameParams.buildings_timeBeforeUpgradePrompt)
            {
                ShowUpgradePrompt();
            }
        }
    }

    public void ShowUpgradePrompt()
    {
        // Shown only when no disaster, no-power or collection icon exists. The broken icon is not
        // checked here.
        if (disasterIcon == null && noPowerIcon == null && resourceIcon == null)
        {
            if (uiController == null)
            {
                uiController = FindObjectOfType<UIController>();
            }

            if (upgradePromptIcon == null)
            {
                upgradePromptIcon = uiObjectPool.GetObjectOfType(upgradePromptPrefab.name).GetComponent<PooledObject>();
            }

            (upgradePromptIcon.GetComponent<RectTransform>()).transform.position =
            RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position + iconOffset) +
            new Vector2(0f, -Camera.main.orthographicSize);

            if (isInGroundView == false)
            {
                upgradePromptIcon.gameObject.SetActive(false);
            }
        }   
    }

    public void HideUpgradePrompt()
    {
        if (upgradePromptIcon != null)
        {
            upgradePromptIcon.ReturnToPool();
            upgradePromptIcon = null;
        }
    }

    /// <summary>
    /// Acts only on a change of value. Power and maintenance generators never show the no-power
    /// icon. The light colour is not recalculated here.
    /// </summary>
    public void SetHasPower(bool _hasPower)
    {
        if (hasPower != _hasPower)
        {
            hasPower = _hasPower;
            if (!hasPower)
            {
                if (resourceGenType != ResourceType.POWER && resourceGenType != ResourceType.MAINTENANCE)
                {
                    ShowNoPowerIcon();
                }
            }
            else
            {
                HideNoPowerIcon();
            }
        }
    }

    public void SetSelectionActive(bool _isActive)
    {
        selectionDisplay.SetActive(_isActive);
        if (_isActive == true && objectSelection != null)
        {
            // The selection animation plays only when the building is selected, not when it is
            // deselected.
            objectSelection.SetTrigger("isTapped");
        }

    }

    /// <summary>
    /// A maintenance building added during any disaster, STORM included, starts its influence at
    /// once.
    /// </summary>
    public void AddInfluence(MaintenanceController _controller)
    {
        maintenanceInfluences.Add(_controller);
        if (disasterType != BuildingDisasterType.NONE)
        {
            _controller.ActivateInfluence();
        }
    }

    /// <summary>
    /// A slot at or past GetNumSpecialists is ignored. The previous occupant is told to leave
    /// before it is replaced. The analytics event and the bonus recalculation happen even when the
    /// slot was ignored.
    /// </summary>
    public void AssignSpecialist(SpecialistController _controller, int _slot)
    {
        if (canHaveSpecialists == true)
        {
            //We are in a valid slot.
            if (_slot < GetNumSpecialists())
            {
                if (activeSpecialists[_slot] != null)
                {
                    activeSpecialists[_slot].RemoveFromBuilding();
                }
                activeSpecialists[_slot] = _controller;
            }
        }

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Specialist")
                .SetEventAction("Assigned")
                .SetEventLabel(this.GetName()));
        }

        CalculateSpecialistBonus();
    }

    public void RemoveSpecialist(SpecialistController _controller)
    {
        // Clears every slot that holds this controller.
        for (int i = 0; i < activeSpecialists.Length; i++)
        {
            if (activeSpecialists[i] == _controller)
            {
                activeSpecialists[i] = null;
            }
        }
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Specialist")
                .SetEventAction("Unassigned")
                .SetEventLabel(this.GetName()));
        }
        CalculateSpecialistBonus();
    }

    public SpecialistController[] GetSpecialists()
    {
        // Returns the live array, so callers see later slot changes.
        return activeSpecialists;
    }

    public bool IsInDisasterMode()
    {
        return disasterType != BuildingDisasterType.NONE;
    }

    public string GetName()
    {
        // Localised text from the building data.
        return (languageManager.IsFrench()) ? (data.name_FR) : (data.name);
    }

    public string GetDescription()
    {
        return (languageManager.IsFrench()) ? (data.description_FR) : (data.description);
    }

    public string GetOneLiner()
    {
        return (languageManager.IsFrench()) ? (data.oneLiner_FR) : (data.oneLiner);
    }

    public string GetAssociatedSkillName()
    {
        return data.associatedSkill;
    }

    public string GetSpriteName()
    {
        return data.spriteName;
    }

    public string GetPrefabName()
    {
        return data.prefabName;
    }

    /// <summary>
    /// Refunds the fixed metal and silica amounts from the data. A command centre also removes the
    /// grid fader that SetData registered.
    /// </summary>
    public void GiveRefund()
    {
        resourceController.ModResource(ResourceType.METAL, data.metalRefund, false);
        resourceController.ModResource(ResourceType.SILICA, data.silicaRefund, false);

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Building")
                .SetEventAction("Destroyed")
                .SetEventLabel(this.GetName())
                .SetEventValue(curLevel));
        }

        if (prefabName.Contains("CommandCenter"))
        {
            mapController.RemoveGridFade(gridDisplay.gameObject.GetComponent<ObjectFadeController>());
        }
    }

    public float GetGenerationSecondsRemaining()
    {
        // -1 means the building generates nothing. The value uses the raw period, without the
        // specialist bonus.
        return shouldGenerateResources ? data.resourceGenPeriods[curLevel] - elapsedResourceGenerationTime : -1f;
    }

    public void DisplayUpgradeStats(UpgradeBuildingBarDisplay[] _bars)
    {
        // At the last level nothing is filled. Otherwise only stats that improve at the next level
        // get a bar, packed from index 0. The specialist and rover bars always use index 3, so
        // _bars needs at least four entries.
        if (curLevel < data.numUpgradeLevels - 1)
        {
            int i = 0;
            if (data.areaOfEffect)
            {
                if (data.areaOfEffectRadii[curLevel + 1] > data.areaOfEffectRadii[curLevel])
                {
                    _bars[i].SetBarValues(buildingMgrTranslator.GetText("area_of_effect"),
                        data.areaOfEffectRadii[curLevel], data.areaOfEffectRadii[curLevel + 1], data.areaOfEffectRadii[data.numUpgradeLevels - 1], false);
                    i++;
                }
            }

            if (data.resourceGenType != (int)ResourceType.NONE)
            {
                // A shorter period is the improvement here, and the bar's goal is the level-0
                // period.
                if (data.resourceGenPeriods[curLevel + 1] < data.resourceGenPeriods[curLevel])
                {
                    _bars[i].SetGoal(data.resourceGenPeriods[0]);
                    _bars[i].SetBarValues(buildingMgrTranslator.GetText("resource_generation_period"),
                        data.resourceGenPeriods[curLevel], data.resourceGenPeriods[curLevel + 1], data.resourceGenPeriods[data.numUpgradeLevels - 1], false);
                    i++;
                }
                if (data.resourceGenAmounts[curLevel + 1] > data.resourceGenAmounts[curLevel])
                {
                    _bars[i].SetBarValues(buildingMgrTranslator.GetText("resource_generation_amount"),
                        data.resourceGenAmounts[curLevel], data.resourceGenAmounts[curLevel + 1], data.resourceGenAmounts[data.numUpgradeLevels - 1], false);
                    i++;
                }
            }

            if (data.resourceCapType != (int)ResourceType.NONE)
            {
                if (data.resourceCapIncreases[curLevel + 1] > data.resourceCapIncreases[curLevel])
                {
                    _bars[i].SetBarValues((data.resourceCapType == (int)ResourceType.POPULATION) ?
                        (buildingMgrTranslator.GetText("population")) :
                        (buildingMgrTranslator.GetText("resource_capacity")),
                        data.resourceCapIncreases[curLevel], data.resourceCapIncreases[curLevel + 1],
                        data.resourceCapIncreases[data.numUpgradeLevels - 1], false);
                    i++;
                }
            }

            if (data.canTrainSpecialists)
            {
                if (data.specialistTrainingSpeeds[curLevel + 1] > data.specialistTrainingSpeeds[curLevel])
                {
                    _bars[i].SetBarValues(buildingMgrTranslator.GetText("training_speed"),
                        data.specialistTrainingSpeeds[curLevel], data.specialistTrainingSpeeds[curLevel + 1], data.specialistTrainingSpeeds[data.numUpgradeLevels - 1], true);
                    i++;
                }
            }

            if (canHaveSpecialists)
            {
                // Shows an extra-slot bar when the next level adds one. With levelMod 3 at level
                // 1, (1 + 2) % 3 is 0, matching GetNumSpecialists going from 1 slot to 2 at level
                // 2.
                if (levelMod <= 1 || ((curLevel + 2) % levelMod) == 0)
                {
                    _bars[3].IconNeeded("ICON_Specialists");
                    _bars[3].SetBarValues(buildingMgrTranslator.GetText("specialist"), GetNumSpecialists(), GetNumSpecialists() + 1, 3f, false);
                }
            }

            // Written to index 3 after the specialist check, so a rover bar replaces a specialist
            // bar on the same building.
            if (data.resourceCapType == (int)ResourceType.ROVER_SPACE)
            {
                _bars[3].IconNeeded("ICON_Rover");
                _bars[3].SetBarValues(buildingMgrTranslator.GetText("rover_capacity"), data.resourceCapIncreases[curLevel], data.resourceCapIncreases[curLevel + 1], data.resourceCapIncreases[data.numUpgradeLevels - 1], false);
            }
        }
    }

    public int GetCurrentLevel()
    {
        return curLevel;
    }

    public bool GetHasPower()
    {
        return hasPower;
    }

    public int GetNumSpecialists()
    {
        if (!canHaveSpecialists)
        {
            return 0;
        }
        // The launch pad has a fixed three slots.
        if (prefabName == "Buildings/LaunchPadPrefab")
        {
            return 3;
        }
        // With levelMod 3, levels 0 and 1 give 1 slot, levels 2 to 4 give 2, and level 5 gives 3.
        // With levelMod 1 or less there are curLevel + 1 slots.
        int extraSlots = Mathf.FloorToInt((float)(curLevel + 1) / (float)levelMod);
        return (levelMod <= 1 ? curLevel : extraSlots) + 1;
    }

    public int GetNumAssignedSpecialists()
    {
        int num = 0;
        for (int i = 0; i < activeSpecialists.Length; i++)
        {
            if (activeSpecialists[i] != null)
            {
                num++;
            }
        }
        return num;
    }

    void ActivateParticles()
    {
        // If the system was already running, we want to stop,
        // clear, and renable them
        CancelInvoke();

        upgradeParticles.SetActive(true);

        upgradeParticles.GetComponent<ParticleSystem>().Clear();

        // The particles are hidden 5 s after the most recent activation; CancelInvoke above clears
        // any earlier pending reset on this component.
        Invoke("ResetParticles", 5f);
    }

    public CanUpgradeResult CanUpgrade()
    {
        // At the top level nothing else is checked.
        if (curLevel >= data.numUpgradeLevels - 1)
        {
            return CanUpgradeResult.MAX_LEVEL;
        }

        // During the tutorial every check except the level cap is skipped.
        if (tutorialController.IsRunning())
        {
            return CanUpgradeResult.CAN_UPGRADE;
        }

        CanUpgradeResult ret = CanUpgradeResult.CAN_UPGRADE;

        // Costs are checked before power, broken state and disaster, so a poor player sees the
        // resource message first. This check also applies to premium upgrades.
        int curMetal = resourceController.GetCurResourceCount(ResourceType.METAL, false);
        int curSilica = resourceController.GetCurResourceCount(ResourceType.SILICA, false);
        if (curMetal < data.metalUpgradeCosts[curLevel] || curSilica < data.silicaUpgradeCosts[curLevel])
        {
            ret = CanUpgradeResult.NOT_ENOUGH_RESOURCES_SOFT;
        }

        if (ret != CanUpgradeResult.CAN_UPGRADE)
        {
            return ret;
        }

        if (!hasPower)
        {
            return CanUpgradeResult.NO_POWER;
        }

        if (isBroken)
        {
            return CanUpgradeResult.IS_BROKEN;
        }

        if (disasterType != BuildingDisasterType.NONE)
        {
            return CanUpgradeResult.IN_DISASTER;
        }

        return CanUpgradeResult.CAN_UPGRADE;
    }

    public CanUpgradeResult AttemptUpgrade(bool _premium)
    {
        // The prompt and its timer are reset even when the attempt fails.
        HideUpgradePrompt();
        elapsedTimeSinceUpgrade = 0f;

        CanUpgradeResult ret = CanUpgrade();

        isUpgrading = false;
        if (ret == CanUpgradeResult.CAN_UPGRADE)
        {
            if (_premium)
            {
                // A failed premium spend returns with isUpgrading still false and takes no soft
                // resources.
                if (!PremiumCurrencyController.SpendAmount(data.premiumUpgradeCosts[curLevel])) return CanUpgradeResult.NOT_ENOUGH_RESOURCES_HARD;
            }
            else
            {
                // Metal and silica are taken only for non-premium upgrades; the actual upgrade
                // then waits for the upgrade timer.
                resourceController.ModResource(ResourceType.METAL, -data.metalUpgradeCosts[curLevel], true);
                resourceController.ModResource(ResourceType.SILICA, -data.silicaUpgradeCosts[curLevel], true);
            }
            isUpgrading = true;
        }

        return ret;
    }

    public void PerformUpgrade(bool _playParticles = true, bool _report = true)
    {
        if (mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
        }
        // The level is incremented first, so every lookup below uses the new level.
        curLevel++;

        if (achievementManager == null)
        {
            achievementManager = FindObjectOfType<AchievementManager>();
        }
        if (achievementManager != null && _report)
        {
            achievementManager.ReportProgress(AchievementType.UPGRADE_BUILDING, curLevel, prefabName);
        }

        if (_playParticles)
        {
            ActivateParticles();
        }

        HideUpgradePrompt();
        elapsedTimeSinceUpgrade = 0f;

        // When the new level crosses a levelMod boundary (or on every level when levelMod is 1 or
        // less), the slot array is reallocated at the new size and the old occupants are copied
        // in. The visual stage and the garage are refreshed as well.
        if (levelMod <= 1 || ((curLevel + 1) % levelMod) == 0)
        {
            SpecialistController[] previousSpecialists = activeSpecialists;
            activeSpecialists = new SpecialistController[GetNumSpecialists()];
            for (int i = 0; i < previousSpecialists.Length; i++)
            {
                activeSpecialists[i] = previousSpecialists[i];
            }

            UpdateDisplayObject();

            if (garage != null)
            {
                RoverController[] rovers = garage.GetRovers();
                for (int i = 0; i < rovers.Length; i++)
                {
                    // Idle or upgrading rovers are moved to the building's position.
                    if (rovers[i].IsIdle() || rovers[i].IsUpgrading())
                    {
                        rovers[i].transform.position = transform.position;
                    }
                }
                garage.OnUpgrade();
            }
        }

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent("Building", "Upgraded", GetName(), curLevel + 1);
        }

        isUpgrading = false;
        elapsedUpgradeTime = 0f;
        ResizeGridDisplay();
        ActivateMaintenance();

        constructionGearDisplay.SetActive(false);

        // The cap moves by the difference between the two levels' increases: a cap of 500 with an
        // old increase of 100 and a new one of 150 becomes 550. A metal cap moves the silica cap
        // the same way.
        resourceController.SetResourceCap((ResourceType)data.resourceCapType, resourceController.GetMaxResourceCount((ResourceType)data.resourceCapType)
                                                                - data.resourceCapIncreases[curLevel - 1] + data.resourceCapIncreases[curLevel]);
        if (data.resourceCapType == (int)ResourceType.METAL)
        {
            resourceController.SetResourceCap(ResourceType.SILICA, resourceController.GetMaxResourceCount(ResourceType.SILICA)
                                                                - data.resourceCapIncreases[curLevel - 1]
                                                                + data.resourceCapIncreases[curLevel]);
        }

        CalculateLightColour();

        FindObjectOfType<BuildingViewController>().Refresh();
    }

    /// <summary>
    /// Must run before most other calls. It caches the controllers, stores the data and the cell,
    /// sets levelMod, allocates the specialist slots, picks the generation type from the data, and
    /// with _resize registers a command centre's grid fader and sizes its grid.
    /// </summary>
    public void SetData(BuildingData _data, int _x, int _z, string _prefabName, bool _resize = true)
    {
        resourceController = FindObjectOfType<ResourceController>();

        maintenanceInfluences = new List<MaintenanceController>();
        maintenance = GetComponent<MaintenanceController>();
        garage = GetComponent<RoverGarageController>();
        mapController = FindObjectOfType<MapController>();
        languageManager = FindObjectOfType<LanguageManager>();

        data = _data;
        cellXCoord = _x;
        cellZCoord = _z;
        prefabName = _prefabName;
        // Integer division: 10 levels give 3, and fewer than 3 levels give 0, which every levelMod
        // check treats like 1.
        levelMod = data.numUpgradeLevels / 3;

        if (_resize)
        {
            if (prefabName.Contains("CommandCenter"))
            {
                mapController.AddGridFader(gridDisplay.gameObject.GetComponent<ObjectFadeController>());
            }
        }

        UpdateDisplayObject();

        activeSpecialists = new SpecialistController[GetNumSpecialists()];

        CalculateSpecialistBonus();

        SetResourceGenerationType((ResourceType)data.resourceGenType);

        if (dataHandler != null)
        {
            dataHandler.OnDataSet();
        }

        if (_resize)
        {
            ResizeGridDisplay();
        }

        CalculateLightColour();
    }

    public void SetResourceGenerationType(ResourceType _type)
    {
        resourceGenType = _type;
        // Buildings with no generation type never run generation, specialist updates or generation
        // progress.
        shouldGenerateResources = (resourceGenType != ResourceType.NONE);
    }

    /// <summary>
    /// The order written here is the save format and must match LoadData field for field. The
    /// specialist count comes next, then one id per slot (-1 for an empty slot), then the data
    /// handler's own block.
    /// </summary>
    public void SaveData(BinaryWriter _writer)
    {
        _writer.Write(curLevel);
        _writer.Write(curResources);
        _writer.Write(this.transform.eulerAngles.y);
        _writer.Write(isBroken);
        _writer.Write(hasModdedResourceCap);
        _writer.Write(isDoneGenerating);
        _writer.Write(shouldGenerateResources);
        _writer.Write(elapsedResourceGenerationTime);
        _writer.Write(isConstructing);
        _writer.Write(elapsedConstructionTime);
        _writer.Write((int)disasterType);
        _writer.Write(elapsedDisasterTime);
        _writer.Write(collectedDisasterMaintenance);
        _writer.Write(isUpgrading);
        _writer.Write(elapsedUpgradeTime);
        _writer.Write(elapsedTimeSinceUpgrade);
        _writer.Write(targetConstructionTime);
        _writer.Write(accumulatedDust);

        _writer.Write(activeSpecialists.Length);
        for (int i = 0; i < activeSpecialists.Length; i++)
        {
            _writer.Write((activeSpecialists[i] == null) ? -1 : activeSpecialists[i].id);
        }

        if (dataHandler != null)
        {
            dataHandler.Save(_writer);
        }
    }

    /// <summary>
    /// Expects SetData to have run already, because it reads data tables, the cell and
    /// resourceGenType. Fields are read in the order SaveData wrote them.
    /// </summary>
    public void LoadData(BinaryReader _reader, SpecialistManager _specMgr)
    {
        mapController = FindObjectOfType<MapController>();
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();

        curLevel = _reader.ReadInt32();
        curResources = _reader.ReadInt32();

        Vector3 curAngles = this.transform.eulerAngles;
        curAngles.y = _reader.ReadSingle();
        this.transform.rotation = Quaternion.Euler(curAngles);

        isBroken = _reader.ReadBoolean();
        hasModdedResourceCap = _reader.ReadBoolean();
        isDoneGenerating = _reader.ReadBoolean();
        shouldGenerateResources = _reader.ReadBoolean();
        elapsedResourceGenerationTime = _reader.ReadSingle();
        isConstructing = _reader.ReadBoolean();
        elapsedConstructionTime = _reader.ReadSingle();
        disasterType = (BuildingDisasterType)_reader.ReadInt32();
        elapsedDisasterTime = _reader.ReadSingle();
        collectedDisasterMaintenance = _reader.ReadInt32();
        isUpgrading = _reader.ReadBoolean();
        elapsedUpgradeTime = _reader.ReadSingle();
        elapsedTimeSinceUpgrade = _reader.ReadSingle();
        targetConstructionTime = _reader.ReadSingle();
        accumulatedDust = _reader.ReadSingle();

        // resourceGenType comes from SetData, not from the save, so this replaces the loaded
        // shouldGenerateResources.
        SetResourceGenerationType(resourceGenType);

        // Disaster durations are rebuilt from the parameters while the elapsed time comes from the
        // save. STORM leaves the duration as it was.
        if (disasterType == BuildingDisasterType.FIRE)
        {
            curDisasterDuration = gameParams.fire_warningDuration;
        }
        else if (disasterType == BuildingDisasterType.DECOMPRESSION)
        {
            curDisasterDuration = gameParams.decompression_warningDuration;
        }
        else if (disasterType == BuildingDisasterType.CUSTOM)
        {
            curDisasterDuration = -1f;
        }

        if (isDoneGenerating)
        {
            ShowCollectionIcon();
        }

        UpdateDisplayObject();

        if (!isConstructing)
        {
            ActivateMaintenance();
        }

        // Each saved id is looked up in the manager. A found specialist is assigned through its
        // own AssignToBuilding with its slot index; ids the manager returns null for, including
        // -1, leave that slot empty.
        activeSpecialists = new SpecialistController[_reader.ReadInt32()];
        for (int i = 0; i < activeSpecialists.Length; i++)
        {
            int _specId = _reader.ReadInt32();
            SpecialistController _specController = _specMgr.GetSpecialistByID(_specId);
            if (_specController != null)
            {
                _specController.AssignToBuilding(this, i);
            }
        }

        int xSize = data.xTileSizes[curLevel];
        int zSize = data.zTileSizes[curLevel];
        // The position is rebuilt from the cell and the current level's footprint.
        transform.position = mapController.GetWorldPosFromCell(cellXCoord, cellZCoord, xSize, zSize);

        // Level-0 buildings do not register their cells with the map here.
        if (curLevel != 0)
        {
            mapController.OnObjectSpawned(cellXCoord, cellZCoord, xSize, zSize, gameObject, MapCellPathState.IMPASSABLE);
        }

        CalculateSpecialistBonus();
        ResizeGridDisplay();

        if (disasterType != BuildingDisasterType.NONE)
        {
            for (int i = 0; i < maintenanceInfluences.Count; i++)
            {
                maintenanceInfluences[i].ActivateInfluence();
            }
            ShowDisasterIcon();
        }

        if (dataHandler != null)
        {
            dataHandler.Load(_reader);
        }

        // This has to be done last apparently :/
        garage = GetComponent<RoverGarageController>();
        // Might as well just do this in case of rover bugs.
        if (garage != null)
        {
            garage.MoveIdleRovers();
        }

        if (isConstructing)
        {
            SetMaterialColor(inConstructionColour);

            UpdateDisplayObject();
            SetSpriteView(true);

            constructionGearDisplay.SetActive(true);
        }

        // The broken icon is shown after the disaster icon, so it hides that icon and the others.
        if (isBroken)
        {
            ShowBrokenIcon();
        }

        if (!isBroken && !isConstructing)
        {
            // Because hasModdedResourceCap comes from the save, the increase is added only when
            // the saved flag is false.
            ModResourceCap();
        }

        CalculateLightColour();
    }

    public int GetCurrentAreaOfEffect()
    {
        return data.areaOfEffect ? data.areaOfEffectRadii[curLevel] : 0;
    }

    public int GetMaxAreaOfEffect()
    {
        // The last radius is the top-level value.
        return data.areaOfEffectRadii[data.areaOfEffectRadii.Length - 1];
    }

    public float GetPowerCost()
    {
        return data.powerCost;
    }

    public int GetIdealPowerCost()
    {
        return data.idealPowerCost;
    }

    public int GetTileWidth()
    {
        return data.xTileSizes[curLevel];
    }

    public int GetTileLength()
    {
        return data.zTileSizes[curLevel];
    }

    public ResourceType GetResourceCapType()
    {
        return (ResourceType)data.resourceCapType;
    }

    public ResourceType GetResourceGenType()
    {
        return resourceGenType;
    }

    public int GetResourceCapIncrease()
    {
        return data.resourceCapIncreases[curLevel];
    }

    public int GetMaxResourceCapIncrease()
    {
        return data.resourceCapIncreases[data.resourceCapIncreases.Length - 1];
    }

    public float GetResourceGenPeriod()
    {
        return data.resourceGenPeriods[curLevel];
    }

    public float GetResourceGenPeriodProgress()
    {
        // Places the current period between the first and the last on a 0 to 1 scale: 1 at level 0
        // and 0 at the last level. Periods from 100 down to 40 with a current 70 give 0.5.
        return ((GetResourceGenPeriod() - data.resourceGenPeriods[data.resourceGenPeriods.Length - 1]) / (data.resourceGenPeriods[0] - data.resourceGenPeriods[data.resourceGenPeriods.Length - 1]));
    }

    public int GetMaxResourceGenAmount()
    {
        return data.resourceGenAmounts[data.resourceGenAmounts.Length - 1];
    }

    public float GetBuildTime()
    {
        return data.buildTime;
    }

    public float GetUpgradeTime()
    {
        return data.upgradeTimes[curLevel];
    }

    public bool CanTrainSpecialists()
    {
        return data.canTrainSpecialists;
    }

    public float GetTrainingSpeed()
    {
        return data.specialistTrainingSpeeds[curLevel];
    }

    public float GetMaxTrainingSpeed()
    {
        return data.specialistTrainingSpeeds[data.specialistTrainingSpeeds.Length - 1];
    }

    public int GetNumUpgradeLevels()
    {
        return data.numUpgradeLevels;
    }

    public int GetSilicaCost()
    {
        return data.silicaCost;
    }

    public int GetSilicaUpgradeCost()
    {
        return data.silicaUpgradeCosts[curLevel];
    }

    public int GetMetalUpgradeCost()
    {
        return data.metalUpgradeCosts[curLevel];
    }

    public int GetPremiumUpgradeCost()
    {
        return data.premiumUpgradeCosts[curLevel];
    }

    public void ResizeGridDisplay()
    {
        // Only a command centre has a grid. The grid is sized to the current area-of-effect radius
        // around its anchor cell, and then every building is re-centred.
        if (prefabName.Contains("CommandCenter") == true)
        {
            if (mapController == null)
            {
                mapController = FindObjectOfType<MapController>();
            }
            mapController.ResizeGridDisplay(gridDisplay, data.areaOfEffectRadii[curLevel], mapController.GetWorldPosFromCell(cellXCoord, cellZCoord, 1, 1), true);
            FindObjectOfType<BuildingManager>().RecenterBuildings();
        }
    }

    public void Recenter()
    {
        int xSize = data.xTileSizes[curLevel];
        int zSize = data.zTileSizes[curLevel];

        // Uses the current level's footprint, so a building whose size changed with its level is
        // placed again.
        transform.position = mapController.GetWorldPosFromCell(cellXCoord, cellZCoord, xSize, zSize);
    }

    void UpdateDisplayObject()
    {
        //HIDE all current meshes, will be able to change this later.
        for (int i = 0; i < displayMeshes.Length; i++)
        {
            if (displayMeshes[i] != null && displayMeshes[i].activeSelf == true)
            {
                displayMeshes[i].SetActive(false);
            }
        }

        // The stage is curLevel when levelMod is 1 or less, and floor((curLevel + 1) / levelMod)
        // otherwise, capped at the last entry: levelMod 3 at level 4 gives stage 1.
        activeDisplayObjectIndex = Mathf.Min(levelMod <= 1 ? curLevel : Mathf.FloorToInt((float)(curLevel + 1) / (float)levelMod), (displayMeshes.Length - 1));

        // Steps back to the nearest lower stage that has a mesh.
        while (activeDisplayObjectIndex > 0 && displayMeshes[activeDisplayObjectIndex] == null)
        {
            activeDisplayObjectIndex--;
        }

        if (activeDisplayObjectIndex >= displayMeshes.Length)
        {
            activeDisplayObjectIndex = displayMeshes.Length - 1;
        }

        if (activeDisplayObjectIndex < 0)
        {
            activeDisplayObjectIndex = 0;
        }

        // Nothing is shown while constructing; callers that want the stage visible use
        // SetSpriteView.
        if (!isConstructing && displayMeshes[activeDisplayObjectIndex] != null)
        {
            displayMeshes[activeDisplayObjectIndex].SetActive(true);
        }

        CalculateLightColour();

    }

    public GameObject GetActiveDisplayObject()
    {
        return displayMeshes[activeDisplayObjectIndex];
    }

    public int CompareTo(object _object)
    {
        int returnValue = 0;
        BuildingController _controller = _object as BuildingController;
        // Returns 1 when this building is farther from power than the other, so an ascending sort
        // puts the nearest first.
        if (_controller.distanceToPower < distanceToPower)
        {
            returnValue = 1;
        }
        else if (_controller.distanceToPower > distanceToPower)
        {
            returnValue = -1;
        }
        return returnValue;
    }

    public void StartMoveMode()
    {
        if (mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
        }
        // The building's cells are cleared on the map while it is carried, and SnapToMapGrid takes
        // over positioning.
        mapController.SetPrefabAtCell(cellXCoord, cellZCoord, string.Empty);
        mapController.OnObjectRemoved(cellXCoord, cellZCoord, data.xTileSizes[curLevel], data.zTileSizes[curLevel]);

        snapper.enabled = true;
        snapper.ActivateMoveMode();

        selectionDisplay.SetActive(false);
    }

    public bool IsInMoveMode()
    {
        if (snapper == null)
        {
            snapper = GetComponent<SnapToMapGrid>();
        }
        // The snapper being enabled is what defines move mode.
        return snapper.enabled;
    }

    void StopMoveMode()
    {
        snapper.DeactivateMoveMode();
        snapper.enabled = false;

        selectionDisplay.SetActive(true);
    }

    public bool ConfirmMoveMode()
    {
        // If the current cell is not buildable, nothing changes and move mode stays on.
        if (snapper.CanBeBuilt())
        {
            Vector2 cell = snapper.GetCurrentCell();
            cellXCoord = (int)cell.x;
            cellZCoord = (int)cell.y;

            // Registers the new cell before recomputing power distances, so the distances use the
            // new spot.
            mapController.SetPrefabAtCell(cellXCoord, cellZCoord, data.prefabName);
            mapController.OnObjectSpawned(cellXCoord, cellZCoord, data.xTileSizes[curLevel], data.zTileSizes[curLevel], gameObject, MapCellPathState.IMPASSABLE);


            FindObjectOfType<BuildingManager>().CalculatePowerGeneratorDistances();

            StopMoveMode();

            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent("Building", "Moved", GetName(), curLevel + 1);
            }

            // A confirmed move starts a timed move construction that also removes the cap increase
            // until it finishes.
            BeginMoveConstructing();

            // This local lookup shadows the cached field of the same name.
            MaintenanceController maintenance = GetComponent<MaintenanceController>();
            if (maintenance != null)
            {
                maintenance.CalculateMaintenance();
            }
            if (garage != null)
            {
                garage.MoveIdleRovers();
            }
            return true;
        }

        return false;
    }

    public void CancelMoveMode()
    {
        // Puts the building back on its stored cell and registers it with the map again.
        transform.position = mapController.GetWorldPosFromCell(cellXCoord, cellZCoord, data.xTileSizes[curLevel], data.zTileSizes[curLevel]);
        mapController.SetPrefabAtCell(cellXCoord, cellZCoord, data.prefabName);
        mapController.OnObjectSpawned(cellXCoord, cellZCoord, data.xTileSizes[curLevel], data.zTileSizes[curLevel], gameObject, MapCellPathState.IMPASSABLE);

        StopMoveMode();
    }

    void ResetParticles()
    {
        upgradeParticles.SetActive(false);
    }

    /// <summary>
    /// Switches between the ground and top sprite sets and shows the current stage in the chosen
    /// set. The argument does not change the isInGroundView field, and both sets share
    /// activeDisplayObjectIndex, so they need matching lengths.
    /// </summary>
    public void SetSpriteView(bool IsInGroundView)
    {
        //Turn off all current display meshes.
        for (int i = 0; i < displayMeshes.Length; i++)
        {
            displayMeshes[i].SetActive(false);
        }

        //Set all display meshes to either ground or top
        if (IsInGroundView)
        {
            displayMeshes = displayMeshesGround;
        }
        else
        {
            displayMeshes = displayMeshesTop;
        }

        //Reactivate current display object.
        displayMeshes[activeDisplayObjectIndex].SetActive(true);
    }

    public void SetMaterial(Material MaterialToSet)
    {
        for (int i = 0; i < displayMeshes.Length; i++)
        {
            // Applies the material to every mesh of the active set only.
            displayMeshes[i].GetComponent<SpriteRenderer>().material = MaterialToSet;
        }
    }

    /// <summary>
    /// Only the alpha of ColorToSet is copied, and the tint is kept. Both sets are changed so the
    /// look stays the same after a view switch.
    /// </summary>
    public void SetMaterialColor(Color ColorToSet)
    {
        SpriteRenderer SpriteToSet = null;
        for (int i = 0; i < displayMeshesGround.Length; i++)
        {
            SpriteToSet = displayMeshesGround[i].GetComponent<SpriteRenderer>();
            Color tempColorBuddy = SpriteToSet.color;
            tempColorBuddy.a = ColorToSet.a;
            SpriteToSet.color = tempColorBuddy;
        }

        for (int i = 0; i < displayMeshesTop.Length; i++)
        {
            SpriteToSet = displayMeshesTop[i].GetComponent<SpriteRenderer>();
            Color tempColorBuddy = SpriteToSet.color;
            tempColorBuddy.a = ColorToSet.a;
            SpriteToSet.color = tempColorBuddy;
        }
    }

    public void SetBuildingFrozen(bool IsBuildingFrozen)
    {
        isBuildingFrozen = IsBuildingFrozen;

        // Freezing stops generation only for buildings that generate something; unfreezing lets it
        // resume.
        if (resourceGenType != ResourceType.NONE)
        {
            shouldGenerateResources = !isBuildingFrozen;
        }
    }
}
