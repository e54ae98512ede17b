/*
 * Exercises the panels that open on a tapped building: upgrade, move, demolish, the info views,
 * premium skips and the resource store. Most tests start from TappedHabitat, then call the view
 * controllers' actions and check resources, level, map cells and which overlay is showing. Premium
 * currency is added through PremiumCurrencyController so a test can first show that a short
 * balance opens the premium store and then that a sufficient balance completes at once.
 * Achievement progress is read back from Social.Active cast to Local.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

/// <summary>
/// A tapped building's upgrade, move, demolish and info views, the premium skip, and the stores.
/// </summary>
public class BuildingViewTests : BaseSceneTest
{
	/// <summary>A finished habitat at 62 62, tapped so that its panel shows.</summary>
	BuildingController TappedHabitat()
	{
		EnterWithCommandCenter();
		BuildingController habitat = Build("HabitatPrefab", 62, 62);
		// Eleven seconds finishes the build; wait 2 after the tap lets the panel open.
		Run("wait 11");
		Tap(62, 62);
		Run("wait 2");
		return habitat;
	}

	/// <summary>Drags a building in move mode from where it shows onto the cell.</summary>
	void DragTo(BuildingController _building, int _x, int _z)
	{
		// Same as DragPreview, but the start cell comes from the building itself, which is what
		// moves in move mode.
		Vector2 start = map.GetCellFromWorldPos(_building.transform.position);
		Run("drag " + At((int)start.x, (int)start.y) + " " + At(_x, _z));
	}

	[Fact]
	public void ASoftUpgradeShowsItsBarsPaysAndRaisesTheLevelAfterItsTime()
	{
		BuildingController habitat = TappedHabitat();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		int silica = resources.GetCurResourceCount(ResourceType.SILICA);
		int cap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Run("call BuildingViewController.ShowUpgrade");
		UpgradeOverlayController upgrade = Find<UpgradeOverlayController>();
		Assert.True(Showing("UpgradeOverlay"));
		Assert.Equal("Upgrade to level 2", upgrade.upgradeLevel.text);
		Assert.Equal("60", upgrade.metalCostLabel.text);
		// Bars 2 and 3 are population and specialists; the population bar promises the same +10
		// that the upgrade later adds.
		Assert.Equal("Population", upgrade.upgradeBars[2].statName.text);
		Assert.Equal("+10", upgrade.upgradeBars[2].statNumImprove.text);
		Assert.Equal("Specialists", upgrade.upgradeBars[3].statName.text);

		Run("press SoftUpgradeButton");
		// The soft upgrade charges 60 metal and 40 silica when pressed, not when it finishes.
		Assert.Equal(metal - 60, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(silica - 40, resources.GetCurResourceCount(ResourceType.SILICA));
		Assert.True(habitat.IsUpgrading());
		Run("wait 29");
		Assert.Equal(0, habitat.GetCurrentLevel());
		Run("wait 2");
		// The level is still 0 at 29 seconds and 1 by 31; GetCurrentLevel counts from zero, so 1
		// is the level 2 the overlay announced.
		Assert.Equal(1, habitat.GetCurrentLevel());
		Assert.Equal(cap + 10, resources.GetMaxResourceCount(ResourceType.POPULATION));
		Assert.False(Showing("UpgradeOverlay"));
		Local service = (Local)Social.Active;
		// One upgrade gives 10 progress on the craftsman achievement and 33 on new-and-improved.
		Assert.Equal(10.0, service.progress[GPGSids.achievement_craftsman_i]);
		Assert.Equal(33.0, service.progress[GPGSids.achievement_new_and_improved_i]);
	}

	[Fact]
	public void APremiumUpgradeSpendsCurrencyAtOnceAndAShortBalanceOrFewResourcesAreRefused()
	{
		BuildingController habitat = TappedHabitat();
		Run("call BuildingViewController.ShowUpgrade");
		Run("call UpgradeOverlayController.PremiumUpgrade");
		Assert.Equal(0, habitat.GetCurrentLevel());
		Assert.False(habitat.IsUpgrading());
		// With no premium currency the upgrade does nothing and opens the premium store instead.
		Assert.True(Showing("PremiumStoreOverlay"));

		Run("call PremiumCurrencyController.IncreaseAmount 7");
		Run("call UpgradeOverlayController.PremiumUpgrade");
		Assert.Equal(1, habitat.GetCurrentLevel());
		// Seven currency minus what remains, 2, means this premium upgrade costs 5.
		Assert.Equal(2, PremiumCurrencyController.GetAmount());

		Run("call ResourceController.SetResource METAL 10");
		Run("press upgradeButton");
		Run("frames 1");
		Assert.False(Find<UpgradeOverlayController>().upgradeButton.interactable);
		// With metal at 10 the upgrade button is disabled and the low-resources text shows; the
		// soft upgrade then neither starts nor charges.
		Assert.Contains("UpgradeOverlay/display/lowResourcesText: Not enough resources", Run("show"));
		Run("press SoftUpgradeButton");
		Assert.False(habitat.IsUpgrading());
		Assert.Equal(10, resources.GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void TappingABuildingUnderConstructionOffersASkipThatPremiumCurrencyBuys()
	{
		EnterWithCommandCenter();
		BuildingController habitat = Build("HabitatPrefab", 62, 62);
		Run("wait 2");
		Tap(62, 62);
		PremiumSkipController skip = Find<PremiumSkipController>();
		Assert.True(Showing("PremiumSkipOverlay"));
		Assert.Equal("Habitat", skip.nameLabel.text);
		Assert.Equal("1", skip.costLabel.text);
		// The time label is the build time times the unfinished fraction; for example a 10-second
		// build at 0.2 progress shows 8 seconds.
		Assert.Equal(Utility.SecondsToTimeString(habitat.GetBuildTime() * (1f - habitat.GetConstructionProgress())), skip.timeLabel.text);

		Run("call PremiumSkipController.PurchaseSkip");
		Assert.True(habitat.IsConstructing());
		// Without currency the skip opens the store and construction goes on.
		Assert.True(Showing("PremiumStoreOverlay"));

		Run("call PremiumCurrencyController.IncreaseAmount 1");
		Run("call PremiumSkipController.PurchaseSkip");
		Assert.False(habitat.IsConstructing());
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Run("frames 2");
		Assert.False(Showing("PremiumSkipOverlay"));
	}

	[Fact]
	public void AnUpgradeUnderWayCanBeSkippedToo()
	{
		BuildingController habitat = TappedHabitat();
		Run("call BuildingViewController.ShowUpgrade");
		Run("call UpgradeOverlayController.SoftUpgrade");
		Run("call PremiumCurrencyController.IncreaseAmount 3");
		Tap(62, 62);
		Assert.Equal("1", Find<PremiumSkipController>().costLabel.text);
		Run("call PremiumSkipController.PurchaseSkip");
		Assert.Equal(1, habitat.GetCurrentLevel());
		Assert.False(habitat.IsUpgrading());
		// Skipping the running upgrade costs 1: 3 minus 1 leaves 2, and the level rises at once.
		Assert.Equal(2, PremiumCurrencyController.GetAmount());
	}

	[Fact]
	public void AMovedBuildingFreesItsCellsRebuildsWhereItIsPlacedAndACancelledMovePutsItBack()
	{
		BuildingController habitat = TappedHabitat();
		Run("call BuildingViewController.StartMove");
		// Starting a move frees the old cell right away.
		Assert.Equal(MapCellPathState.PASSABLE, map.GetPathStateAtCell(62, 62));
		DragTo(habitat, 60, 60);
		Run("call BuildingViewController.ConfirmMove");
		Assert.Same(habitat, Find<BuildingManager>().GetControllerInCell(60, 60));
		Assert.Equal(MapCellPathState.IMPASSABLE, map.GetPathStateAtCell(60, 60));
		Assert.Equal(MapCellPathState.PASSABLE, map.GetPathStateAtCell(62, 62));
		// Confirming keeps the same controller, marks the new cell impassable, leaves the old one
		// free and restarts construction, which the 11-second wait then finishes.
		Assert.True(habitat.IsConstructing());
		Run("wait 11");
		Assert.False(habitat.IsConstructing());

		Run("call BuildingViewController.StartMove");
		DragTo(habitat, 66, 60);
		Run("call BuildingViewController.CancelMove");
		Assert.Same(habitat, Find<BuildingManager>().GetControllerInCell(60, 60));
		Assert.Equal(MapCellPathState.IMPASSABLE, map.GetPathStateAtCell(60, 60));
		Assert.Equal(MapCellPathState.PASSABLE, map.GetPathStateAtCell(66, 60));
		// A cancelled move puts the building back at 60,60, leaves 66,60 free and ends move mode.
		Assert.False(habitat.IsInMoveMode());
	}

	[Fact]
	public void DemolishingRefundsFreesTheCellsAndTakesBackTheCapacity()
	{
		TappedHabitat();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		int silica = resources.GetCurResourceCount(ResourceType.SILICA);
		int cap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Run("call BuildingViewController.Demolish");
		Run("frames 1");
		Assert.Equal(metal + 25, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(silica + 15, resources.GetCurResourceCount(ResourceType.SILICA));
		// Demolishing the finished habitat returns 25 metal, half of its 50-metal cost, and 15
		// silica, and removes its 10 population cap.
		Assert.Equal(cap - 10, resources.GetMaxResourceCount(ResourceType.POPULATION));
		Assert.Equal(MapCellPathState.PASSABLE, map.GetPathStateAtCell(62, 62));
		Assert.Equal(1, Find<BuildingManager>().GetNumBuildings());
	}

	[Fact]
	public void DemolishingTakesBackOnlyTheCapacityTheBuildingGave()
	{
		EnterWithCommandCenter();
		int metalCap = resources.GetMaxResourceCount(ResourceType.METAL);
		int silicaCap = resources.GetMaxResourceCount(ResourceType.SILICA);
		int populationCap = resources.GetMaxResourceCount(ResourceType.POPULATION);
		Build("HabitatPrefab", 62, 62);
		Run("call MapController.ClearArea 62 62 1 1 false");
		// Clearing the cell removes the habitat before it finished, and the unchanged population
		// cap shows it had added none.
		Assert.Equal(populationCap, resources.GetMaxResourceCount(ResourceType.POPULATION));

		Tap(64, 64);
		Run("call BuildingViewController.Demolish");
		// Demolishing the Command Center takes 500 off the metal and silica caps and nothing for
		// the cleared habitat.
		Assert.Equal(metalCap - 500, resources.GetMaxResourceCount(ResourceType.METAL));
		Assert.Equal(silicaCap - 500, resources.GetMaxResourceCount(ResourceType.SILICA));
	}

	[Fact]
	public void AHabitatWhoseColonistsWouldLoseTheirHomeIsNotDemolished()
	{
		TappedHabitat();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		// Population sits 5 below the cap, so losing the habitat's 10 would leave colonists
		// homeless; the demolish is refused and nothing is refunded.
		Run("call ResourceController.SetResource POPULATION " + (resources.GetMaxResourceCount(ResourceType.POPULATION) - 5));
		Run("call BuildingViewController.Demolish");
		Run("frames 1");
		Assert.Equal(2, Find<BuildingManager>().GetNumBuildings());
		Assert.Equal(metal, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.True(Showing("BuildingView"));
	}

	[Fact]
	public void TheSimpleAndTrainingInfoViewsShowTheTappedBuildingAndItsStatBar()
	{
		TappedHabitat();
		Run("call BuildingViewController.ShowInfo");
		Run("frames 1");
		TrainingBuildingInfoView training = Find<TrainingBuildingInfoView>();
		Assert.True(Showing("TrainingBuildingInfoOverlay"));
		Assert.Equal("Habitat", training.nameLabel.text);
		Assert.Equal("(Social)", training.skillLabel.text);
		Assert.Equal("HabitatSprite", training.buildingImage.sprite.name);
		// The habitat's stat bar fills 1/1.5 of its length, about 0.667.
		Assert.Equal(1f / 1.5f, training.displayBar.statsBar.fillAmount, 3);
		Run("press CloseButton");
		Run("frames 2");
		Assert.False(Showing("TrainingBuildingInfoOverlay"));
		// Tapping empty ground closes the building before zooming out.
		Tap(66, 60);
		Run("pinch 960 540 -400");
		Assert.True(Find<PlayerController>().IsInSkyView());

		Tap(64, 64);
		Run("call BuildingViewController.ShowInfo");
		Run("frames 1");
		SimpleBuildingInfoView simple = Find<SimpleBuildingInfoView>();
		Assert.True(Showing("SimpleBuildingInfoOverlay"));
		Assert.Equal("Command Center", simple.titleLabel.text);
		Assert.Equal("1", simple.levelLabel.text);
		Assert.Equal("CommandCenterSprite", simple.buildingImage.sprite.name);
		Assert.Equal("Area of effect", simple.displayBar.statsText.text);
		Assert.Equal("6", simple.displayBar.statsNumber.text);
		// The Command Center's area of effect of 6 fills 0.6 of the bar, so the bar's full value
		// here is 10.
		Assert.Equal(0.6f, simple.displayBar.statsBar.fillAmount, 3);
		Run("call SimpleBuildingInfoView.HideSimpleBuilding");
		Run("frames 2");
		Assert.False(Showing("SimpleBuildingInfoOverlay"));
	}

	[Fact]
	public void TheRoverBayViewShowsItsLevelPictureAndRoverCapacity()
	{
		EnterWithCommandCenter();
		Run("call BuildingManager.UnlockBuilding Buildings/RoverBayPrefab true");
		BuildingController bay = Build("RoverBayPrefab", 60, 60);
		// The bay is selected directly, without a tap, while it is still under construction.
		Find<BuildingManager>().DisplayBuildingInfo(bay);
		Run("call BuildingViewController.ShowInfo");
		Run("frames 1");
		RoverBayInfoView view = Find<RoverBayInfoView>();
		Assert.True(Showing("RoverBayInfoOverlay"));
		Assert.Equal("1", view.levelLabel.text);
		Assert.Equal("RoverBaySprite", view.displayImage.sprite.name);
		Assert.Equal("1", view.displayBar.statsNumber.text);
		// A capacity of 1 rover fills a third of the bar.
		Assert.Equal(1f / 3f, view.displayBar.statsBar.fillAmount, 3);
		Run("call RoverBayInfoView.Hide");
		Run("frames 2");
		Assert.False(Showing("RoverBayInfoOverlay"));
	}

	[Fact]
	public void TheResourceStoreFillsMetalAndSilicaForPremiumCurrencyAndOpensThePremiumStoreWhenShort()
	{
		EnterWithCommandCenter();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		int silica = resources.GetCurResourceCount(ResourceType.SILICA);
		int quarterMetal = (resources.GetMaxResourceCount(ResourceType.METAL) - metal) / 4;
		int quarterSilica = (resources.GetMaxResourceCount(ResourceType.SILICA) - silica) / 4;
		// A quarter fill takes a quarter of each free space, rounded down, and costs one premium
		// unit per 20 resources, rounded up; for example 1000 free metal and 1000 free silica give
		// 250 each and a price of 25.
		int price = Mathf.CeilToInt((quarterMetal + quarterSilica) / 20f);
		Run("call ResourceStoreController.ShowResourceStore");
		ResourceStoreController store = Find<ResourceStoreController>();
		Assert.True(Showing("ResourceStoreOverlay"));
		Assert.Equal("" + price, store.fillLabels[0].text);
		Assert.Equal("" + quarterMetal, store.metalLabels[0].text);
		Assert.Equal("10", store.fixedPriceLabel.text);

		Run("call ResourceStoreController.PurchasePercent 0.25");
		Assert.Equal(metal, resources.GetCurResourceCount(ResourceType.METAL));
		// With no currency the purchase changes nothing and opens the premium store.
		Assert.True(Showing("PremiumStoreOverlay"));

		// Price plus 10 covers the quarter fill and then the fixed-price purchase, which adds 100
		// metal and leaves 0.
		Run("call PremiumCurrencyController.IncreaseAmount " + (price + 10));
		Run("call ResourceStoreController.PurchasePercent 0.25");
		Assert.Equal(metal + quarterMetal, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(silica + quarterSilica, resources.GetCurResourceCount(ResourceType.SILICA));
		Run("call ResourceStoreController.PurchaseFlat");
		Assert.Equal(metal + quarterMetal + 100, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
	}
}
