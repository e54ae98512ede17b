/*
 * Tests the base map: scanning and its charges, the fog texture, the topographic view, popups for
 * debris, wells and deposits, saved cell state, upgrade placement, and the terrain and noise tools
 * that write deposit and vein data. Cell coordinates are map cells, and the Fog helper reads the
 * fog texture, whose axes run opposite to the cell axes. Tests that check saved state run "focus
 * off" and then EnterBase(1), which relaunches with static state cleared, so values found
 * afterwards came back from storage.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MapTests : BaseSceneTest
{
	/// <summary>The fog map's pixel at the corner of a cell's block.</summary>
	Color Fog(int _x, int _z)
	{
		int s = BaseScene.DEPOSIT_PIXELS_PER_CELL;
		// Both axes are flipped: cell x maps to texture column (MAP_CELLS - 1 - x) times the
		// pixels per cell, and z likewise. If MAP_CELLS were 128 with 4 pixels a cell, cell (78,
		// 64) would read pixel (196, 252).
		return map.fogMap.GetPixel((BaseScene.MAP_CELLS - 1 - _x) * s, (BaseScene.MAP_CELLS - 1 - _z) * s);
	}

	[Fact]
	public void AScanOverUnexploredCellsExploresThemAndUsesACharge()
	{
		EnterWithCommandCenter();
		ScanController scan = Find<ScanController>();
		// Alpha is 1 before the scan; the loop below expects alpha 1 afterwards only where metal
		// remains, so this cell keeps 1 because it holds 200 metal.
		Assert.Equal(1f, Fog(78, 64).a);
		Run("press ScanButton");
		Assert.True(scan.IsInScanMode());
		// The first confirm spends a charge where the area starts, before the area is dragged onto
		// the target cells.
		Run("press ConfirmScanButton");
		Assert.Equal("2", scan.chargeLabel.text);

		Vector2 area = Find<ScanAreaController>().GetCurrentCell();
		// Drags from one cell past the area's current cell to cell (79, 64), moving the scan area
		// so that (78, 64) falls inside it while (83, 64) does not.
		Run("drag " + At((int)area.x + 1, (int)area.y + 1) + " " + At(79, 64));
		Run("press ConfirmScanButton");
		Assert.Equal("1", scan.chargeLabel.text);
		Assert.False(scan.IsInScanMode());
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(78, 64));
		Assert.Equal(MapCellVisibilityState.NOT_EXPLORED, map.GetVisibilityStateAtCell(83, 64));
		Assert.Equal(200, map.GetMetalAtCell(78, 64));
		Assert.Equal(map.metalColour.r, Fog(78, 64).r);
		// Checks every deep-explored cell in the block around the scan: debris there must have an
		// object on its cell, and fog alpha is 1 exactly where metal is left.
		for (int x = 75; x < 83; x++)
		{
			for (int z = 60; z < 68; z++)
			{
				if (map.GetVisibilityStateAtCell(x, z) == MapCellVisibilityState.DEEP_EXPLORED)
				{
					Assert.True(!map.HasDebris(x, z) || map.GetObjectAtCell(x, z) != null);
					Assert.Equal(map.GetMetalAtCell(x, z) > 0 ? 1f : 0f, Fog(x, z).a);
				}
			}
		}

		// Starting and cancelling without confirming leaves scan mode.
		Run("call ScanController.StartScan");
		Run("call ScanController.CancelScan");
		Assert.False(scan.IsInScanMode());
	}

	[Fact]
	public void AScanAreaPastTheMapsRightOrLeftEdgeScansTheCellsOnTheMapAndThenHasNothingLeftThere()
	{
		EnterWithCommandCenter();
		ScanController scan = Find<ScanController>();
		// The drag pans the view so the scan area covers the last column, 127, and reaches past
		// the map's edge; the scan still explores the cells that are on the map.
		Run("drag 1540 540 300 540");
		Run("press ScanButton");
		Run("press ConfirmScanButton");
		Assert.Equal("1", scan.chargeLabel.text);
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(127, 62));
		Run("press ScanButton");
		// The same spot now has nothing left to scan, so the area reports it cannot scan there.
		Assert.False(scan.areaIndicator.CanScan());
		Run("call ScanController.CancelScan");

		// Two drags the other way bring the area to the opposite edge, where the last charge
		// explores column 0.
		Run("drag 300 540 1540 540");
		Run("drag 300 540 1540 540");
		Run("press ScanButton");
		Run("press ConfirmScanButton");
		Assert.Equal("0", scan.chargeLabel.text);
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(0, 62));
	}

	[Fact]
	public void ChargesComeBackOneAPeriodOfflineTooAndSurviveALoad()
	{
		EnterWithCommandCenter();
		ScanController scan = Find<ScanController>();
		Run("call ScanController.UseCharge");
		Run("call ScanController.UseCharge");
		Run("call ScanController.StartScan");
		// After the two UseCharge calls, StartScan no longer enters scan mode.
		Assert.False(scan.IsInScanMode());
		// 300 seconds of offline time passed through ResolvePassedTime bring back one charge, and
		// 300 seconds of running game time bring back another.
		Run("call ScanController.ResolvePassedTime 300");
		Run("frames 2");
		Assert.Equal("1", scan.chargeLabel.text);
		Run("wait 300");
		Assert.Equal("2", scan.chargeLabel.text);
		Run("call ScanController.UseCharge");
		Run("focus off");

		// One charge was spent before the relaunch, and the count 1 is what the new launch shows.
		EnterBase(1);
		Assert.Equal("1", Find<ScanController>().chargeLabel.text);
	}

	[Fact]
	public void TheTopographicViewSwitchesOnAndOff()
	{
		EnterWithCommandCenter();
		// The topo view swaps the terrain material, hides and shows the listed objects, shows the
		// scan icons and the command center's top meshes; the ground view button restores the
		// terrain material.
		Run("press TopoViewButton");
		Assert.True(map.IsInTopoView());
		Assert.False(map.disableInTopoView[0].activeSelf);
		Assert.True(map.enableInTopoView[0].activeSelf);
		Assert.True(map.scanIconDisplay.activeSelf);
		Assert.Same(map.topoTerrainMat, map.GetComponent<Renderer>().material);
		Assert.True(Find<BuildingManager>().GetBuildingOfType("Buildings/CommandCenterPrefab").displayMeshesTop[0].activeSelf);
		Run("press GroundViewButton");
		Assert.False(map.IsInTopoView());
		Assert.True(map.disableInTopoView[0].activeSelf);
		Assert.Same(map.terrainMat, map.GetComponent<Renderer>().material);
	}

	[Fact]
	public void TapsOnDebrisAndWellsOpenTheirPopupsAndAFullStoreCannotBeMined()
	{
		EnterWithCommandCenter();
		POIOverlayController popup = Find<POIOverlayController>();
		// A one-cell debris prefab is spawned at (62, 70) and tapped to open its popup.
		Run("call MapController.SpawnPrefabAtCell 62 70 1 1 Debris0");
		Tap(62, 70);
		Assert.True(Showing("POIOverlay"));
		Assert.Equal("Debris", popup.nameLabel.text);
		Run("wait 2");

		Run("call MapController.SpawnPrefabAtCell 66 70 1 1 DeuteriumWell");
		Run("frames 1");
		Tap(66, 70);
		Run("frames 1");
		Assert.Equal("Deuterium well", popup.nameLabel.text);
		Assert.Equal("100", popup.resourceAmount.text);
		// After all 100 deuterium are taken the label shows a countdown instead of an amount; the
		// pattern accepts 00:10:00 down to 00:09:50.
		Run("call DeuteriumWellController.TakeDeuterium 100");
		Run("frames 1");
		Assert.Matches("^00:(10:00|09:5[0-9])$", popup.resourceAmount.text);

		// Metal storage is filled to its maximum before the metal deposit is tapped, so the rover
		// button is disabled and the can't-deploy label shows.
		Run("call ResourceController.SetResource METAL " + Find<ResourceController>().GetMaxResourceCount(ResourceType.METAL));
		Run("wait 2");
		Run("pinch 960 540 -400");
		Tap(60, 66);
		Assert.Equal("Metal deposit", popup.nameLabel.text);
		Assert.False(popup.showRoverButton.interactable);
		Assert.True(popup.cantDeployLabel.activeSelf);
	}

	[Fact]
	public void MinedOutCellsAndExploredGroundSurviveALoad()
	{
		EnterWithCommandCenter();
		// Only cell (60, 66) is emptied; after the relaunch its neighbor (61, 66) still holds 200,
		// showing the edit stayed on that one cell.
		Run("call MapController.SetMetalAtCell 60 66 0");
		Run("call MapController.ExploreTile 90 90 true");
		Run("focus off");

		EnterBase(1);
		map = Find<MapController>();
		Assert.Equal(0, map.GetMetalAtCell(60, 66));
		Assert.Equal(200, map.GetMetalAtCell(61, 66));
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(90, 90));
	}

	[Fact]
	public void ACommandCenterBesideTheMapsEdgeShowsTheGroundInItsAreaOnTheMap()
	{
		EnterWithCommandCenter();
		// A second command center at (2, 30): the asserts fit an explored square six cells each
		// way, from (0, 24) to (8, 36), cut off at column 0, with (9, 30) outside it.
		Run("call MapController.SpawnBuilding 2 30 Buildings/CommandCenterPrefab true 0 false 2 2");
		Run("frames 2");
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(0, 24));
		Assert.Equal(MapCellVisibilityState.DEEP_EXPLORED, map.GetVisibilityStateAtCell(8, 36));
		Assert.Equal(MapCellVisibilityState.NOT_EXPLORED, map.GetVisibilityStateAtCell(9, 30));
	}

	[Fact]
	public void AnUpgradeFindsRoomToTheLeftAndBelowAndIsRefusedWhereThereIsNone()
	{
		EnterWithCommandCenter();
		// Traced by the asserts: candidates are the 2-by-2 block at the cell, then one cell below,
		// then left, then both, and (-1, -1) means none fits. Debris at (1, 1) blocks every block
		// holding (0, 0); with debris at (4, 4), (3, 3) fails and (3, 2) is taken; debris at (3,
		// 2) and (2, 4) then blocks (3, 2), (2, 3) and (2, 2) as well.
		Run("call MapController.SpawnPrefabAtCell 1 1 1 1 Debris0");
		Assert.False(map.CanUpgradeAtCell(0, 0, 2, 2));
		Assert.Equal(new Vector2(-1, -1), map.GetUpgradeCell(0, 0, 2, 2));
		Assert.True(map.CanUpgradeAtCell(3, 3, 2, 2));
		Assert.Equal(new Vector2(3, 3), map.GetUpgradeCell(3, 3, 2, 2));
		Run("call MapController.SpawnPrefabAtCell 4 4 1 1 Debris0");
		Assert.Equal(new Vector2(3, 2), map.GetUpgradeCell(3, 3, 2, 2));
		Run("call MapController.SpawnPrefabAtCell 3 2 1 1 Debris0");
		Run("call MapController.SpawnPrefabAtCell 2 4 1 1 Debris0");
		Assert.False(map.CanUpgradeAtCell(3, 3, 2, 2));
		// At (127, 127) a block at the cell would leave the map, so (126, 126) is returned.
		Assert.True(map.CanUpgradeAtCell(127, 127, 2, 2));
		Assert.Equal(new Vector2(126, 126), map.GetUpgradeCell(127, 127, 2, 2));
	}

	[Fact]
	public void AMiningSelectionShownAtASizeIsAtTheCellInTheScreensMiddle()
	{
		EnterWithCommandCenter();
		// The indicator is created fresh; after two frames it sits at the cell under the screen's
		// centre, at the world position of a 3-by-3 placement there.
		MiningSelectionIndicator selection = new GameObject("MiningSelection").AddComponent<MiningSelectionIndicator>();
		selection.DisplayAsSize(3, 3);
		Run("frames 2");
		Vector2 middle = map.GetCellFromScreenPos(new Vector2(Screen.width / 2f, Screen.height / 2f));
		Assert.Equal(middle, selection.GetCurCell());
		Assert.Equal(map.GetWorldPosFromCell((int)middle.x, (int)middle.y, 3, 3), selection.transform.position);
	}

	[Fact]
	public void TheTerrainToolCopiesTheDepositsAndBandsTheSplatMap()
	{
		StartGame();
		// Scene 3 is loaded directly with current_base 2, so Generate copies source deposit
		// texture 2 into the resource map; generation reports busy right after the call and
		// finished four frames later.
		SecurePlayerPrefs.SetString("current_base", "2");
		Run("call SceneManager.LoadScene 3");
		Run("frames 2");
		TerrainGenerator terrain = Find<TerrainGenerator>();
		Run("call TerrainGenerator.Generate");
		Assert.True(terrain.IsGenerating());
		Run("frames 4");
		Assert.True(terrain.IsFinishedGenerating());
		Assert.Equal(terrain.sourceDepositTextures[2].GetPixels(), terrain.resourceMap.GetPixels());
		// After RegenSplat the 64-wide splat map holds weight only in its red channel at (10, 10).
		Run("call TerrainGenerator.RegenSplat");
		Run("frames 20");
		Assert.True(terrain.IsFinishedGenerating());
		Assert.Equal(64, terrain.splatMap.width);
		Assert.Equal(new Color(1f, 0f, 0f, 0f), terrain.splatMap.GetPixel(10, 10));
	}

	[Fact]
	public void TheNoiseToolDrawsAndSavesAResourceTextureAgainOnEachClickAndItsVeinsGoToAFile()
	{
		StartGame();
		// Loading scene 3 alone makes the noise tool write its PNG into the data folder; after the
		// file is deleted, a touch must write it again with a new texture object.
		Run("call SceneManager.LoadScene 3");
		Run("frames 2");
		string png = DataFile("pelbebexresources.png");
		Assert.True(File.Exists(png));
		Texture2D drawn = (Texture2D)Find<NoiseTest>().cubeRenderer.material.mainTexture;
		Assert.Equal(64, drawn.width);
		File.Delete(png);
		Run("touch 100 100");
		Assert.True(File.Exists(png));
		Assert.NotSame(drawn, Find<NoiseTest>().cubeRenderer.material.mainTexture);

		// The vein file written by the command and the one from a direct call on the same texture
		// must match byte for byte; the trailing -1 is passed as it stands.
		Run("call ResourceVein.GetResourceVeinsFromMap NoiseTest 16 " + DataFile("noise.veins") + " -1");
		ResourceVein.GetResourceVeinsFromMap((Texture2D)Find<NoiseTest>().cubeRenderer.material.mainTexture, 16, DataFile("expected.veins"));
		Assert.Equal(File.ReadAllBytes(DataFile("expected.veins")), File.ReadAllBytes(DataFile("noise.veins")));
	}

	[Fact]
	public void TheVeinFileOfAMapHoldsItsConnectedDepositsAndAVeinLoadsBack()
	{
		StartGame();
		// With 4 as the second argument the 8-pixel texture is split into 4 cells a side, 2 pixels
		// each, and both axes come out flipped: red pixels x 0 to 3, y 0 to 1 fall in cells x 0 to
		// 1, z 0, stored as (3, 3) and (2, 3); the blue pixel at (6, 6) is cell (3, 3), stored as
		// (0, 0).
		Texture2D texture = new Texture2D(8, 8);
		for (int x = 0; x < 4; x++)
		{
			texture.SetPixel(x, 0, new Color(1f, 0f, 0f, 1f));
			texture.SetPixel(x, 1, new Color(1f, 0f, 0f, 1f));
		}
		texture.SetPixel(6, 6, new Color(0f, 0f, 1f, 1f));
		string file = DataFile("veins.bin");
		ResourceVein.GetResourceVeinsFromMap(texture, 4, file);

		using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
		{
			// The file starts with the vein count, 2, followed by each vein's data in turn, metal
			// first.
			Assert.Equal(2, reader.ReadInt32());
			ResourceVein metal = new ResourceVein();
			metal.Load(reader);
			Assert.Equal(ResourceVeinType.METAL, metal.GetType());
			Assert.Equal(2, metal.GetCells().Length);
			Assert.True(metal.HasCell(new Vector2(3, 3)) && metal.HasCell(new Vector2(2, 3)));
			ResourceVein silica = new ResourceVein();
			silica.Load(reader);
			Assert.Equal(ResourceVeinType.SILICA, silica.GetType());
			Assert.Equal(new[] { new Vector2(0, 0) }, silica.GetCells());
		}
	}
}
