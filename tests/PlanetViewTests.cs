/*
 * Tests the planet view, where bases are chosen and resources are shipped between them, and the
 * preset bases offered inside a base. Each test reaches the planet view through Continue, as a
 * player does. FoundBases enters bases one by one and leaves with "focus off", which writes each
 * base's save, so those bases exist for shipping. Shipment amounts move in fixed steps: one metal
 * step takes 500 from the sender, and one food step takes 50. Amounts are held back from the
 * sender as soon as they are picked, and route times are shown as hh:mm:ss.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlanetViewTests : GameTest
{
	/// <summary>
	/// Resource controllers for all bases in the planet view, indexed by base number, read from the
	/// view's current controller.
	/// </summary>
	ResourceController[] Bases
	{
		get { return Find<PlanetViewController>().baseResourceControllers; }
	}

	ResourceShipmentOverlayController Trade
	{
		get { return Find<ResourceShipmentOverlayController>(); }
	}

	/// <summary>From the menu to the planet view, as a player goes.</summary>
	void OpenPlanetView()
	{
		StartGame();
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		Run("call MainMenuController.ContinueGame");
		// Six seconds of game time for the planet view to load.
		Run("wait 6");
	}

	/// <summary>Enters each of the first _count bases once, so that each has a save.</summary>
	void FoundBases(int _count)
	{
		for (int i = 0; i < _count; i++)
		{
			OpenPlanetView();
			Run("call PlanetViewController.EnterBase " + i);
			Run("frames 30");
			// Losing focus writes the base's save, as the save file checks in the tests rely on.
			Run("focus off");
		}
		// Ends in the planet view, so the new saves are read back in.
		OpenPlanetView();
	}

	int Metal(int _base)
	{
		return Bases[_base].GetCurResourceCount(ResourceType.METAL);
	}

	[Fact]
	public void ContinueOpensThePlanetViewAndEachBaseHasItsOwnSave()
	{
		OpenPlanetView();
		Assert.Equal("PlanetScene", SceneManager.GetActiveScene().name);
		Run("call PlanetViewController.EnterBase 1");
		Run("frames 30");
		Assert.Equal("Base", SceneManager.GetActiveScene().name);
		Run("call ResourceController.SetResource METAL 1234");
		Run("focus off");
		Assert.True(File.Exists(DataFile("pelbebexbase1.save")));
		Assert.False(File.Exists(DataFile("pelbebexbase0.save")));

		// With a save, the menu's continue button shows and leads there
		StartGame();
		Run("frames 1");
		Run("press continueButton");
		Run("wait 6");
		Assert.Equal(1234, Metal(1));
		// Base 0 has no save yet, so it reads 0. It only gets its starting 1000 metal when it is
		// first entered.
		Assert.Equal(0, Metal(0));
		Run("call PlanetViewController.EnterBase 0");
		Run("frames 30");
		Assert.Equal(1000, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void AShipmentLeavesTheSenderAndArrivesAfterItsTime()
	{
		FoundBases(2);
		Run("press TradeButton");
		Run("press IncreaseMetalButton");
		Run("press IncreaseMetalButton");
		// Two increases and one decrease leave a net step of one: 1000 − 500 = 500 metal held back
		// from base 0.
		Run("press DecreaseMetalButton");
		Assert.Equal(500, Metal(0));
		Run("frames 1");
		Run("press showRoutesButton");
		// Both route times come from the shipment setup: the safe route takes 10 min 30 s (630 s)
		// and the danger route 2 min 12 s (132 s).
		Assert.Equal("00:10:30", Trade.safeRouteLabel.text);
		Assert.Equal("00:02:12", Trade.dangerRouteLabel.text);
		Run("press SafeRouteButton");

		OpenPlanetView();
		Assert.Equal(500, Metal(0));
		Assert.Equal(1000, Metal(1));
		// 640 s is just past the 630 s safe route, so the 500 metal has arrived and base 1 goes
		// from 1000 to 1500.
		Run("wait 640");
		Assert.Equal(1500, Metal(1));
		Run("call PlanetViewController.EnterBase 1");
		Run("frames 30");
		Assert.Equal(1500, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void CancellingGivesTheLoadBackAndASendingBaseCannotSendAgain()
	{
		FoundBases(2);
		Run("call ResourceShipmentOverlayController.ShowResourceTrading 0");
		Run("call ResourceShipmentOverlayController.IncreaseFood");
		Assert.Equal(50, Bases[0].GetCurResourceCount(ResourceType.FOODWATER));
		Run("call ResourceShipmentOverlayController.Hide");
		// Hiding the screen with a load still unsent gives the 50 food back to base 0.
		Assert.Equal(100, Bases[0].GetCurResourceCount(ResourceType.FOODWATER));
		Run("frames 1");

		Run("call ResourceShipmentOverlayController.ShowResourceTrading 0");
		Run("call ResourceShipmentOverlayController.IncreaseMetal");
		Run("call ResourceShipmentOverlayController.ChooseDangerRoute");
		Run("frames 1");
		// The danger route sends base 0's 500 metal and marks it as a shipping base.
		Assert.True(Find<ResourceShipmentManager>().IsBaseShipping(0));

		// Opening the screen again pays nothing back, and base 0 can't be picked as the sender
		Run("call ResourceShipmentOverlayController.ShowResourceTrading 0");
		Run("frames 1");
		Run("call ResourceShipmentOverlayController.SetActiveSendTab 0");
		Run("call ResourceShipmentOverlayController.IncreaseMetal");
		Assert.Equal(500, Metal(0));
		Assert.Equal(1000, Metal(1));
		// The sender tab for a base already shipping shows the disabled colour, and the increase
		// sent there moves nothing.
		Assert.Equal(Trade.tabDisabledColour, Trade.sendBaseTabs[0].color);
	}

	[Fact]
	public void AmountsStopAtTheSendersStockAndTheReceiversRoom()
	{
		FoundBases(2);
		Bases[0].SetResource(ResourceType.METAL, 300);
		Bases[1].SetResource(ResourceType.SILICA, 4800);
		Bases[1].SetResource(ResourceType.FOODWATER, 600);
		Run("call ResourceShipmentOverlayController.ShowResourceTrading 0");
		Run("call ResourceShipmentOverlayController.IncreaseMetal");
		Run("call ResourceShipmentOverlayController.IncreaseSilica");
		Run("call ResourceShipmentOverlayController.IncreaseFood");
		// The metal step would be 500, but base 0 only has 300, so the amount stops at its stock
		// and leaves 0.
		Assert.Equal(0, Metal(0));
		// Base 1 holds 4800 silica, so only 200 of base 0's silica is taken, leaving 800 of 1000.
		Assert.Equal(800, Bases[0].GetCurResourceCount(ResourceType.SILICA));
		// Base 1 already holds 600 food, so nothing is taken from base 0's 100.
		Assert.Equal(100, Bases[0].GetCurResourceCount(ResourceType.FOODWATER));

		// A base not founded yet has no room
		Run("call ResourceShipmentOverlayController.SetActiveReceiveTab 2");
		Run("call ResourceShipmentOverlayController.IncreaseSilica");
		// Base 2 was never entered. Base 0's silica ends back at 1000, with nothing held for that
		// base.
		Assert.Equal(1000, Bases[0].GetCurResourceCount(ResourceType.SILICA));
	}

	[Fact]
	public void ALostDangerShipmentNeverArrives()
	{
		FoundBases(2);
		// A chance of 1 loses the shipment every time.
		Find<ResourceShipmentManager>().dangerLossChance = 1f;
		Run("call ResourceShipmentOverlayController.ShowResourceTrading 1");
		Run("call ResourceShipmentOverlayController.SetActiveReceiveTab 0");
		Run("call ResourceShipmentOverlayController.IncreaseMetal");
		Run("call ResourceShipmentOverlayController.ChooseDangerRoute");
		// 140 s passes the 132 s danger route. Base 1's 500 metal has left, and base 0 still holds
		// 1000, so nothing arrived.
		Run("wait 140");
		Assert.Equal(1000, Metal(0));
		Assert.Equal(500, Metal(1));
	}

	[Fact]
	public void ASaveThatCannotBeReadIsLeftAsItIs()
	{
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 1 });
		OpenPlanetView();
		// A one-byte save is read as an empty base.
		Assert.Equal(0, Metal(0));
		Run("call PlanetViewController.SaveResourceControllers");
		// Saving the planet view must not overwrite the save it could not read, so the file still
		// has its single byte.
		Assert.Single(File.ReadAllBytes(DataFile("pelbebexbase0.save")));
	}

	[Fact]
	public void PlanetSettingsPersistAndSwitchTheLanguage()
	{
		OpenPlanetView();
		Run("press SettingsButton");
		SettingsPlanetViewController settings = Find<SettingsPlanetViewController>();
		// Music is set straight on the slider, while effects and sensitivity go through their
		// handlers. Both ways must be saved.
		settings.musicSlider.value = 0.25f;
		Run("call SettingsPlanetViewController.OnEffectsValueChanged 0.5");
		Run("call SettingsPlanetViewController.OnSensitivityValueChanged 0.75");
		Run("press frenchButton");
		Assert.True(Find<LanguageManager>().IsFrench());
		Run("press CloseButton");

		OpenPlanetView();
		Run("call SettingsPlanetViewController.ShowSettings");
		settings = Find<SettingsPlanetViewController>();
		Assert.Equal(0.25f, settings.musicSlider.value);
		Assert.Equal(0.5f, settings.effectsSlider.value);
		Assert.Equal(0.75f, settings.sensitivitySlider.value);
		Assert.Equal(settings.activeLanguageColour, settings.frenchButton.color);
		Run("press englishButton");
		Assert.False(Find<LanguageManager>().IsFrench());
	}
}

public class PresetBaseTests : BaseSceneTest
{
	[Fact]
	public void TheCurrentBasesPresetsAreListedAndTheChosenOneIsBuilt()
	{
		// The list holds only the presets of the base that was entered, in the order shown.
		EnterBase(1);
		LoadButtonDisplayController loader = Find<LoadButtonDisplayController>();
		Assert.Equal(new[] { "Outpost", "Mining camp" }, System.Array.ConvertAll(loader.buttonParent.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text));
		Run("call LoadButtonDisplayController.ToggleDisplay");
		// Hidden children are included in the label read above, but the "show" output after
		// ToggleDisplay only lists visible ones.
		Assert.Contains("PresetBases/buttonParent/buttonPrefab(Clone)/Label: Outpost", Run("show"));

		Run("call LoadButtonDisplayController.LoadParams 1");
		Run("frames 2");
		Assert.False(loader.buttonParent.activeSelf);
		BuildingController greenhouse = Find<BuildingManager>().GetBuildingOfType("Buildings/GreenhousePrefab");
		// The greenhouse from the chosen preset is placed already built, with no construction
		// time, and the preset also sets the base's metal to 3000.
		Assert.False(greenhouse.IsConstructing());
		Assert.Equal(3000, Find<ResourceController>().GetCurResourceCount(ResourceType.METAL));
	}
}
