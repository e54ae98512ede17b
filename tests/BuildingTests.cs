/*
 * Provides a base-scene harness and the building tests that use it. BaseSceneTest enters base 1,
 * clears a 16-cell square at 56,56 and spawns a Command Center at 64,64. Its helpers turn cells
 * into screen points and send touch, drag and pinch commands as a player would. Place, Build, Bay,
 * Deploy and Crew chain these steps to open menus, press cards, drag the preview, confirm, and
 * crew a rover. BuildingTests checks cost, build time, power, taps, save and load, unlock popups,
 * and that building data round-trips through bytes. Every helper reads map, so map must be set
 * first by EnterWithCommandCenter or an equivalent setup.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests inside a base (base 1, so that no tutorial runs), with the Command Center in the middle of the map.
/// </summary>
public abstract class BaseSceneTest : GameTest
{
	/// <summary>
	/// Set by EnterWithCommandCenter; tests that enter a base some other way, such as reload tests
	/// and DisasterTests, assign it themselves.
	/// </summary>
	protected MapController map;
	protected ResourceController resources;

	protected void EnterWithCommandCenter()
	{
		EnterBase(1);
		map = Find<MapController>();
		resources = Find<ResourceController>();
		// Clears the square around the Command Center's cell so that placements start on empty
		// ground.
		Run("call MapController.ClearArea 56 56 16 16 false");
		Run("call MapController.SpawnBuilding 64 64 Buildings/CommandCenterPrefab true 0 false 2 2");
		// Two frames let the spawn settle before tests read the map or buildings.
		Run("frames 2");
	}

	/// <summary>The screen point over the centre of a cell, as "x y".</summary>
	protected string At(int _x, int _z)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(map.GetCenterOfCell(_x, _z));
		// Invariant culture keeps the command text the same under any current culture, so a
		// coordinate such as 960.5 is never written as 960,5.
		return point.x.ToString(CultureInfo.InvariantCulture) + " " + point.y.ToString(CultureInfo.InvariantCulture);
	}

	protected SnapToMapGrid Preview()
	{
		// Only the enabled SnapToMapGrid counts as the preview. Array.Find returns null when none
		// is enabled, which tests use to check that no preview appeared.
		return System.Array.Find(UnityEngine.Object.FindObjectsOfType<SnapToMapGrid>(), s => s.enabled);
	}

	/// <summary>Opens the build menu, taps the building's card and drags the preview from where it shows up onto the cell.</summary>
	protected void Place(string _prefab, int _x, int _z)
	{
		Run("call NewBuildingViewController.ShowBuildingMenu");
		Run("frames 1");
		// The card is found by prefab path, so pressing it does not depend on the order of cards
		// in the menu.
		Find<HorizontalScrollMenu>().GetButtonByPrefab("Buildings/" + _prefab).GetComponent<UnityEngine.UI.Button>().Press();
		Run("frames 1");
		DragPreview(_x, _z);
	}

	protected void DragPreview(int _x, int _z)
	{
		// The drag must start on the preview, so the preview's cell is derived from its world
		// position and turned back into a screen point.
		Vector2 start = map.GetCellFromWorldPos(Preview().transform.position);
		Run("drag " + At((int)start.x, (int)start.y) + " " + At(_x, _z));
	}

	protected BuildingController Build(string _prefab, int _x, int _z)
	{
		Place(_prefab, _x, _z);
		Run("call NewBuildingViewController.ConfirmPurchase");
		// Returns whatever controller holds the target cell after confirming, which may be null if
		// the placement was refused.
		return Find<BuildingManager>().GetControllerInCell(_x, _z);
	}

	protected void Tap(int _x, int _z)
	{
		Run("touch " + At(_x, _z));
	}

	/// <summary>A finished rover bay at the cell, its first rover built at once.</summary>
	protected RoverController Bay(int _x = 62, int _z = 58)
	{
		Run("call MapController.SpawnBuilding " + _x + " " + _z + " Buildings/RoverBayPrefab true 0 false 2 2");
		// The unlock screen is hidden before the rover list is read.
		Run("call UnlockDisplayController.Hide");
		Run("frames 2");
		return Find<RoverManager>().GetRovers().Last();
	}

	/// <summary>Picks the rover in a tapped cell's popup; a rover without crew gets a new recruit dropped in its first seat.</summary>
	protected void Deploy(int _x, int _z, int _rover = 0)
	{
		// Zooms out to sky view first, because point-of-interest popups are opened by taps in that
		// view.
		Run("pinch 960 540 -400");
		Deploy(At(_x, _z), _rover);
	}

	protected void Deploy(string _screenPoint, int _rover)
	{
		Run("touch " + _screenPoint);
		POIOverlayController popup = Find<POIOverlayController>();
		popup.showRoverButton.Press();
		Run("frames 1");
		// _rover indexes the rover list items in display order, and an index past the end throws.
		popup.roverMenu.GetComponentsInChildren<RoverDisplayListItem>()[_rover].selectButton.GetComponent<Button>().Press();
		// Crew acts only if the crew overlay opened, so a rover that already has crew goes
		// straight to deploy.
		Crew();
		Run("frames 1");
		popup.deployButton.Press();
		Run("frames 1");
	}

	/// <summary>A new recruit dropped in the first seat of the rover whose crew overlay is showing.</summary>
	protected void Crew()
	{
		BuildingInfoOverlayController crew = Find<BuildingInfoOverlayController>();
		if (crew.IsShowing())
		{
			// Population is added before the recruit list opens; the shown recruit is then
			// selected and hired.
			Run("call ResourceController.ModResource POPULATION 5 false");
			Run("frames 2");
			Run("call SpecialistViewController.ShowRecruits");
			Run("frames 1");
			Run("call SpecialistDisplayListItem.ToggleSelected");
			Run("call SpecialistRecruitController.RecruitSpecialist");
			// Refresh puts the new recruit into the overlay's list before the drop onto a seat is
			// simulated.
			crew.Refresh();
			// Simulates the drop by checking the first list item against seat 0 directly, with no
			// drag command.
			crew.CheckSpecialistSelectionDragPosition(crew.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), crew.specialistSlotControllers[0]);
			Run("call BuildingInfoOverlayController.Hide");
		}
	}
}

public class BuildingTests : BaseSceneTest
{
	[Fact]
	public void APlacedHabitatIsPaidForBuiltOverTimeAndRaisesThePopulationCapOnce()
	{
		EnterWithCommandCenter();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		int cap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Place("HabitatPrefab", 62, 62);
		Run("call NewBuildingViewController.ConfirmPurchase");
		// A habitat costs 50 metal, which is charged when the purchase is confirmed.
		Assert.Equal(metal - 50, resources.GetCurResourceCount(ResourceType.METAL));
		// The cell becomes impassable as soon as the building is placed, before construction ends.
		Assert.Equal(MapCellPathState.IMPASSABLE, map.GetPathStateAtCell(62, 62));
		BuildingController habitat = Find<BuildingManager>().GetControllerInCell(62, 62);
		Assert.True(habitat.IsConstructing());
		Run("wait 9");
		// The habitat is still building at 9 seconds and finished by 11, so its build time lies
		// between the two.
		Assert.True(habitat.IsConstructing());
		Run("wait 2");
		Assert.False(habitat.IsConstructing());
		Run("wait 1");
		// The population cap rises by 10 one second after completion.
		Assert.Equal(cap + 10, resources.GetMaxResourceCount(ResourceType.POPULATION));
	}

	[Fact]
	public void LockedOrUnaffordableBuildingsAreRefused()
	{
		EnterWithCommandCenter();
		Run("call NewBuildingViewController.ShowBuildingMenu");
		Run("frames 1");
		HorizontalScrollMenu menu = Find<HorizontalScrollMenu>();
		menu.GetButtonByPrefab("Buildings/GreenhousePrefab").GetComponent<UnityEngine.UI.Button>().Press();
		// Greenhouse starts locked, so pressing its card gives no preview.
		Assert.Null(Preview());
		Run("call ResourceController.SetResource METAL 10");
		GameObject habitatCard = menu.GetButtonByPrefab("Buildings/HabitatPrefab");
		habitatCard.GetComponent<UnityEngine.UI.Button>().Press();
		Assert.Null(Preview());
		// With 10 metal the 50-metal habitat is unaffordable: no preview appears, and the card's
		// animator gets the CanNotBuy trigger.
		Assert.True(habitatCard.GetComponent<Animator>().IsTriggerSet("CanNotBuy"));
	}

	[Fact]
	public void OnlyExploredFreeCellsInTheCommandCentersAreaCanBeBuiltOnAndCancellingLeavesNothing()
	{
		EnterWithCommandCenter();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		// Each of these cells must refuse the habitat; 64,64 is the Command Center's own cell, and
		// 72,64 and 75,64 lie past the cleared square.
		foreach (int[] cell in new[] { new[] { 75, 64 }, new[] { 72, 64 }, new[] { 64, 64 } })
		{
			Place("HabitatPrefab", cell[0], cell[1]);
			Assert.False(Preview().CanBeBuilt());
			Run("call NewBuildingViewController.ConfirmPurchase");
			// Confirming a preview that cannot be built charges nothing, and cancelling must
			// remove the preview.
			Assert.Equal(metal, resources.GetCurResourceCount(ResourceType.METAL));
			Run("call NewBuildingViewController.CancelPurchase");
			Run("frames 1");
			Assert.Null(Preview());
		}
		// Only the Command Center remains, and the UI stays in the new building view after each
		// cancel.
		Assert.Equal(1, Find<BuildingManager>().GetNumBuildings());
		Assert.Equal("NewBuildingView", Find<UIController>().GetActiveState());
	}

	[Fact]
	public void AFinishedSolarPanelFillsAndATapHarvestsItsPower()
	{
		EnterWithCommandCenter();
		Run("press BuildButton");
		Run("frames 1");
		// Uses the real buttons; card 3 must be the Solar Panel, which the name check below
		// confirms.
		Run("press BuildingCard 3");
		Run("frames 1");
		DragPreview(62, 62);
		Run("press ConfirmButton");
		BuildingController solar = Find<BuildingManager>().GetControllerInCell(62, 62);
		Assert.Equal("Solar Panel", solar.GetName());
		// 10.2 seconds covers construction.
		Run("wait 10.2");
		Assert.False(solar.IsConstructing());
		int power = resources.GetCurResourceCount(ResourceType.POWER);
		Run("wait 9");
		// Not done at 9 seconds after completion, done by 10, so a full fill takes about 10
		// seconds.
		Assert.False(solar.IsDoneGenerating());
		Run("wait 1");
		Assert.True(solar.IsDoneGenerating());
		Tap(62, 62);
		// A tap harvests 20 power and restarts generation with more than 9 seconds left.
		Assert.Equal(power + 20, resources.GetCurResourceCount(ResourceType.POWER));
		Assert.False(solar.IsDoneGenerating());
		Assert.True(solar.GetGenerationSecondsRemaining() > 9f);
		// The collection feedback is placed under PowerIcon, the icon of the resource just
		// harvested.
		Assert.Equal("PowerIcon", Find<ResourceCollectionFeedbackManager>().transform.parent.name);
	}

	[Fact]
	public void BuildingsNearestPowerArePoweredWhilePowerLastsAndLowPowerWarns()
	{
		EnterWithCommandCenter();
		Build("SolarPrefab", 60, 60);
		BuildingController near = Build("HabitatPrefab", 61, 60);
		BuildingController far = Build("HabitatPrefab", 68, 68);
		// Eleven seconds finishes all three buildings before power is read.
		Run("wait 11");
		int power = resources.GetCurResourceCount(ResourceType.POWER);
		Run("wait 10");
		// Power falls by 10 over the next 10 seconds while everything is powered.
		Assert.Equal(power - 10, resources.GetCurResourceCount(ResourceType.POWER));
		Assert.False(Find<CautionDisplayManager>().IsCautionShowing(TipType.LOW_POWER));

		Run("call ResourceController.SetResource POWER 7");
		Run("frames 1");
		// With 7 power left, the habitat beside the solar panel keeps power and the one at 68,68
		// loses it, the low-power caution shows and a conversation starts.
		Assert.True(near.GetHasPower());
		Assert.False(far.GetHasPower());
		Assert.True(Find<CautionDisplayManager>().IsCautionShowing(TipType.LOW_POWER));
		Assert.True(Find<DialogueController>().IsConversationRunning());

		Run("call ResourceController.SetResource POWER 100");
		Run("frames 1");
		Assert.True(far.GetHasPower());
		Assert.False(Find<CautionDisplayManager>().IsCautionShowing(TipType.LOW_POWER));
	}

	[Fact]
	public void TapsShowTheBuildingHideItAndOpenDepositOrExplorePopupsInSkyView()
	{
		EnterWithCommandCenter();
		Build("HabitatPrefab", 62, 62);
		Run("wait 11");
		Tap(62, 62);
		Assert.True(Showing("BuildingView"));
		Assert.Equal("Habitat", Find<BuildingViewController>().nameLabel.text);
		// Tapping empty ground closes the building view; wait 2 gives it time to close.
		Tap(66, 58);
		Run("wait 2");
		Assert.False(Showing("BuildingView"));

		// A negative pinch zooms out to sky view, and the positive pinch further down zooms back
		// in.
		Run("pinch 960 540 -400");
		Assert.True(Find<PlayerController>().IsInSkyView());
		POIOverlayController popup = Find<POIOverlayController>();
		Tap(60, 66);
		Assert.True(Showing("POIOverlay"));
		// 60,66 holds a metal deposit of 800, and 77,66 lies outside the explored land.
		Assert.Equal("Metal deposit", popup.nameLabel.text);
		Assert.Equal("800", popup.resourceAmount.text);
		Tap(77, 66);
		Assert.Equal("Unexplored land", popup.nameLabel.text);
		Run("pinch 960 540 400");
		Assert.False(Find<PlayerController>().IsInSkyView());
	}

	[Fact]
	public void BuildingsCellsAndUnlocksSurviveSaveAndLoadAndOfflineTimeFinishesThem()
	{
		EnterWithCommandCenter();
		Build("HabitatPrefab", 62, 62);
		Run("wait 11");
		// The habitat is finished before the save but the solar panel is still building, so the
		// reload can check both states.
		Build("SolarPrefab", 66, 62);
		Run("call BuildingManager.UnlockBuilding Buildings/GreenhousePrefab true");
		int cap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Run("focus off");

		EnterBase(1);
		BuildingManager manager = Find<BuildingManager>();
		map = Find<MapController>();
		// Three buildings: the Command Center, the habitat and the solar panel.
		Assert.Equal(3, manager.GetNumBuildings());
		Assert.False(manager.GetControllerInCell(62, 62).IsConstructing());
		Assert.True(manager.GetControllerInCell(66, 62).IsConstructing());
		Assert.Equal(MapCellPathState.IMPASSABLE, map.GetPathStateAtCell(66, 62));
		Assert.True(manager.IsBuildingUnlocked("Buildings/GreenhousePrefab"));
		// The reloaded cap equals the saved one, so loading does not add the habitat's 10 again.
		Assert.Equal(cap, Find<ResourceController>().GetMaxResourceCount(ResourceType.POPULATION));
		// Resolving 20 seconds of passed time finishes the panel's construction.
		Run("call BuildingManager.ResolvePassedTime 20");
		Assert.False(manager.GetControllerInCell(66, 62).IsConstructing());
	}

	[Fact]
	public void UnlockingABuildingQueuesItsPopup()
	{
		EnterWithCommandCenter();
		Run("call BuildingManager.UnlockBuilding Buildings/GreenhousePrefab false");
		Run("call BuildingManager.UnlockBuilding Buildings/MaintenancePrefab false");
		Run("frames 1");
		UnlockDisplayController unlock = Find<UnlockDisplayController>();
		Assert.True(Showing("UnlockScreen"));
		Assert.Equal("Greenhouse unlocked!", unlock.titleLabel.text);
		// Both unlocks are queued; the first shows with its count of 1/2.
		Assert.Equal("1/2", unlock.countLabel.text);
		Run("call UnlockDisplayController.Hide");
		Run("frames 1");
		Assert.Equal("Maintenance Bay unlocked!", unlock.titleLabel.text);
		// The last queued popup's button reads OK.
		Assert.Equal("OK", unlock.buttonLabel.text);
		Run("call UnlockDisplayController.Hide");
		Run("frames 2");
		Assert.False(Showing("UnlockScreen"));
	}

	[Fact]
	public void BuildingDataSavesToBytesThatLoadBack()
	{
		// Reads Buildings.xml from the Data folder next to the test assembly, so the file must be
		// copied into the test output.
		BuildingXMLLoader buildings = BuildingXMLLoader.Load(System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "Buildings.xml")));
		// AddBuilding adds an entry, and Save then Load must keep the entry count and the first
		// entry's name.
		buildings.AddBuilding();
		BuildingXMLLoader loaded = BuildingXMLLoader.Load(buildings.Save());
		Assert.Equal(buildings.data.Length, loaded.data.Length);
		Assert.Equal(buildings.data[0].name, loaded.data[0].name);
	}
}
