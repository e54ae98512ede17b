using UnityEngine;
using Xunit;

/// <summary>
/// Disasters in base 1: a Habitat beside a Maintenance Bay, chances and times set through the game parameters.
/// </summary>
public class DisasterTests : BaseSceneTest
{
	GameParameters p;

	BuildingController Spawn(string _prefab, int _x, int _z)
	{
		Run("call MapController.SpawnBuilding " + _x + " " + _z + " Buildings/" + _prefab + " true 0 false 1 1");
		return Find<BuildingManager>().GetControllerInCell(_x, _z);
	}

	BuildingController EnterWithHabitat(float _fireChance, float _decompressionChance)
	{
		EnterBase(1);
		map = Find<MapController>();
		resources = Find<ResourceController>();
		Run("call MapController.ClearArea 56 56 16 16 false");
		p = Find<ParametersManager>().parameters;
		p.fire_constantChance = _fireChance;
		p.decompression_constantChance = _decompressionChance;
		p.buildings_timeBetweenDisasterChecks = 5f;
		p.fire_warningDuration = p.decompression_warningDuration = 30f;
		p.fire_maintenanceToFix = 5;
		return Spawn("HabitatPrefab", 62, 62);
	}

	void Tap(int _x, int _z)
	{
		Run("touch " + At(_x, _z));
		Run("call BuildingRaycaster.TestRay");
	}

	[Fact]
	public void AFireCountsDownAndMaintenanceFromABayInRangePutsItOutWithAReward()
	{
		BuildingController habitat = EnterWithHabitat(2f, 0f);
		BuildingController bay = Spawn("MaintenancePrefab", 63, 62);
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, habitat.GetDisasterType());
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, bay.GetDisasterType());
		Assert.Equal(1, Find<DisasterManager>().GetActiveDisasterCount());
		Run("wait 10");
		DisasterNotificationController warning = Find<DisasterNotificationController>();
		Assert.Equal("00:19", warning.timeLabel.text);
		Assert.True(bay.IsDoneGenerating());

		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		Tap(63, 62);
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, habitat.GetDisasterType());
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
		Run("frames 1");
		Assert.True(Showing("RewardsScreen"));
		Assert.Equal("You put out the fire!", Find<RewardsScreenController>().descriptionLabel.text);
		Run("call RewardsScreenController.Claim");
		Assert.Equal(metal + 150, resources.GetCurResourceCount(ResourceType.METAL));
	}
}
