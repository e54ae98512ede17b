/*
 * Tests building disasters under tuned parameters. EnterWithHabitat enters base 1, clears the
 * area, writes fire and decompression chances, a 5-second check interval and 30-second warnings
 * into the live GameParameters, and spawns a habitat at 62,62; Spawn adds further buildings the
 * same way. Disasters stay off until SetDisastersActive true, and storms start through
 * SandstormDisaster commands, so each test controls when the first check or storm happens. The
 * tests then read disaster type, broken state, the active disaster count and the reward screens as
 * time passes, across save and load and passed time.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Disasters in base 1: a Habitat beside a Maintenance Bay, chances and times set through the game parameters.
/// </summary>
public class DisasterTests : BaseSceneTest
{
	/// <summary>
	/// The live parameters object, so writes through it change the running game; it is fetched
	/// again after each EnterBase before further writes.
	/// </summary>
	GameParameters p;

	BuildingController Spawn(string _prefab, int _x, int _z)
	{
		Run("call MapController.SpawnBuilding " + _x + " " + _z + " Buildings/" + _prefab + " true 0 false 1 1");
		Run("frames 1");
		return Find<BuildingManager>().GetControllerInCell(_x, _z);
	}

	BuildingController EnterWithHabitat(float _fireChance, float _decompressionChance)
	{
		EnterBase(1);
		map = Find<MapController>();
		resources = Find<ResourceController>();
		Run("call MapController.ClearArea 56 56 16 16 false");
		p = Find<ParametersManager>().parameters;
		// A chance of 2 is used where a test expects a disaster at the first check, and 0 where
		// none is wanted.
		p.fire_constantChance = _fireChance;
		p.decompression_constantChance = _decompressionChance;
		p.buildings_timeBetweenDisasterChecks = 5f;
		p.fire_warningDuration = p.decompression_warningDuration = 30f;
		p.fire_maintenanceToFix = 5;
		return Spawn("HabitatPrefab", 62, 62);
	}

	[Fact]
	public void AFireCountsDownAndMaintenanceFromABayInRangePutsItOutWithAReward()
	{
		BuildingController habitat = EnterWithHabitat(2f, 0f);
		BuildingController bay = Spawn("MaintenancePrefab", 63, 62);
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		// The first check falls at 5 seconds, so 5.1 is just past it.
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, habitat.GetDisasterType());
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, bay.GetDisasterType());
		Assert.Equal(1, Find<DisasterManager>().GetActiveDisasterCount());
		Run("wait 10");
		DisasterNotificationController warning = Find<DisasterNotificationController>();
		// The fire began near 5 seconds, so at 15.1 about 19.9 of its 30-second warning are left,
		// shown as 00:19.
		Assert.Equal("00:19", warning.timeLabel.text);
		Assert.True(bay.IsDoneGenerating());

		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		// Tapping the bay once it is done generating puts out the fire in its area.
		Tap(63, 62);
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, habitat.GetDisasterType());
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
		Run("frames 1");
		Assert.True(Showing("RewardsScreen"));
		Assert.Equal("You put out the fire!", Find<RewardsScreenController>().descriptionLabel.text);
		Run("call RewardsScreenController.Claim");
		// Claiming the reward adds 150 metal.
		Assert.Equal(metal + 150, resources.GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void AMaintenanceBayLooksAfterTheBuildingsInItsAreaButNotItself()
	{
		BuildingController habitat = EnterWithHabitat(0f, 0f);
		BuildingController bay = Spawn("MaintenancePrefab", 63, 62);
		MaintenanceController maintenance = bay.GetComponent<MaintenanceController>();
		Assert.Contains(maintenance, habitat.maintenanceInfluences);
		// The bay influences the habitat beside it but not itself.
		Assert.DoesNotContain(maintenance, bay.maintenanceInfluences);
	}

	[Fact]
	public void ADemolishedMaintenanceBaySparesNoBuildingFromFires()
	{
		BuildingController habitat = EnterWithHabitat(1.5f, 0f);
		// Both reductions of 2 are larger than the 1.5 chance; the fire at 5.1 shows that the
		// demolished bay no longer spares the habitat.
		p.fire_minMaintenanceChanceReduction = p.fire_maxMaintenanceChanceReduction = 2f;
		Spawn("MaintenancePrefab", 63, 62);
		Tap(63, 62);
		Run("call BuildingViewController.Demolish");
		Run("frames 1");
		Assert.Null(Find<BuildingManager>().GetControllerInCell(63, 62));
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, habitat.GetDisasterType());
	}

	[Fact]
	public void AnUnfixedDecompressionBreaksTheBuildingAndFixRebuildsIt()
	{
		BuildingController habitat = EnterWithHabitat(0f, 2f);
		int cap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		Assert.Equal(BuildingController.BuildingDisasterType.DECOMPRESSION, habitat.GetDisasterType());
		Run("wait 30");
		Assert.True(habitat.IsBroken());
		Assert.Equal(cap - 10, resources.GetMaxResourceCount(ResourceType.POPULATION));
		// Left unhandled through its 30-second warning, decompression breaks the habitat, takes
		// back its 10 cap and ends as an active disaster.
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
		Run("wait 20");
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, habitat.GetDisasterType());

		// Disasters are turned off so none starts during the rebuild; calling Fix starts
		// construction, and 20.2 seconds finishes it and restores the cap.
		Run("call BuildingManager.SetDisastersActive false");
		habitat.Fix();
		Assert.True(habitat.IsConstructing());
		Run("wait 20.2");
		Assert.False(habitat.IsBroken() || habitat.IsConstructing());
		Assert.Equal(cap, resources.GetMaxResourceCount(ResourceType.POPULATION));
	}

	[Fact]
	public void ASandstormDustsSolarPanelsWhichMaintenanceClearsAndEndsWithAReward()
	{
		EnterWithHabitat(0f, 0f);
		BuildingController solar = Spawn("SolarPrefab", 61, 62);
		Spawn("MaintenancePrefab", 62, 61);
		p.storm_minTimeBetween = 5f;
		p.storm_maxTimeBetween = 6f;
		p.storm_minDuration = p.storm_maxDuration = 20f;
		p.storm_solarPanelDustPerSecond = 0.45f;
		p.storm_maxSolarPanelDust = 20f;
		Run("call SandstormDisaster.SetCanRandomlyHappen true");
		// The gap between storms is 5 to 6 seconds, so by 10.1 seconds a storm is running.
		Run("wait 10.1");
		Assert.True(Find<SandstormDisaster>().IsHappening());
		// Random storms are switched off again so a second one does not begin.
		Run("call SandstormDisaster.SetCanRandomlyHappen false");
		Assert.Equal(1, Find<DisasterManager>().GetActiveDisasterCount());
		Run("wait 20");
		Assert.Equal(BuildingController.BuildingDisasterType.STORM, solar.GetDisasterType());
		// Dust at 0.45 per second over 20 seconds comes to 9 of the maximum 20, a fill of 0.45;
		// the panel stays marked STORM after the storm ends.
		Assert.Equal(0.45f, Find<DisasterNotificationController>().fill.fillAmount, 2);
		Assert.Equal("You survived the sandstorm!", Find<RewardsScreenController>().descriptionLabel.text);
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());

		Tap(61, 62);
		Run("wait 5");
		// With the dust still on it after the tap, generation progress only reaches 0.31 to 0.33
		// in 5 seconds.
		Assert.InRange(solar.GetResourceGenProgress(), 0.31f, 0.33f);
		Tap(62, 61);
		Run("wait 10");
		// A second tap on the bay after 10 seconds clears the dust from the panel.
		Tap(62, 61);
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, solar.GetDisasterType());
		Run("call RewardsScreenController.Claim");
	}

	[Fact]
	public void TheUrgentMusicCrossfadesInWhileADisasterIsOnAndBackAfter()
	{
		EnterWithHabitat(0f, 0f);
		AudioManager audio = Find<AudioManager>();
		Run("call SandstormDisaster.StartStorm 10");
		Run("wait 1");
		Assert.Equal(0.5f, audio.backgroundMusic.volume, 1);
		Assert.Equal(0.5f, audio.urgentBackgroundMusic.volume, 1);
		// The crossfade is halfway at 1 second and complete by 2.1; by 13.1 seconds the 10-second
		// storm is over and the normal music is back at full volume.
		Run("wait 1.1");
		Assert.Equal(0f, audio.backgroundMusic.volume);
		Assert.Equal(1f, audio.urgentBackgroundMusic.volume);
		Run("wait 11");
		Assert.Equal(1f, audio.backgroundMusic.volume);
		Assert.Equal(0f, audio.urgentBackgroundMusic.volume);
	}

	[Fact]
	public void DisastersInProgressSurviveSaveAndLoadAndOfflineTimeOnlyQueuesNewOnes()
	{
		BuildingController habitat = EnterWithHabitat(2f, 0f);
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		Run("call SandstormDisaster.StartStorm 100");
		// A fire and a 100-second storm are both running when the focus-loss save is written.
		Run("focus off");

		EnterBase(1);
		BuildingManager manager = Find<BuildingManager>();
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, manager.GetControllerInCell(62, 62).GetDisasterType());
		Assert.True(Find<SandstormDisaster>().IsHappening());
		Assert.Equal(2, Find<DisasterManager>().GetActiveDisasterCount());

		p = Find<ParametersManager>().parameters;
		p.fire_constantChance = 2f;
		p.buildings_timeBetweenDisasterChecks = 5f;
		BuildingController other = Spawn("HabitatPrefab", 66, 62);
		Run("call BuildingManager.ResolvePassedTime 5");
		// Five seconds of passed time with fire chance 2 still sets no fire on the new habitat,
		// because offline time only queues disasters.
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, other.GetDisasterType());
		// With regular checks pushed out to 1000 seconds, the fire that appears within 71 seconds
		// comes from the queue.
		p.buildings_timeBetweenDisasterChecks = 1000f;
		Run("wait 71");
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, other.GetDisasterType());
	}

	[Fact]
	public void MaintenanceBaysLaunchPadsBrokenBuildingsAndBuildingsNearABayAreSpared()
	{
		BuildingController near = EnterWithHabitat(1.5f, 0f);
		p.fire_minMaintenanceChanceReduction = p.fire_maxMaintenanceChanceReduction = 2f;
		BuildingController bay = Spawn("MaintenancePrefab", 63, 62);
		BuildingController pad = Spawn("LaunchPadPrefab", 70, 70);
		BuildingController far = Spawn("HabitatPrefab", 58, 70);
		Run("call BuildingManager.SetDisastersActive true");
		Run("wait 5.1");
		// Only the habitat at 58,70 burns; the habitat in the bay's area, the bay and the launch
		// pad are spared.
		Assert.Equal(BuildingController.BuildingDisasterType.FIRE, far.GetDisasterType());
		foreach (BuildingController spared in new[] { near, bay, pad })
		{
			Assert.Equal(BuildingController.BuildingDisasterType.NONE, spared.GetDisasterType());
		}
		Run("wait 30");
		// Left unhandled, it breaks after the 30-second warning and is no longer a disaster 10
		// seconds later.
		Assert.True(far.IsBroken());
		Run("wait 10");
		Assert.Equal(BuildingController.BuildingDisasterType.NONE, far.GetDisasterType());
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
	}

	[Fact]
	public void ASolarPanelFailsAtTheMostDustWhileTheStormGoesOn()
	{
		EnterWithHabitat(0f, 0f);
		BuildingController solar = Spawn("SolarPrefab", 61, 62);
		p.storm_maxSolarPanelDust = 5f;
		Run("call SandstormDisaster.StartStorm 20");
		Run("wait 5.1");
		// With a dust maximum of 5, the panel breaks within 5.1 seconds while the storm stays
		// active.
		Assert.True(solar.IsBroken());
		Assert.Equal(1, Find<DisasterManager>().GetActiveDisasterCount());
		Run("wait 15");
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
		// Another OnDisasterEnded after the count reached 0 must not push it below zero.
		Find<DisasterManager>().OnDisasterEnded();
		Assert.Equal(0, Find<DisasterManager>().GetActiveDisasterCount());
	}

	[Fact]
	public void PassedTimeDoesNotBreakASolarPanelInAStorm()
	{
		EnterWithHabitat(0f, 0f);
		BuildingController solar = Spawn("SolarPrefab", 61, 62);
		Run("call SandstormDisaster.StartStorm 20");
		Run("frames 2");
		Assert.Equal(BuildingController.BuildingDisasterType.STORM, solar.GetDisasterType());
		Run("call BuildingManager.ResolvePassedTime 5");
		// Resolving 5 seconds of passed time leaves the panel unbroken, still marked STORM.
		Assert.False(solar.IsBroken());
		Assert.Equal(BuildingController.BuildingDisasterType.STORM, solar.GetDisasterType());
	}
}
