/*
 * Runs one rover: each frame CustomUpdate takes exactly one branch (crashed, upgrading, performing
 * a queued task, or idle) to handle the rescue timeout, upgrade completion, health decay or
 * healing, and map exploration. AssignToPOI and Recall replace the ActionAgent's queue with rover
 * actions tagged with this rover's index. The public cargo, progress and stuck methods let other
 * code update the rover's state and status icon. Assigned specialists sit in activeSpecialists,
 * whose length follows the per-level slot count, and every change to the slots recalculates the
 * bonus and path speed. Save and Load share one field order, and SecondaryLoad must run after Load
 * because Load reassigns index.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;

/// <summary>
/// Initialize registers this instance with PlayerController as a view-change handler, so the sky
/// and ground view callbacks below hide or show the status icon.
/// </summary>
public class RoverController : MonoBehaviour, ViewChangedHandler
{
    /// <summary>
    /// Identifier handed to every rover action this class queues, and copied into the crash site's
    /// resourceAmount; Load replaces any stored value with the next idCount.
    /// </summary>
    public int index;
    /// <summary>
    /// Conversation keys: the first is shown by Crash, the second by the rescue timeout in
    /// CustomUpdate, and the third by Rescue.
    /// </summary>
    public string crashStartConvoName;
    public string crashFailedConvoName;
    public string crashSuccessConvoName;

    /// <summary>
    /// Radial fill set by SetProgress; it is shown and hidden together with progressCircle and
    /// miningEffect.
    /// </summary>
    public Image progressDisplay;
    public GameObject progressCircle;
    public GameObject crashDisplay;
    public GameObject headlightObj;
    public GameObject miningEffect;
    public GameObject selectionDisplay;
    /// <summary>
    /// Model variants per upgrade tier; UpdateDisplayObject turns off the active ones and enables
    /// the one chosen from curLevel and levelMod.
    /// </summary>
    public GameObject[] displayObjects;
    public RoverData data;
    /// <summary>
    /// Taken from the pool on first use by setPooledIcon and dropped by ReleaseStatusIcon, so every
    /// direct use checks it for null.
    /// </summary>
    public RoverStatusIcon roverStatusIcon;
    public GameObject pathDisplay;
    /// <summary>
    /// Written first by Save, ahead of the fields that Load reads.
    /// </summary>
    [HideInInspector]
    public int roverType;

    //Internal tracking variables
    private int health = 0;
    /// <summary>
    /// Fractional healing from healRate. Only whole points reach ModHealth, and the remainder
    /// carries over to later frames.
    /// </summary>
    private float healthAccumulator = 0;
    /// <summary>
    /// Fractional damage from decayRate while a task runs; whole points are applied and the
    /// remainder is kept.
    /// </summary>
    private float decayAccumulator = 0;

    //Scene refs
    public BuildingController garageController;
    /// <summary>
    /// Specialist slots, where null means empty. SetData, Load and PerformUpgrade set the length
    /// from maxSpecialistValues.
    /// </summary>
    private SpecialistController[] activeSpecialists;
    private SpecialistManager specialistManager;
    private ResourceController resourceController;
    private MapController mapController;
    private GameParameters gameParams;
    private DialogueController dialogueController;
    private TipManager tipManager;
    private CautionDisplayManager cautionManager;
    private FeedbackPool feedBackEffect;
    private ObjectPool objectPool;
    private RewardsScreenController rewardController;
	private AchievementManager achievementManager;

    //Cargo tracking 
    private int curMetalInCargo = 0;
    private int curSilicaInCargo = 0;
    private int curDeuteriumInCargo = 0;

    /// <summary>
    /// numUpgradeLevels / 3 in integer division, e.g. 7 levels gives 2. UpdateDisplayObject divides
    /// by this to pick a model tier.
    /// </summary>
    private int levelMod; 

    //Cached values
    private ActionAgent actionAgent;

    //State tracking
    private bool isInitialized = false;
    /// <summary>
    /// CustomUpdate checks isCrashed before isUpgrading, so a crashed rover never advances an
    /// upgrade there.
    /// </summary>
    private bool isCrashed = false;
    private bool isUpgrading = false;
    /// <summary>
    /// Set by Recall and cleared in CustomUpdate's idle branch once the agent has no task left.
    /// </summary>
    private bool isRecalling = false;
    private bool isStuck = false;
    private float elapsedUpgradeTime = 0;
    private float currentSpecialistBonus = 0;
    private float elapsedCrashTime = 0;
    /// <summary>
    /// Last map cell the rover occupied; CustomUpdate explores only when the rover's cell differs
    /// from this.
    /// </summary>
    private Vector2 curCell;

    /// <summary>
    /// Index into each per-level array in data: speed, cargo space, upgrade costs and times, and
    /// specialist slots.
    /// </summary>
    private int curLevel;

    private POIType currentPOI = POIType.NONE;

    void Start()
    {
        // Initialize is guarded, so a later call from Load does nothing more.
        Initialize();
    }

    public void SetGarageController(BuildingController _garage)
    {
        garageController = _garage;
    }

    public void OnSkyViewEntered()
    {
        if (roverStatusIcon != null)
        {
            roverStatusIcon.gameObject.SetActive(false);
        }
    }

    public void OnGroundViewEntered()
    {
        if (roverStatusIcon != null)
        {
            roverStatusIcon.gameObject.SetActive(true);
        }
    }

    public void Initialize()
    {
        // Runs only once, which lets both Start and Load call it and lets Load use the scene
        // references even if Start has not run yet.
        if (!isInitialized)
        {
            //References
            specialistManager = GameObject.FindObjectOfType<SpecialistManager>();
            resourceController = GameObject.FindObjectOfType<ResourceController>();
            mapController = GameObject.FindObjectOfType<MapController>();
            gameParams = GameObject.FindObjectOfType<ParametersManager>().GetParameters();
            dialogueController = GameObject.FindObjectOfType<DialogueController>();
            feedBackEffect = GameObject.FindObjectOfType<FeedbackPool>();
            objectPool = GameObject.FindObjectOfType<ObjectPool>();
            rewardController = GameObject.FindObjectOfType<RewardsScreenController>();
            tipManager = GameObject.FindObjectOfType<TipManager>();
            cautionManager = GameObject.FindObjectOfType<CautionDisplayManager>();
            achievementManager = GameObject.FindObjectOfType<AchievementManager>();

            //Cache
            actionAgent = new ActionAgent();

            //State Tracking
            GameObject.FindObjectOfType<PlayerController>().AddViewChangedHandler(this);

            // Seeds curCell so the first frame doesn't count as entering a new cell.
            curCell = mapController.GetCellFromWorldPos(transform.position);

            // Placeholder single slot until SetData or Load sizes the array from data.
            activeSpecialists = new SpecialistController[1];

            isInitialized = true;
            progressCircle.SetActive(false);
            progressDisplay.gameObject.SetActive(false);
            miningEffect.SetActive(false);
        }
    }

    public void SetData(RoverData _data)
    {
        data = _data;
        // Sized from the level-0 slot count; PerformUpgrade resizes it when the level rises.
        activeSpecialists = new SpecialistController[data.maxSpecialistValues[0]];

        // With French active, the French name overwrites data.name.
        if (GameObject.FindObjectOfType<LanguageManager>().IsFrench())
        {
            data.name = data.name_FR;
        }

        // Must be set before UpdateDisplayObject, which divides by it.
        levelMod = data.numUpgradeLevels / 3;

        UpdateDisplayObject();
        CalculateSpecialistBonus();
        CalculateMoveSpeed();
    }

    void Update()
    {
        CustomUpdate(Time.deltaTime);
    }

    public float GetSpeed()
    {
        // Same product that CalculateMoveSpeed writes to the PathFollower.
        return data.baseMoveSpeed * data.moveSpeedValues[curLevel];
    }

    public float GetRemainingActionAgentTime()
    {
        return actionAgent.GetRemainingTime();
    }

    /// <summary>
    /// Advances the rover by a block of time without the visuals, exploration or decay of
    /// CustomUpdate. The idle/task split is absent here: outside a crash or upgrade, healing
    /// applies even while a task runs.
    /// </summary>
    public void ResolvePassedTime(float _deltaTime)
    {
        // A crashed rover's rescue timer advances only in CustomUpdate.
        if (isCrashed)
        {

        }
        else if (isUpgrading)
        {
            elapsedUpgradeTime += _deltaTime;

            // Compares against the upgrade time of the level being left; PerformUpgrade raises
            // curLevel and resets the timer.
            if (elapsedUpgradeTime >= data.upgradeTimes[curLevel])
            {
                PerformUpgrade();
            }
        }
        else
        {
            // Example: healRate 0.5 over 3 seconds adds 1.5, so 1 point heals and 0.5 carries
            // over.
            healthAccumulator += _deltaTime * data.healRate;
            if (healthAccumulator >= 1)
            {
                int healthDelta = Mathf.FloorToInt(healthAccumulator);
                healthAccumulator -= healthDelta;

                ModHealth(healthDelta);
            }

            // Passed by reference, so the agent can change the caller-visible remaining time.
            actionAgent.ResolvePassedTime(ref _deltaTime); 
        }
    }

    public void CustomUpdate(float _deltaTime)
    {
        // Captured before any state change, so the check at the end can detect the switch from
        // busy to idle within this frame.
        bool wasIdle = IsIdle();

        if (isCrashed)
        {
            if (headlightObj.activeSelf)
            {
                headlightObj.SetActive(false);
            }

            elapsedCrashTime += _deltaTime;
            // Once the rescue window passes, the rover and its crew are lost.
            if (elapsedCrashTime >= gameParams.crash_windowToRescue)
            {
                // Counts the removed specialists so the analytics event records how many were
                // lost.
                int specCt = 0;
                for (int i = 0; i < activeSpecialists.Length; ++i)
                {
                    if (activeSpecialists[i] != null)
                    {
                        ++specCt;
                        specialistManager.RemoveSpecialist(activeSpecialists[i]);
                    }
                }

                if ( GoogleAnalyticsV4.instance != null )
                {
                    GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Disaster").SetEventAction("Failed").SetEventLabel("Rover Flip").SetEventValue(specCt));
                } 

                dialogueController.ShowConversation(crashFailedConvoName, null);

                // RoverManager takes the rover out of play; nothing else in this branch runs after
                // it.
                GameObject.FindObjectOfType<RoverManager>().RemoveRover(this);
            }
        }
        else if (isUpgrading)
        {
            if (headlightObj.activeSelf)
            {
                headlightObj.SetActive(false);
            }

            // An upgrading rover has no point of interest.
            currentPOI = POIType.NONE;

            elapsedUpgradeTime += _deltaTime;

            // Same completion check as ResolvePassedTime, using the time for the current level.
            if (elapsedUpgradeTime >= data.upgradeTimes[curLevel])
            {
                PerformUpgrade();
            }
        }
        else if (actionAgent.IsPerformingTask())
        {
            if (!headlightObj.activeSelf)
            {
                headlightObj.SetActive(true);
            }

            actionAgent.Execute(_deltaTime);

            // Exploration is reveal-on-entry: tiles are checked only when the rover crosses into a
            // new cell.
            Vector2 roverCell = mapController.GetCellFromWorldPos(transform.position);
            if (roverCell != curCell)
            {
                curCell = roverCell;

                // The cell under the rover is revealed only if it was still unexplored.
                if (mapController.GetVisibilityStateAtCell((int)curCell.x, (int)curCell.y) == MapCellVisibilityState.NOT_EXPLORED)
                {
                    mapController.ExploreTile((int)curCell.x, (int)curCell.y, true);
                }

                // Also reveals the cell 1.5 cell sizes ahead along the rover's facing, so the map
                // opens a little ahead of the rover.
                roverCell = mapController.GetCellFromWorldPos(transform.position + transform.forward * mapController.GetCellSize() * 1.5f);
                if (mapController.GetVisibilityStateAtCell((int)roverCell.x, (int)roverCell.y) == MapCellVisibilityState.NOT_EXPLORED)
                {
                    mapController.ExploreTile((int)roverCell.x, (int)roverCell.y, true);
                }
            }

            // The threshold is read before decay so the tip fires only on the frame health first
            // drops to 10% or below. Example: with maxHealth 100, going from 11 to 10 triggers it.
            bool wasBelowThreshold = GetCurrentHealthAsPercent() <= 0.1f;

            decayAccumulator += _deltaTime * data.decayRate;
            if (decayAccumulator >= 1)
            {
                int healthDelta = Mathf.FloorToInt(decayAccumulator);
                decayAccumulator -= healthDelta;

                ModHealth(-healthDelta);
            }

            // Warns the player once per crossing, not every frame spent below the threshold.
            if (!wasBelowThreshold && GetCurrentHealthAsPercent() <= 0.1f)
            {
                tipManager.ShowTip(TipType.DAMAGED_ROVER, true);
                cautionManager.ShowCaution(TipType.DAMAGED_ROVER);    
            }
        }
        else
        {
            // With no task left the rover counts as home, so the recall flag and the point of
            // interest are cleared.
            isRecalling = false;
            if (headlightObj.activeSelf)
            {
                headlightObj.SetActive(false);
            }
            currentPOI = POIType.NONE;

            healthAccumulator += _deltaTime * data.healRate;

            // Checked before healing, so the caution hides only on the frame health rises back
            // above 10%.
            bool wasAboveThreshold = GetCurrentHealthAsPercent() > 0.1f;

            if (healthAccumulator >= 1)
            {
                int healthDelta = Mathf.FloorToInt(healthAccumulator);
                healthAccumulator -= healthDelta;

                ModHealth(healthDelta);
            }

            if (!wasAboveThreshold && GetCurrentHealthAsPercent() > 0.1f)
            {
                cautionManager.HideCaution(TipType.DAMAGED_ROVER);
            }
        }

        // shownIdleWarning is static, so the returned-rover conversation plays once for all
        // rovers, not once per rover.
        if (!shownIdleWarning && !wasIdle && IsIdle())
        {
			dialogueController.ShowConversation("RoverReturned", null);
            shownIdleWarning = true;
        }
    }

    public void MarkAsStuck()
    {
        isStuck = true;

        // Fetches a pooled icon if none is held and shows the stuck state.
        setPooledIcon("stuck");

        tipManager.ShowTip(TipType.STUCK_ROVER, true);
    }

    public void MarkAsUnstuck()
    {
        isStuck = false;
    
		setPooledIcon("Hide");
    }

    public bool IsStuck()
    {
        return isStuck;
    }

    /// <summary>
    /// Clamps health to the range 0 to data.maxHealth. Example: health 95, maxHealth 100 and +10
    /// gives 100.
    /// </summary>
    public void ModHealth(int _amount)
    {
        health += _amount;
        if (health < 0)
        {
            health = 0;
        }

        if (health > data.maxHealth)
        {
            health = data.maxHealth;
        }
    }

    public int GetCurrentHealth()
    {
        return health;
    }

    public bool IsRecalling()
    {
        return isRecalling;
    }

    public float GetCurrentHealthAsPercent()
    {
        // Float division; a maxHealth of 0 is not guarded here.
        return (float)health / (float)data.maxHealth;
    }

    public float GetCurrentSpecialistBonus()
    {
        // Maps the summed skill reduction to a multiplier above 1. Example: skill bonuses 0.1 and
        // 0.2 leave currentSpecialistBonus 0.7, so this returns 1.3.
        return 1f + (1f - currentSpecialistBonus);
    }

    public float GetRawSpecialistBonus()
    {
        return currentSpecialistBonus;
    }

    public void CalculateSpecialistBonus()
    {
        // Starts at 1 and subtracts each assigned specialist's active skill bonus at that skill's
        // current level.
        currentSpecialistBonus = 1f;

        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            if (activeSpecialists[i] != null)
            {
                SpecialistSkill skill = activeSpecialists[i].GetActiveSkill();

                if (skill != null)
                {
                    currentSpecialistBonus -= skill.data.bonuses[skill.curLevel];
                }
            }
        }
    }



    public void AssignToPOI(Vector2 _targetCell, int _width, int _length, POIController _poi)
    {
        // Any new assignment clears the stuck flag, but the icon only changes further down.
        isStuck = false;     // if rover was stuck, mark as unstuck

        // The queue is cleared before the null check, so a null POI leaves the rover with no task.
        actionAgent.ClearActionQueue();

        string analyticsLabel = string.Empty;

        if (_poi == null)
        {
            return;
        }
        else if (_poi.type == POIType.MINING_BOTH || _poi.type == POIType.MINING_METALS || _poi.type == POIType.MINING_SILICAS)
        {
            // Metal, silica and both-resource mining all queue the same mine action; the type only
            // changes the analytics label.
            actionAgent.QueueAction(new RoverMineAction(index, _targetCell));

            analyticsLabel = (_poi.type == POIType.MINING_BOTH ? "Mine Both" : (_poi.type == POIType.MINING_METALS ? "Mine Metals" : "Mine Silicas"));
        }
        else if (_poi.type == POIType.CRASH_RECOVERY)
        {
            // For a crash site, resourceAmount holds the crashed rover's index, set in Crash, and
            // is cast back to an int here.
            actionAgent.QueueAction(new RoverRescueAction(index, _targetCell, (int)_poi.resourceAmount));
            analyticsLabel = "Rescue Rover";
        }
        else if (_poi.type == POIType.RESEARCH)
        {

        }
        else if (_poi.type == POIType.DEBRIS)
        {
            actionAgent.QueueAction(new RoverClearDebrisAction(index, _targetCell, _poi.duration));

            analyticsLabel = "Clear Debris";
        }
        else if (_poi.type == POIType.EXPLORE)
        {
            // Explore is a three-leg trip: the target cell, the garage cell, then the cell one
            // step further along the garage's second coordinate.
            actionAgent.QueueAction(new RoverMoveToPointAction(index, 1, 1, _targetCell, mapController.GetWorldPosFromCell((int)_targetCell.x, (int)_targetCell.y, 1, 1), false));
            Vector2 returnGarage = new Vector2(garageController.cellXCoord, garageController.cellZCoord);
            actionAgent.QueueAction(new RoverMoveToPointAction(index, 1, 1, returnGarage, mapController.GetWorldPosFromCell((int)returnGarage.x, (int)returnGarage.y, 1, 1), false));
			actionAgent.QueueAction(new RoverMoveToPointAction(index, 1, 1, (returnGarage + new Vector2(0, 1)), mapController.GetWorldPosFromCell((int)returnGarage.x, (int)returnGarage.y + 1, 1, 1), false));
 			
            analyticsLabel = "Explore";
        }
        else if ( _poi.type == POIType.MINING_DEUTERIUM )
        {
            actionAgent.QueueAction(new RoverMineDeuteriumAction(index, _targetCell)); 

            analyticsLabel = "Mine Deuterium";
        }


        // Stored so Save can persist it and Load can restore the icon.
        currentPOI = _poi.type;

        // Every non-null POI type, including those that queue no action, shows the Mine icon.
        setPooledIcon("Mine");

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Rover").SetEventAction("Deployed").SetEventLabel(analyticsLabel));
        }
    }

    public void Recall()
    {
        HideProgressBar();
        // isRecalling stays true until CustomUpdate sees the agent has no task.
        isRecalling = true;

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Rover").SetEventAction("Recalled"));
        }

        setPooledIcon("Home");

        actionAgent.ClearActionQueue();
        // The queue is emptied first so the recall action is the only task.
        actionAgent.QueueAction(new RoverRecallAction(index));
    }

    public void Crash()
    {
        // Repeat calls do nothing, so only one crash site component is added and the timer is not
        // reset.
        if (!isCrashed)
        {
            isCrashed = true;
            crashDisplay.SetActive(true);

            // The crashed rover itself becomes a CRASH_RECOVERY point of interest that another
            // rover can be sent to.
            POIController crashSite = gameObject.AddComponent<POIController>();
            crashSite.type = POIType.CRASH_RECOVERY;
            crashSite.hasResources = false;
            // Carries this rover's index for the rescue action built in AssignToPOI.
            crashSite.resourceAmount = index;
            crashSite.duration = gameParams.crash_rescueDuration;

            dialogueController.ShowConversation(crashStartConvoName, null);

            setPooledIcon("Flipped");

            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Disaster").SetEventAction("Began").SetEventLabel("Rover Flip"));
            }

            // Stops path movement and queued work so the rover stays at the crash site.
            GetComponent<PathFollower>().Clear();
            actionAgent.ClearActionQueue();
            elapsedCrashTime = 0;
        }
    }

    public float GetRemainingTimeToRescue()
    {
        // Becomes zero or negative once the window has passed; CustomUpdate removes the rover at
        // that point.
        return gameParams.crash_windowToRescue - elapsedCrashTime;
    }

    public void Rescue()
    {
        // Detaches every assigned specialist, setting its current health to 0 first.
        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            if (activeSpecialists[i] != null)
            {
                activeSpecialists[i].SetCurHealth(0);
                activeSpecialists[i].RemoveFromRover();
            }
        }

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Disaster").SetEventAction("Succeeded").SetEventLabel("Rover Flip"));
        }

        // Rewards come from the crash_* game parameters.
        rewardController.ShowReward("Success!", "You recovered the stranded Specialists!", gameParams.crash_metalReward, gameParams.crash_silicaReward, gameParams.crash_happinessReward);

        dialogueController.ShowConversation(crashSuccessConvoName, null);

        // Both rescue and the timeout end by removing the rover from RoverManager.
        GameObject.FindObjectOfType<RoverManager>().RemoveRover(this);
    }

    public int GetCurrentLevel()
    {
        return curLevel;
    }

    /// <summary>
    /// Shared counter; each Load takes the next value as the rover's index.
    /// </summary>
    public static int idCount = 0;

    /// <summary>
    /// Field order here must match Load. After roverType, Load reads from the name onward.
    /// </summary>
    public void Save(BinaryWriter _writer)
    {
        //Creation Data
        _writer.Write(roverType);
        _writer.Write(gameObject.name);

        _writer.Write(transform.position.x);
        _writer.Write(transform.position.z);

        //Cargo
        _writer.Write(curMetalInCargo);
        _writer.Write(curSilicaInCargo);
        _writer.Write(curDeuteriumInCargo);

        //Current Health
        _writer.Write(health);

        //Specialist Data
        _writer.Write(index);

        //Upgrade Data
        _writer.Write(curLevel);

        //POI Data
        _writer.Write(isCrashed);
        _writer.Write(isUpgrading);
        _writer.Write(elapsedUpgradeTime);

        _writer.Write(elapsedCrashTime);

        _writer.Write((int)currentPOI);

        // Writes one ID per slot, or -1 for an empty one; Load reads back as many entries as the
        // restored level has slots.
        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            _writer.Write(activeSpecialists[i] == null ? -1 : activeSpecialists[i].id);
        }
    }

    /// <summary>
    /// The action queue is written apart from the main record, and SecondaryLoad reads it back.
    /// </summary>
    public void SecondarySave(BinaryWriter _writer)
    {
        actionAgent.Save(_writer);
    }

    public void Load(BinaryReader _reader)
    {
        // Scene references such as mapController must exist before they are used below.
        Initialize();

        // The saved name and index are still read to keep the stream aligned, but both are
        // replaced below.
        gameObject.name = _reader.ReadString();
        float xPos = _reader.ReadSingle();
        float zPos = _reader.ReadSingle();
        transform.position = new Vector3(xPos, transform.position.y, zPos);
        curCell = mapController.GetCellFromWorldPos(transform.position);

        //Cargo
        curMetalInCargo = _reader.ReadInt32();
        curSilicaInCargo = _reader.ReadInt32();
        curDeuteriumInCargo = _reader.ReadInt32();

        //Current Health
        health = _reader.ReadInt32();

        //Specialist Data
        index = _reader.ReadInt32();

        //Custom ID Assignment
        index = idCount;
        // Example: with idCount 2 the rover gets index 2, is named "Rover 3", and idCount becomes
        // 3.
        idCount++;
        
        gameObject.name = "Rover " + (index + 1);
        
        //Upgrade Data
        curLevel = _reader.ReadInt32();

        //POI Data
        isCrashed = _reader.ReadBoolean();
        // Restores upgrade and crash timers, so an in-progress upgrade or rescue window resumes
        // where it stopped.
        isUpgrading = _reader.ReadBoolean();
        elapsedUpgradeTime = _reader.ReadSingle();

        elapsedCrashTime = _reader.ReadSingle();

        currentPOI = (POIType)_reader.ReadInt32();

        // Icon updates run in order: Mine for the listed task types, then Flipped for a crash,
        // then Hide for no POI, so a later call overrides an earlier one.
        if (currentPOI == POIType.MINING_BOTH || currentPOI == POIType.MINING_METALS || currentPOI == POIType.MINING_SILICAS || currentPOI == POIType.DEBRIS || currentPOI == POIType.EXPLORE || currentPOI == POIType.CRASH_RECOVERY)
        {
            setPooledIcon("Mine");
        }

        // Rebuilds the crash site component, because components are not part of the saved data.
        if (isCrashed)
        {
            crashDisplay.SetActive(true);

            POIController crashSite = gameObject.AddComponent<POIController>();
            crashSite.type = POIType.CRASH_RECOVERY;
            crashSite.hasResources = false;
            crashSite.resourceAmount = index;
            crashSite.duration = gameParams.crash_rescueDuration;

            setPooledIcon("Flipped");
        }

        if (currentPOI == POIType.NONE)
        {
            setPooledIcon("Hide");
        }

        //Allocate Specialist slots
        activeSpecialists = new SpecialistController[data.maxSpecialistValues[curLevel]];

        // Slots are sized from the restored curLevel before the IDs are read, so the count matches
        // what Save wrote for that level.
        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            int curAssignedSpecialist = _reader.ReadInt32();
            // IDs with no matching specialist, and -1 entries, leave the slot untouched.
            SpecialistController controller = (curAssignedSpecialist == -1 ? null : specialistManager.GetSpecialistByID(curAssignedSpecialist));
            if (controller != null)
            {
                controller.AssignToRover(this, i, false);
            }
        }

        UpdateDisplayObject();

        CalculateSpecialistBonus();
        CalculateMoveSpeed();
    }

    /// <summary>
    /// Turns off every active variant, then enables one chosen from the current level.
    /// </summary>
    private void UpdateDisplayObject()
    {
        for (int i = 0; i < displayObjects.Length; ++i)
        {
            if (displayObjects[i] != null && displayObjects[i].activeSelf)
            {
                displayObjects[i].SetActive(false);
            }
        }

        // Integer division picks the tier, capped at the last model. Example: levelMod 2 and
        // curLevel 3 give (3+1)/2 = 2.
        int displayIndex = Mathf.Min(Mathf.FloorToInt((curLevel + 1) / levelMod), displayObjects.Length - 1);  
        displayObjects[displayIndex].SetActive(true);
    }

    public void SecondaryLoad(BinaryReader _reader)
    {
        // Uses the index Load assigned, so this must run after Load.
        actionAgent.Load(_reader, index);
    }

    /// <summary>
    /// An out-of-range slot is ignored, but the bonus and speed are still recalculated.
    /// </summary>
    public void AssignSpecialist(SpecialistController _controller, int _slot, bool _fromUser = false)
    {
        if (_slot < activeSpecialists.Length)
        {
            // A specialist already in the slot is detached before the new one takes its place.
            if (activeSpecialists[_slot] != null)
            {
                activeSpecialists[_slot].RemoveFromRover();
            }
            activeSpecialists[_slot] = _controller;
        }

        int assignedCt = 0;

        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            if (activeSpecialists[i] != null)
            {
                ++assignedCt;
            }
        }

        if ( _fromUser && _controller != null && GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Specialist").SetEventAction("Assigned").SetEventLabel("Rover"));
        }

        CalculateSpecialistBonus();
        CalculateMoveSpeed();
    }

    /// <summary>
    /// Applies the level's move-speed multiplier times the base speed to the PathFollower.
    /// </summary>
    private void CalculateMoveSpeed()
    {
        GetComponent<PathFollower>().speed = data.moveSpeedValues[curLevel] * data.baseMoveSpeed;
    }

    public SpecialistController GetSpecialist(int _slot)
    {
        // Out-of-range slots return null instead of throwing.
        return _slot < activeSpecialists.Length ? activeSpecialists[_slot] : null;
    }

    public SpecialistController[] GetSpecialists()
    {
        return activeSpecialists;
    }

    public void RemoveSpecialist(SpecialistController _specialist)
    {
        // Clears every slot holding this specialist, so a duplicate entry is removed too.
        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            if (activeSpecialists[i] == _specialist)
            {
                activeSpecialists[i] = null;
            }
        }

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Specialist").SetEventAction("Unassigned").SetEventLabel("Rover"));
        }

        CalculateSpecialistBonus();
        CalculateMoveSpeed();
    }

    public void RemoveAllSpecialists()
    {
        // Each specialist is detached through its own RemoveFromRover.
        for (int i = 0; i < activeSpecialists.Length; ++i)
        {
            if (activeSpecialists[i] != null)
            {
                activeSpecialists[i].RemoveFromRover();
            }
        }

        CalculateSpecialistBonus();
        CalculateMoveSpeed();
    }

    /// <summary>
    /// Exact opposite of IsTasking. A crashed rover is never idle, and upgrading does not count
    /// either way.
    /// </summary>
    public bool IsIdle()
    {
        return (actionAgent == null || !actionAgent.IsPerformingTask()) && !isCrashed;
    }

    public bool IsTasking()
    {
        // True while a task runs or while crashed; a null agent counts as not tasking.
        return (actionAgent != null && actionAgent.IsPerformingTask()) || isCrashed;
    }

    public bool IsUpgrading()
    {
        return isUpgrading;
    }

    //-- Cargo Management
    public void SetCargo(int _metal, int _silica, int _deuterium)
    {
        // Sets the counts as given, without checks against cargo space.
        curMetalInCargo = _metal;
        curSilicaInCargo = _silica;
        curDeuteriumInCargo = _deuterium;

        if (roverStatusIcon != null)
        {
            // The icon fill is total cargo over the level's cargo space. Example: 10 + 5 + 5 over
            // 40 gives 0.5.
            roverStatusIcon.SetFillAmount((float)(curMetalInCargo + curSilicaInCargo + curDeuteriumInCargo) / (float)data.cargoSpaceValues[curLevel]);
        }
    }

    public void ModCargo(int _metal, int _silica, int _deuterium = 0)
    {
        // Adds the given amounts to the current cargo; deuterium defaults to 0.
        SetCargo(curMetalInCargo + _metal, curSilicaInCargo + _silica, curDeuteriumInCargo + _deuterium);
    }

    /// <summary>
    /// Moves all cargo into the global resources, reports it to missions, and plays a collect
    /// effect for each non-zero type before emptying.
    /// </summary>
    public void DepositCargo()
    {
        resourceController.ModResource(ResourceType.METAL, curMetalInCargo);
        resourceController.ModResource(ResourceType.SILICA, curSilicaInCargo);
        resourceController.ModResource(ResourceType.DEUTERIUM, curDeuteriumInCargo); 
        MissionManager missions = FindObjectOfType<MissionManager>();
        missions.OnResourcesGathered(ResourceType.METAL, curMetalInCargo);
        missions.OnResourcesGathered(ResourceType.SILICA, curSilicaInCargo);
        missions.OnResourcesGathered(ResourceType.DEUTERIUM, curDeuteriumInCargo);

        if (curMetalInCargo > 0)
        {
            feedBackEffect.CollectResource(gameObject, ResourceType.METAL, curMetalInCargo);
        }
        if (curSilicaInCargo > 0)
        {
            feedBackEffect.CollectResource(gameObject, ResourceType.SILICA, curSilicaInCargo);
        }
        if (curDeuteriumInCargo > 0)
        {
            feedBackEffect.CollectResource(gameObject, ResourceType.DEUTERIUM, curDeuteriumInCargo);
        }

        // Cargo is zeroed only after the resource, mission and feedback calls have read it.
        curMetalInCargo = curSilicaInCargo = curDeuteriumInCargo = 0;

        if (roverStatusIcon != null)
        {
            roverStatusIcon.SetFillAmount(0);
        }
    }

    public int GetCargo()
    {
        return curMetalInCargo + curSilicaInCargo + curDeuteriumInCargo;
    }

    public int GetCargoSpace()
    {
        return data.cargoSpaceValues[curLevel];
    }

    public int GetMetalInCargo()
    {
        return curMetalInCargo;
    }

    public int GetSilicaInCargo()
    {
        return curSilicaInCargo;
    }

    public int GetDeuteriumInCargo()
    {
        return curDeuteriumInCargo;
    }

    public int GetRemainingCargoCapacity()
    {
        return GetCargoSpace() - GetCargo();
    }

    public float GetCargoFillPercent()
    {
        // Example: cargo space 50 and remaining capacity 30 give 1 - 0.6 = 0.4.
        return 1 - ((float)GetRemainingCargoCapacity() / (float)data.cargoSpaceValues[curLevel]);
    }

    public void SetProgress(float _amount)
    {
        progressDisplay.fillAmount = _amount;

        // The first call only shows the display, even if the amount is already 0.99 or more.
        if (!progressDisplay.gameObject.activeSelf)
        {
            progressDisplay.gameObject.SetActive(true);
            progressCircle.gameObject.SetActive(true);
            miningEffect.SetActive(true);
        }
        else if (_amount >= 0.99f)
        {
            HideProgressBar();
        }
    }

    public void HideProgressBar()
    {
        progressDisplay.gameObject.SetActive(false);
        progressCircle.gameObject.SetActive(false);
        miningEffect.SetActive(false);
    }

    public int GetNumAssignedSpecialists()
    {
        int count = 0;
        for(int i = 0; i < activeSpecialists.Length; ++i)
        {
            if(activeSpecialists[i] != null)
            {
                ++count;
            }
        }

        return count;
    }

    public int GetMaxSpecialists()
    {
        return activeSpecialists.Length;
    }

    public bool CanUpgrade()
    {
        // Checks only metal and silica against the current level's costs.
        if (resourceController.GetCurResourceCount(ResourceType.METAL) < data.upgradeMetalCosts[curLevel] || resourceController.GetCurResourceCount(ResourceType.SILICA) < data.upgradeSilicaCosts[curLevel])
        {
            return false;
        }
        return true;
    }

    public bool AttemptUpgrade(bool _premium)
    {
        // Requires no upgrade running, an idle rover, and a level below the last. Example: with 4
        // levels, curLevel 0 to 2 may upgrade.
        if (!isUpgrading && IsIdle() && curLevel < data.numUpgradeLevels - 1)
        {
            // The resource check also gates premium upgrades, though premium ones spend no
            // resources.
            if (CanUpgrade())
            {
                if (_premium)
                {
                    // On a failed premium spend the method returns before any state changes.
                    if (!PremiumCurrencyController.SpendAmount(data.upgradePremiumCosts[curLevel])) return false;
                }
                else
                {
                    resourceController.ModResource(ResourceType.METAL, -data.upgradeMetalCosts[curLevel]);
                    resourceController.ModResource(ResourceType.SILICA, -data.upgradeSilicaCosts[curLevel]);
                }

                // From here CustomUpdate's upgrading branch times the upgrade and calls
                // PerformUpgrade.
                isUpgrading = true;
                elapsedUpgradeTime = 0;

                return true;
            }
        }
        return false;
    }

    public float GetUpgradeProgress()
    {
        return elapsedUpgradeTime / data.upgradeTimes[curLevel];
    }

    /// <summary>
    /// Raises the level, reports it for achievements, and resizes the specialist slots before
    /// recalculating the model, bonus and speed.
    /// </summary>
    public void PerformUpgrade()
    {
        curLevel++;
        achievementManager.ReportProgress(AchievementType.UPGRADE_ROVER, curLevel);

        if (data.maxSpecialistValues[curLevel] != activeSpecialists.Length)
        {
            SpecialistController[] temp = activeSpecialists;
            activeSpecialists = new SpecialistController[data.maxSpecialistValues[curLevel]];

            // Copies the old slots, keeping their indices, into the new array.
            for (int i = 0; i < temp.Length; ++i)
            {
                activeSpecialists[i] = temp[i];
            }
        }

        UpdateDisplayObject();

        if ( GoogleAnalyticsV4.instance != null )
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Rover").SetEventAction("Upgraded").SetEventValue(curLevel + 1));
        }

        CalculateSpecialistBonus();
        CalculateMoveSpeed();

        // Cleared last, after the new level's values are applied.
        isUpgrading = false;
        elapsedUpgradeTime = 0; 
    }

    public void UpdateUpgradeTimeLabel(Text _timeLabel)
    {
        // Shows the time left on the current level's upgrade.
        _timeLabel.text = Utility.SecondsToTimeString(data.upgradeTimes[curLevel] - elapsedUpgradeTime);
    }

    /// <summary>
    /// Takes a status icon from the pool on first need, binds it back to this rover, and sets the
    /// named state.
    /// </summary>
    void setPooledIcon(string iconName)
    {
        if (roverStatusIcon == null)
        {
            roverStatusIcon = objectPool.GetObjectOfType("RoverStatusPrefab").GetComponent<RoverStatusIcon>();
            roverStatusIcon.roverController = this;
        }

		roverStatusIcon.SetRoverStatus(iconName);
    }

    public void ReleaseStatusIcon()
    {
        // Drops only the reference; the next setPooledIcon call fetches a fresh icon from the
        // pool.
        roverStatusIcon = null;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Static, so it is shared by every rover instance.
    /// </summary>
    private static bool shownIdleWarning = false;
}
