/*
 * Decides whether a building gets a decompression disaster, either at once through StartIfAble or
 * by a random roll in CheckIfHappened. In both cases it marks the building's disaster type and
 * tells DisasterManager to raise its active count. Both paths share one eligibility filter. The
 * building must not be broken, already in a disaster, or a maintenance building. A building whose
 * prefab name contains RoverBay qualifies only while more than one rover bay exists, and the
 * launch pad never qualifies. The roll's chance starts from a constant, falls with nearby
 * maintenance buildings and specialist skill, and rises with tired specialists.
 */
using System.IO;
using UnityEngine;

public class DecompressionDisaster : MonoBehaviour, IDisaster
{
    private MapController mapController;
    private GameParameters gameParams;
    private BuildingManager buildingManager;
    private DisasterManager disasterManager;

    // Use this for initialization
    void Start ()
    {
        // The references are filled only in Start, so both disaster methods depend on Start having
        // run first.
        mapController = FindObjectOfType<MapController>();
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();
        buildingManager = FindObjectOfType<BuildingManager>();
        disasterManager = FindObjectOfType<DisasterManager>();
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public bool StartIfAble(Object _controller)
    {
        // The cast throws InvalidCastException for anything that is not a BuildingController.
        BuildingController controller = (BuildingController)_controller;
        if (!controller.IsBroken() && !controller.IsInDisasterMode() && !controller.IsMaintenanceBuilding())
        {
            // When this is the only rover bay (count 1), it is left out of disasters.
            if (!controller.prefabName.Contains("RoverBay") || buildingManager.GetBuildingsOfType("Buildings/RoverBayPrefab").Length > 1)
            {
                if (controller.prefabName != "Buildings/LaunchPadPrefab")
                {
                    controller.SetDisasterType(BuildingController.BuildingDisasterType.DECOMPRESSION);
                    disasterManager.OnDisasterStarted();
                    return true;
                }
            }
        }

        return false;
    }

    public bool CheckIfHappened(Object _controller, bool _startIfHappened = true)
    {
        BuildingController controller = (BuildingController)_controller;

        if (!controller.IsBroken() && !controller.IsInDisasterMode() && !controller.IsMaintenanceBuilding())
        {
            if (!controller.prefabName.Contains("RoverBay") || buildingManager.GetBuildingsOfType("Buildings/RoverBayPrefab").Length > 1)
            {
                if (controller.prefabName != "Buildings/LaunchPadPrefab")
                {
                    // The chance is a probability in 0..1 that is compared against Random.Range
                    // below. Each adjustment is added or subtracted in turn, so the result may go
                    // below zero or above one.
                    float chance = gameParams.decompression_constantChance;
                    float cellSize = mapController.GetCellSize();
                    if (controller.maintenanceInfluences != null && controller.maintenanceInfluences.Count > 0)
                    {
                        for (int i = 0; i < controller.maintenanceInfluences.Count; i++)
                        {
                            // effectPercent is 1 at one cell away and falls linearly to 0 at one
                            // cell plus the influence radius in cells. Example: cellSize 2,
                            // distance 6, radius 4 gives (6-2)/(2*4) = 0.5, so effectPercent is
                            // 0.5. Anything closer than one cell gives a value above 1.
                            float effectPercent = 1.0f - Mathf.Min(((controller.transform.position - controller.maintenanceInfluences[i].transform.position).magnitude - cellSize) / (cellSize * controller.maintenanceInfluences[i].GetMaintenanceRadius()), 1.0f);
                            // Each influence subtracts at least the minimum reduction, plus a
                            // share of the min-max gap scaled by effectPercent. Several
                            // maintenance buildings therefore stack.
                            chance -= gameParams.decompression_minMaintenanceChanceReduction + effectPercent * (gameParams.decompression_maxMaintenanceChanceReduction - gameParams.decompression_minMaintenanceChanceReduction);
                        }
                    }

                    SpecialistController[] specialists = controller.GetSpecialists();
                    if (specialists != null)
                    {
                        for (int i = 0; i < specialists.Length; i++)
                        {
                            if (specialists[i] != null)
                            {
                                float per = specialists[i].GetCurrentHealthPercent();
                                // Only specialists at or below the fatigue threshold add risk.
                                // Example: threshold 0.5 and health 0.2 give (0.5-0.2)/0.5 = 0.6,
                                // so the chance grows by min + 0.6*(max-min). Health 0 adds the
                                // full maximum.
                                if (per <= gameParams.decompression_specialistFatigueThreshold)
                                {
                                    chance += gameParams.decompression_minSpecFatigueChance + (gameParams.decompression_maxSpecFatigueChance - gameParams.decompression_minSpecFatigueChance) * ((gameParams.decompression_specialistFatigueThreshold - per) / gameParams.decompression_specialistFatigueThreshold);
                                }

                                SpecialistSkill spec = specialists[i].GetActiveSkill();
                                // Every specialist lowers the chance by its active skill's level
                                // times the per-level reduction. A specialist with no active skill
                                // counts as level 0.
                                chance -= gameParams.decompression_specChanceReductionPerLevel * (spec == null ? 0.0f : spec.curLevel);
                            }
                        }
                    }

                    // A chance of zero or below never triggers, even when Random.Range returns
                    // exactly 0.
                    if (chance > 0.0f && Random.Range(0.0f, 1.0f) < chance)
                    {
                        // With _startIfHappened false, the roll is still reported as true, but the
                        // building and the active count are left untouched.
                        if (_startIfHappened)
                        {
                            controller.SetDisasterType(BuildingController.BuildingDisasterType.DECOMPRESSION);
                            disasterManager.OnDisasterStarted();
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void Save(BinaryWriter _writer)
    {

    }

    public void Load(BinaryReader _reader)
    {

    }
}
