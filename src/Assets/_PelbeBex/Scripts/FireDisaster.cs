/*
 * Decides whether a building catches fire, either at once through StartIfAble or by a random roll
 * in CheckIfHappened. A hit sets the building's disaster type to FIRE and raises DisasterManager's
 * active count. The building must pass a filter: not broken, not in a disaster, not a maintenance
 * building, not the launch pad, and not a rover bay unless more than one rover bay exists. The
 * chance starts at fire_constantChance, drops for each maintenance influence and each specialist
 * skill level, and grows for each specialist at or below the fatigue threshold. No state is saved
 * or loaded.
 */
using System.IO;
using UnityEngine;

public class FireDisaster : MonoBehaviour, IDisaster
{
    private GameParameters gameParams;
    private MapController mapController;
    private BuildingManager buildingManager;
    private DisasterManager disasterManager;

    // Use this for initialization
    void Start()
    {
        // Start fills these references, and both disaster methods rely on them.
        mapController = FindObjectOfType<MapController>();
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();
        buildingManager = FindObjectOfType<BuildingManager>();
        disasterManager = FindObjectOfType<DisasterManager>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public bool StartIfAble(Object _controller)
    {
        // Any object other than a BuildingController makes this cast throw.
        BuildingController controller = (BuildingController)_controller;
        if (!controller.IsBroken() && !controller.IsInDisasterMode() && !controller.IsMaintenanceBuilding())
        {
            // A building with RoverBay in its prefab name is excluded while it is the only rover
            // bay.
            if (!controller.prefabName.Contains("RoverBay") || buildingManager.GetBuildingsOfType("Buildings/RoverBayPrefab").Length > 1)
            {
                if (controller.prefabName != "Buildings/LaunchPadPrefab")
                {
                    controller.SetDisasterType(BuildingController.BuildingDisasterType.FIRE);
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
                    float chance = gameParams.fire_constantChance;
                    float cellSize = mapController.GetCellSize();
                    if (controller.maintenanceInfluences != null && controller.maintenanceInfluences.Count > 0)
                    {
                        for (int i = 0; i < controller.maintenanceInfluences.Count; i++)
                        {
                            // The effect is full at one cell of distance and fades to 0 at one
                            // cell plus radius cells. Example: cellSize 1, distance 3, radius 8
                            // gives (3-1)/8 = 0.25, so effectPercent is 0.75.
                            float effectPercent = 1.0f - Mathf.Min(((controller.transform.position - controller.maintenanceInfluences[i].transform.position).magnitude - cellSize) / (cellSize * controller.maintenanceInfluences[i].GetMaintenanceRadius()), 1.0f);
                            // The reduction runs from fire_minMaintenanceChanceReduction up to the
                            // maximum as effectPercent goes from 0 to 1. Each influence subtracts
                            // separately.
                            chance -= gameParams.fire_minMaintenanceChanceReduction + effectPercent * (gameParams.fire_maxMaintenanceChanceReduction - gameParams.fire_minMaintenanceChanceReduction);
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
                                // Example: threshold 0.4 and health 0.1 give (0.4-0.1)/0.4 = 0.75,
                                // so the fire chance rises by min + 0.75*(max-min).
                                if (per <= gameParams.fire_specialistFatigueThreshold)
                                {
                                    chance += gameParams.fire_minSpecFatigueChance + (gameParams.fire_maxSpecFatigueChance - gameParams.fire_minSpecFatigueChance) * ((gameParams.fire_specialistFatigueThreshold - per) / gameParams.fire_specialistFatigueThreshold);
                                }

                                SpecialistSkill spec = specialists[i].GetActiveSkill();
                                // Higher skill levels lower the chance linearly. A null skill
                                // contributes nothing.
                                chance -= gameParams.fire_specChanceReductionPerLevel * (spec == null ? 0.0f : spec.curLevel);
                            }
                        }
                    }

                    // Random.Range returns a value from 0 to 1, so a chance at or below zero
                    // cannot hit, and a chance above one always does.
                    if (Random.Range(0.0f, 1.0f) < chance)
                    {
                        // When the caller passes false, only the outcome is reported, and nothing
                        // is started or counted.
                        if (_startIfHappened)
                        {
                            controller.SetDisasterType(BuildingController.BuildingDisasterType.FIRE);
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
