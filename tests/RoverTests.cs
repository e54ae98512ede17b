/*
 * Tests rovers at the rover bays of a base with a Command Center: building and rebuilding, mining,
 * clearing debris, drawing deuterium, exploring, recalls, crashes and rescues, upgrades, and what
 * survives a reload or offline time. Each test places bays with Bay, sends rovers to map cells
 * with Deploy, and moves time forward with "wait", CustomUpdate or RoverManager.ResolvePassedTime.
 * Checks read the rover's state, cargo, position and the map's cells. The base starts with 1000
 * metal, so a later 1100 means 100 metal mined and unloaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Rovers of a rover bay south of the Command Center; the metal vein lies north-west of it.
/// </summary>
public class RoverTests : BaseSceneTest
{
	RoverManager Rovers
	{
		get { return Find<RoverManager>(); }
	}

	[Fact]
	public void ARoverBayBuildsItsRoverAndALostOneAgainOverTimeForItsPrice()
	{
		EnterWithCommandCenter();
		RoverController first = Bay();
		// The bay's first rover is numbered 1, with full health, and counts as one ROVERS
		// resource.
		Assert.Equal("Light Rover 1", first.name);
		Assert.Equal(100, first.GetCurrentHealth());
		Assert.Equal(1, resources.GetCurResourceCount(ResourceType.ROVERS));

		Rovers.RemoveRover(first);
		Run("frames 2");
		Assert.Equal(0, resources.GetCurResourceCount(ResourceType.ROVERS));
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("press BuildButton");
		Assert.True(Showing("RoverBuildOverlay"));
		Run("press PurchaseHeavyRoverButton");
		// The heavy rover takes no metal here, while the light rover takes 500 metal and 500
		// silica.
		Assert.Equal(1000, resources.GetCurResourceCount(ResourceType.METAL));
		Run("press PurchaseLightRoverButton");
		Assert.Equal(500, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(500, resources.GetCurResourceCount(ResourceType.SILICA));
		Assert.Contains("roverConstructionOverlay/timeLabel", Run("show"));
		// At 29 s the rover is not yet built and at 31 s it is, so the build time lies between the
		// two.
		Run("wait 29");
		Assert.Empty(Rovers.GetRovers());
		Run("wait 2");
		Assert.Equal(1, resources.GetCurResourceCount(ResourceType.ROVERS));
		Assert.Equal(100, Rovers.GetRovers()[0].GetCurrentHealth());
		// With the bay's rover rebuilt, the build button is no longer active.
		Assert.Equal("no active button BuildButton", Commands.Run("press BuildButton"));
	}

	[Fact]
	public void ACrewedRoverMinesTheVeinIntoItsCargoAndUnloadsAtHome()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Vector3 home = rover.transform.position;
		Deploy(60, 66);
		Assert.False(rover.IsIdle());
		// No notification is shown at the start; it only appears once the rover is home again, as
		// the last assert checks.
		Assert.DoesNotContain("RoverNotification/displayObject", Run("show"));
		Run("wait 6");
		Assert.Equal(new Vector2(60, 66), map.GetCellFromWorldPos(rover.transform.position));
		Assert.True(rover.GetCargo() > 0);
		RoverStatusIcon icon = Find<RoverStatusIcon>();
		Assert.Equal("RoverMineIcon", icon.displayIcon.sprite.name);
		// The icon's fill tracks the rover's cargo fill to three decimal places.
		Assert.Equal(rover.GetCargoFillPercent(), icon.fillDisplay.fillAmount, 3);
		Run("wait 25");
		// After mining, cell 60 66 holds 100 metal, and the base's metal goes from 1000 to 1100
		// once the cargo is unloaded.
		Assert.Equal(100, map.GetMetalAtCell(60, 66));
		Assert.True(rover.IsIdle());
		Assert.Equal(1100, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(0, rover.GetCargo());
		Assert.True((rover.transform.position - home).magnitude < 1f);
		Assert.False(icon.gameObject.activeSelf);
		Assert.Contains("RoverNotification/displayObject/label: 1", Run("show"));
	}

	[Fact]
	public void RoversClearDebrisAndDrawDeuteriumFromAWell()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Run("call MapController.SpawnPrefabAtCell 62 70 1 1 Debris0");
		Assert.NotNull(map.GetObjectAtCell(62, 70));
		Deploy(62, 70);
		Run("wait 20");
		// Debris is still there at 20 s and gone by 30 s, so clearing takes between the two.
		Assert.NotNull(map.GetObjectAtCell(62, 70));
		Run("wait 10");
		Assert.Null(map.GetObjectAtCell(62, 70));

		Run("call MapController.SpawnPrefabAtCell 66 70 1 1 DeuteriumWell");
		// The ten seconds bring the rover home and idle before its next job.
		Run("wait 10");
		Assert.True(rover.IsIdle());
		Deploy(66, 70);
		Run("wait 40");
		Assert.True(rover.IsIdle());
		// One trip to the well brings 100 deuterium to the base.
		Assert.Equal(100, resources.GetCurResourceCount(ResourceType.DEUTERIUM));
	}

	[Fact]
	public void ExploringUncoversTheWayAndComesBack()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Assert.Equal(MapCellVisibilityState.NOT_EXPLORED, map.GetVisibilityStateAtCell(62, 80));
		Run("call MapController.SetHasDebrisAtCell 62 80 false");
		// Drags the view before Deploy picks the unexplored cell 62 80.
		Run("drag 960 700 960 380");
		Deploy(62, 80);
		Run("wait 45");
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(62, 80));
		Assert.True(rover.IsIdle());
	}

	[Fact]
	public void ARecalledRoverComesHomeWithItsCargoAndTheListFollowsIt()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Vector3 home = rover.transform.position;

		// Recalled at once, while still in its bay's cell, it stays at its bay
		Deploy(67, 60);
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("press recallButton");
		Run("wait 2");
		Assert.True(rover.IsIdle());
		Assert.True((rover.transform.position - home).magnitude < 1f);
		Run("call RoverViewController.Hide");

		Deploy(60, 66);
		Run("wait 8");
		Run("call RoverViewController.Show");
		Run("frames 1");
		RoverDisplayListItem row = Find<RoverViewController>().roverMenu.GetComponentInChildren<RoverDisplayListItem>();
		Assert.True(row.recallDisplay.activeSelf);
		// The list row shows the crew's full name and the rover's health as a fill.
		Assert.Equal(rover.GetSpecialist(0).firstName + " " + rover.GetSpecialist(0).lastName, row.specialistNameLabels[0].text);
		Assert.Equal(rover.GetCurrentHealthAsPercent(), row.healthFill.fillAmount);
		int cargo = rover.GetCargo();
		row.recallButton.GetComponent<Button>().Press();
		Assert.True(rover.IsRecalling());
		Assert.Equal("RoverHomeIcon", Find<RoverStatusIcon>().displayIcon.sprite.name);
		Run("wait 10");
		Assert.True(rover.IsIdle());
		Assert.False(rover.IsRecalling());
		// At least the cargo carried at the recall is added to the 1000 metal.
		Assert.True(resources.GetCurResourceCount(ResourceType.METAL) >= 1000 + cargo);
		// Once home, the row goes from its recall state back to editing.
		Assert.True(row.editDisplay.activeSelf);
	}

	[Fact]
	public void ACrashedRoverIsRescuedWithinTheWindow()
	{
		EnterWithCommandCenter();
		RoverController crashed = Bay(58, 58);
		RoverController rescuer = Bay();
		crashed.Crash();
		Run("frames 1");
		Assert.Equal("RoverFlippedIcon", Find<RoverStatusIcon>().displayIcon.sprite.name);
		Vector3 point = Camera.main.WorldToScreenPoint(crashed.transform.position);
		// Deploys by screen point so the crashed rover is picked, as a player taps it, sending the
		// second rover.
		Deploy(point.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + point.y.ToString(System.Globalization.CultureInfo.InvariantCulture), 1);
		Assert.False(rescuer.IsIdle());
		// At 25 s the crashed rover is still on the map, and by 35 s it has been taken away, with
		// the rewards screen shown.
		Run("wait 25");
		Assert.NotNull(Rovers.GetRoverByName(crashed.name));
		Run("wait 10");
		Assert.Null(Rovers.GetRoverByName(crashed.name));
		Assert.True(Showing("RewardsScreen"));
	}

	[Fact]
	public void AfterTheWindowACrashedRoversCrewIsLostWithIt()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		RoverController survivor = Bay(58, 58);
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("call RoverDisplayListItem.ShowSpecialistSelection");
		// Crewing the bay rover leaves one specialist; that specialist is lost along with the
		// rover.
		Crew();
		Assert.Single(Find<SpecialistManager>().GetSpecialists());
		rover.Crash();
		// 599 s of updates keep the crashed rover, and one more second removes it. The window is
		// therefore 600 s.
		Run("call RoverController.CustomUpdate 599");
		Assert.Equal(2, Rovers.GetRovers().Length);
		Run("call RoverController.CustomUpdate 1");
		Run("frames 1");
		Assert.Equal(new[] { survivor }, Rovers.GetRovers());
		Assert.Empty(Find<SpecialistManager>().GetSpecialists());

		// The bay builds a new rover: it takes a number of its own, and the crewed survivor is the one sent
		Run("call ResourceController.SetResource POWER 500");
		Run("wait 31");
		RoverController rebuilt = Rovers.GetRovers()[1];
		Assert.Equal("Light Rover 3", rebuilt.name);
		Run("call RoverViewController.Hide");
		Deploy(60, 66);
		Assert.False(survivor.IsIdle());
		Assert.True(rebuilt.IsIdle());
	}

	[Fact]
	public void AnUpgradePaysAndTakesItsTimeOrIsSkippedForPremiumCurrency()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("call RoverDisplayListItem.TriggerUpgrade");
		Assert.True(Showing("UpgradeOverlay"));
		Run("call UpgradeOverlayController.SoftUpgrade");
		// The soft upgrade takes 200 metal at once (1000 → 800) and only raises the level after
		// 59–61 s.
		Assert.Equal(800, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.True(rover.IsUpgrading());
		Run("wait 59");
		Assert.Equal(0, rover.GetCurrentLevel());
		Run("wait 2");
		Assert.Equal(1, rover.GetCurrentLevel());
		Assert.Equal(2, rover.GetMaxSpecialists());
		Assert.Equal(2.5f, rover.GetComponent<PathFollower>().speed);

		Run("call RoverDisplayListItem.TriggerUpgrade");
		Run("call UpgradeOverlayController.SoftUpgrade");
		// The first skip fails for lack of premium currency and leaves the level at 1. With 10
		// more currency it succeeds.
		Run("call RoverDisplayListItem.TriggerPremiumSkip");
		Run("call PremiumSkipController.PurchaseSkip");
		Assert.Equal(1, rover.GetCurrentLevel());
		Run("call PremiumCurrencyController.IncreaseAmount 10");
		Run("call PremiumSkipController.PurchaseSkip");
		Assert.Equal(2, rover.GetCurrentLevel());
		Assert.Equal(3, rover.GetMaxSpecialists());
	}

	[Fact]
	public void RoversTheirCargoCrewAndQueuedWorkSurviveALoadAndAdvanceOffline()
	{
		EnterWithCommandCenter();
		Bay();
		Vector3 home = Bay(58, 58).transform.position;
		// The third argument makes the bay at 58 58 the rover sent, so index 1 in GetRovers is the
		// working one.
		Deploy(60, 66, 1);
		Run("wait 8");
		RoverController rover = Rovers.GetRovers()[1];
		string crew = rover.GetSpecialist(0).firstName;
		Assert.True(rover.GetCargo() > 0);
		// Losing focus saves the base, and EnterBase(1) loads it back.
		Run("focus off");

		EnterBase(1);
		map = Find<MapController>();
		rover = Rovers.GetRovers()[1];
		Assert.Equal(2, Rovers.GetRovers().Length);
		Assert.Equal(crew, rover.GetSpecialist(0).firstName);
		Assert.Null(Rovers.GetRovers()[0].GetSpecialist(0));
		Assert.True(rover.GetCargo() > 0);
		Assert.False(rover.IsIdle());
		// 60 s of offline time finishes the trip, so the cargo is unloaded and the rover is home,
		// as in the online run.
		Run("call RoverManager.ResolvePassedTime 60");
		Assert.True(rover.IsIdle());
		Assert.Equal(1100, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(100, map.GetMetalAtCell(60, 66));
		Assert.True((rover.transform.position - home).magnitude < 1f);
	}

	[Fact]
	public void ARoverWithoutCrewCannotBeDeployedNorUpgradedWhileWorkingOrShortOfResources()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Run("pinch 960 540 -400");
		Tap(60, 66);
		POIOverlayController popup = Find<POIOverlayController>();
		popup.showRoverButton.Press();
		Run("frames 1");
		popup.roverMenu.GetComponentInChildren<RoverDisplayListItem>().selectButton.GetComponent<Button>().Press();
		// The specialist picker is closed without choosing anyone, so the rover has no crew and
		// its deploy button stays disabled.
		Run("press CloseButton 2");
		Run("frames 1");
		Assert.False(Showing("SpecialistSelectionOverlay"));
		Assert.False(popup.deployButton.interactable);
		popup.deployButton.Press();
		Assert.True(rover.IsIdle());
		Run("pinch 960 540 400");
		Assert.False(Find<PlayerController>().IsInSkyView());

		Run("call ResourceController.SetResource METAL 100");
		Assert.False(rover.AttemptUpgrade(false));
		Run("call ResourceController.SetResource METAL 1000");
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("call RoverDisplayListItem.TriggerUpgrade");
		// With no premium currency the premium upgrade does nothing: level 0 and 1000 metal stay.
		Run("call UpgradeOverlayController.PremiumUpgrade");
		Assert.Equal(0, rover.GetCurrentLevel());
		Assert.Equal(1000, resources.GetCurResourceCount(ResourceType.METAL));
		Run("call UpgradeOverlayController.Hide");
		Deploy(60, 66);
		// Once deployed, the crewed rover cannot upgrade, and no metal is taken.
		Assert.False(rover.AttemptUpgrade(false));
		Assert.Equal(1000, resources.GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void AWorkingRoverCrashesAndAnotherRoverRescuesItsCrewForAReward()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Bay(66, 58);
		// A chance above 1, with disaster checks every 3 s, is expected to crash the deployed
		// rover at the first check, just before 3.1 s.
		Find<RoverCrashDisaster>().crashChance = 2f;
		Find<ParametersManager>().parameters.buildings_timeBetweenDisasterChecks = 3f;
		Deploy(60, 66);
		Run("wait 3.1");
		Assert.True(rover.crashDisplay.activeSelf);
		// Set back to 0 so the rescuer cannot crash too.
		Find<RoverCrashDisaster>().crashChance = 0f;
		Vector2 cell = map.GetCellFromWorldPos(rover.transform.position);
		Deploy((int)cell.x, (int)cell.y, 1);
		Run("wait 60");
		Assert.True(rover == null);
		Assert.Equal("You recovered the stranded Specialists!", Find<RewardsScreenController>().descriptionLabel.text);
	}

	[Fact]
	public void PassedTimeInShortStepsBringsARoverOntoItsCell()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Run("call MapController.SpawnPrefabAtCell 63 63 1 1 Debris0");
		Deploy(63, 63);
		for (int i = 0; i < 12; i++)
		{
			// Twelve steps of 0.25 s add up to 3 s, and the rover must land exactly on the cell's
			// center, within 0.01.
			Run("call RoverManager.ResolvePassedTime 0.25");
		}
		Assert.True((rover.transform.position - map.GetCenterOfCell(63, 63)).magnitude < 0.01f);
	}

	[Fact]
	public void ATrappedRoverRecalledInItsOwnCellStaysHomeWhenTheMapChanges()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Vector3 home = rover.transform.position;
		// These four cells surround 63 61 on every side, which boxes in the bay's rover so the
		// path to 60 66 makes it stuck.
		foreach (string cell in new[] { "62 61", "64 61", "63 62", "63 60" })
		{
			Run("call MapController.SetHasDebrisAtCell " + cell + " true");
		}
		Deploy(60, 66);
		Run("frames 2");
		Assert.True(rover.IsStuck());
		Run("call RoverController.Recall");
		Run("frames 2");
		Assert.True(rover.IsIdle());
		Assert.False(rover.GetComponent<PathFollower>().IsTrapped());

		// Opening one side and changing the map elsewhere must not send the recalled rover out
		// again; after 3 s it is still home.
		Run("call MapController.SetHasDebrisAtCell 63 62 false");
		Run("call MapController.SpawnPrefabAtCell 70 70 1 1 Debris0");
		Run("wait 3");
		Assert.True((rover.transform.position - home).magnitude < 1f);
	}

	[Fact]
	public void ADeuteriumWellTakesOnlyACrewedRoverAndADryOneSendsItHomeOffline()
	{
		EnterWithCommandCenter();
		RoverController rover = Bay();
		Vector3 home = rover.transform.position;
		Run("call MapController.SpawnPrefabAtCell 66 70 1 1 DeuteriumWell");
		Run("pinch 960 540 -400");
		Tap(66, 70);
		POIOverlayController popup = Find<POIOverlayController>();
		popup.showRoverButton.Press();
		Run("frames 1");
		// Deploy stays disabled until a rover is chosen, and choosing an uncrewed one still leaves
		// the rover idle.
		Assert.False(popup.deployButton.interactable);
		popup.roverMenu.GetComponentInChildren<RoverDisplayListItem>().selectButton.GetComponent<Button>().Press();
		Run("press CloseButton 2");
		Run("frames 1");
		popup.deployButton.Press();
		Assert.True(rover.IsIdle());

		// The well runs dry before the rover gets there: the passed time brings it home
		Deploy(66, 70);
		// The well is emptied before the rover gets there; 120 s of offline time must bring it
		// home idle.
		Run("call DeuteriumWellController.TakeDeuterium 100");
		Run("call RoverManager.ResolvePassedTime 120");
		Assert.True(rover.IsIdle());
		Assert.True((rover.transform.position - home).magnitude < 1f);
	}

	[Fact]
	public void ACrashedRoverIsStillOnItsBackAndRescuedAfterALoad()
	{
		EnterWithCommandCenter();
		RoverController crashed = Bay(58, 58);
		Bay();
		Deploy(60, 66);
		crashed.Crash();
		Run("frames 1");
		Run("focus off");

		EnterBase(1);
		crashed = Rovers.GetRovers()[0];
		// The crash, saved before the reload, still shows on the rover and on its status icon
		// after EnterBase.
		Assert.True(crashed.crashDisplay.activeSelf);
		Assert.Equal("RoverFlippedIcon", Find<RoverStatusIcon>().displayIcon.sprite.name);
		Vector3 point = Camera.main.WorldToScreenPoint(crashed.transform.position);
		Deploy(point.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + point.y.ToString(System.Globalization.CultureInfo.InvariantCulture), 1);
		Run("wait 35");
		Assert.Null(Rovers.GetRoverByName(crashed.name));
		Assert.True(Showing("RewardsScreen"));
	}
}
