/*
 * Builds the base map under World: an inactive holder for map prefabs, a flat collider over the
 * 128 by 128 grid, and a MapController given its deposit, debris and well settings. It also adds
 * the buttons that switch between ground and topographic views, the debris and deuterium well
 * prefabs, and a rock obstacle. BuildMap sets mapAndBuildingPrefabs, which MapPOIPrefab parents
 * into, and ends by calling BuildScan and BuildPOIOverlay. The scan part builds a three-level area
 * indicator and a ScanController wired to its buttons; the overlay part builds the POI popup state
 * and fills tapPOIs. DepositMap and PaintCells draw the textures handed to the map as resource map
 * sources.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map of the base: the grid and its deposits, the fog, debris and wells, scanning and the points of interest.
/// </summary>
public static partial class BaseScene
{
	/// <summary>
	/// The map is 128 cells on a side; the collider, the MapController's size and the deposit
	/// texture all derive from it, the texture as 128 × 2 = 256 pixels a side.
	/// </summary>
	public const int MAP_CELLS = 128;
	public const int DEPOSIT_PIXELS_PER_CELL = 2;

	// Prefabs of the map and the buildings live under an inactive holder, as assets do.
	static Transform mapAndBuildingPrefabs;
	/// <summary>
	/// Filled by BuildPOIOverlay in the order metal, silica, explore, so index 2 is the explore
	/// popup, the only one without resources.
	/// </summary>
	static POIController[] tapPOIs;

	static partial void BuildMap()
	{
		// Set at the very start of BuildMap because MapPOIPrefab parents every POI prefab here and
		// needs this field already assigned.
		mapAndBuildingPrefabs = new GameObject("MapAndBuildingPrefabs").transform;
		mapAndBuildingPrefabs.gameObject.SetActive(false);

		// The grid: one world unit a cell, centred on the origin, picked by rays on layer 8
		GameObject mapObject = new GameObject("Map");
		mapObject.transform.SetParent(World, false);
		mapObject.layer = 8;
		BoxCollider mapCollider = mapObject.AddComponent<BoxCollider>();
		// The collider is only 0.01 high, and with the grid centred on the origin its edges lie at
		// -64 and +64 on x and z.
		mapCollider.size = new Vector3(MAP_CELLS, 0.01f, MAP_CELLS);
		mapObject.AddComponent<MeshRenderer>();
		MapController map = mapObject.AddComponent<MapController>();
		map.widthInCells = MAP_CELLS;
		map.lengthInCells = MAP_CELLS;
		map.startScale = new Vector2(MAP_CELLS, MAP_CELLS);
		map.chanceOfDebris = 0.05f;
		map.chanceOfDeuteriumWell = 0.02f;
		map.maxMetal = 50;
		map.maxSilica = 50;
		map.maxDeuterium = 100;
		map.metalColour = new Color(0.8f, 0.3f, 0.1f, 1f);
		map.silicaColour = new Color(0.2f, 0.5f, 0.9f, 1f);
		map.deuteriumColour = new Color(0.3f, 0.9f, 0.4f, 1f);
		map.terrainMat = new Material { name = "Terrain" };
		map.topoTerrainMat = new Material { name = "TopoTerrain" };
		map.fogMap = new Texture2D(1, 1);
		map.resourceMapSources = new Texture2D[4];
		map.terrainTextures = new Texture2D[4];
		// Each of the four slots gets its own texture from a fresh DepositMap call, so they share
		// content but not the object. Each slot also gets a 16 by 16 terrain texture named
		// Terrain0 to Terrain3.
		for (int i = 0; i < 4; i++)
		{
			map.resourceMapSources[i] = DepositMap();
			map.terrainTextures[i] = new Texture2D(16, 16) { name = "Terrain" + i };
		}
		// Both faders start with alpha 0, and the grid's renderer is taken from its fader's own
		// object.
		map.heatmapFader = Fader("Heatmap", mapObject.transform);
		map.gridFader = Fader("Grid", mapObject.transform);
		map.gridDisplayRenderer = map.gridFader.GetComponent<Renderer>();
		map.disableInTopoView = new[] { new GameObject("Rocks"), new GameObject("Shadows") };
		map.enableInTopoView = new[] { new GameObject("TopoLegend") };
		// Only Rocks and Shadows are parented under the map here; the arrays are rebuilt further
		// down, after this loop, so the view buttons appended to them stay under the HUD.
		foreach (GameObject go in map.disableInTopoView)
		{
			go.transform.SetParent(mapObject.transform, false);
		}
		map.enableInTopoView[0].transform.SetParent(mapObject.transform, false);
		// The scene starts in ground view, so the topographic legend and the scan icon begin
		// hidden.
		map.enableInTopoView[0].SetActive(false);
		map.scanIconDisplay.SetActive(false);

		// The HUD's way into the topographic view and out of it, each shown in the view it leaves
		Button topo = SceneKit.Add<Button>("TopoViewButton", defaultViewDisplay().transform);
		// Both buttons call SetIconsActive, true on the way into the topographic view and false on
		// the way out; the ground button starts hidden like the legend.
		topo.onClick.AddPersistentListener(map, "SetIconsActive", true);
		Button ground = SceneKit.Add<Button>("GroundViewButton", defaultViewDisplay().transform);
		ground.onClick.AddPersistentListener(map, "SetIconsActive", false);
		ground.gameObject.SetActive(false);
		// Rebuilt to append the buttons, so entering the topographic view hides Rocks, Shadows and
		// the topo button and shows the legend and the ground button.
		map.disableInTopoView = new[] { map.disableInTopoView[0], map.disableInTopoView[1], topo.gameObject };
		map.enableInTopoView = new[] { map.enableInTopoView[0], ground.gameObject };

		// The two debris prefabs differ only in duration: 20 for the first, 30 for the second.
		map.debrisPrefabs = new[] { MapPOIPrefab("Debris0", POIType.DEBRIS), MapPOIPrefab("Debris1", POIType.DEBRIS) };
		map.debrisPrefabs[0].GetComponent<POIController>().duration = 20f;
		map.debrisPrefabs[1].GetComponent<POIController>().duration = 30f;
		map.deuteriumWellPOI = MapPOIPrefab("DeuteriumWell", POIType.MINING_DEUTERIUM);
		// The well's POI is marked as having resources, and its controller holds up to 100
		// deuterium, matching the map's maxDeuterium, with a rechargeDuration of 600.
		map.deuteriumWellPOI.GetComponent<POIController>().hasResources = true;
		DeuteriumWellController well = map.deuteriumWellPOI.AddComponent<DeuteriumWellController>();
		well.maxDeuterium = 100;
		well.rechargeDuration = 600f;

		// A rock that blocks its cells
		GameObject rock = new GameObject("Rock");
		rock.transform.SetParent(World, false);
		// A 2 by 2 obstacle at x -20, z 20, well inside the ±64 bounds of the grid.
		rock.transform.position = new Vector3(-20f, 0f, 20f);
		MapObstacle obstacle = rock.AddComponent<MapObstacle>();
		obstacle.widthInTiles = 2;
		obstacle.lengthInTiles = 2;

		// Registered with ORDER_MAP, the same order BuildScan gives the scan controller.
		AddHandler(mapObject, ORDER_MAP);

		BuildScan();
		BuildPOIOverlay();
	}

	/// <summary>The deposits of a base: a metal and a silica vein in sight of the start, and metal beyond it.</summary>
	static Texture2D DepositMap()
	{
		// A 256 by 256 texture. Following the summary's order, red paints the two metal veins and
		// blue the silica one, each 2 by 2 cells: metal at cells 60–61 × 66–67 and 78–79 × 64–65,
		// silica at 67–68 × 60–61.
		Texture2D texture = new Texture2D(MAP_CELLS * DEPOSIT_PIXELS_PER_CELL, MAP_CELLS * DEPOSIT_PIXELS_PER_CELL) { name = "Deposits" };
		PaintCells(texture, 60, 66, 2, 2, new Color(1f, 0f, 0f, 1f));
		PaintCells(texture, 67, 60, 2, 2, new Color(0f, 0f, 1f, 1f));
		PaintCells(texture, 78, 64, 2, 2, new Color(1f, 0f, 0f, 1f));
		return texture;
	}

	/// <summary>Paints the pixel blocks of cells, cell (i, j) lying at ((W - 1 - i) * s, (L - 1 - j) * s).</summary>
	public static void PaintCells(Texture2D _texture, int _cellX, int _cellZ, int _width, int _length, Color _colour)
	{
		// s is pixels per cell, read from the width alone and used on both axes; for the deposit
		// map s = 256 / 128 = 2, while a texture narrower than 128 gives s = 0 and nothing is
		// painted.
		int s = _texture.width / MAP_CELLS;
		for (int i = _cellX; i < _cellX + _width; i++)
		{
			for (int j = _cellZ; j < _cellZ + _length; j++)
			{
				// k walks the s × s pixels of one cell, with k % s the x offset and k / s the y
				// offset. For example, cell (60, 66) with s = 2 has its corner at ((127 − 60) × 2,
				// (127 − 66) × 2) = (134, 122), and k = 0..3 paints (134,122), (135,122),
				// (134,123), (135,123).
				for (int k = 0; k < s * s; k++)
				{
					_texture.SetPixel((MAP_CELLS - 1 - i) * s + k % s, (MAP_CELLS - 1 - j) * s + k / s, _colour);
				}
			}
		}
	}

	static ObjectFadeController Fader(string _name, Transform _parent)
	{
		GameObject go = new GameObject(_name);
		go.transform.SetParent(_parent, false);
		// The material is white with alpha 0, so each fader's object starts invisible.
		go.AddComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
		return go.AddComponent<ObjectFadeController>();
	}

	/// <summary>A point of interest on the map: its controller, and a collider one cell wide a child below it.</summary>
	static GameObject MapPOIPrefab(string _name, POIType _type)
	{
		GameObject go = new GameObject(_name);
		go.transform.SetParent(mapAndBuildingPrefabs, false);
		go.AddComponent<POIController>().type = _type;
		GameObject collider = new GameObject("Collider");
		collider.transform.SetParent(go.transform, false);
		BoxCollider box = collider.AddComponent<BoxCollider>();
		// Centred half a unit up with size 1, the box covers one cell on x and z and rises from
		// the POI's origin to height 1.
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = new Vector3(1f, 1f, 1f);
		return go;
	}

	static void BuildScan()
	{
		// The indicator: one display per level, each with its shape's renderers
		GameObject area = new GameObject("ScanArea");
		area.transform.SetParent(World, false);
		ScanAreaController indicator = area.AddComponent<ScanAreaController>();
		// Index i of widths and lengths belongs to level i + 1, giving squares of 8, 10 and 12
		// cells.
		indicator.widths = new[] { 8, 10, 12 };
		indicator.lengths = new[] { 8, 10, 12 };
		indicator.canBuildColour = Color.green;
		indicator.cantBuildColour = Color.red;
		indicator.levelDisplays = new GameObject[3];
		GameObject[][] shapes = new GameObject[3][];
		for (int i = 0; i < 3; i++)
		{
			indicator.levelDisplays[i] = new GameObject("Level" + (i + 1));
			indicator.levelDisplays[i].transform.SetParent(area.transform, false);
			indicator.levelDisplays[i].SetActive(false);
			GameObject shape = new GameObject("Shape");
			shape.transform.SetParent(indicator.levelDisplays[i].transform, false);
			shape.AddComponent<MeshRenderer>();
			BoxCollider box = shape.AddComponent<BoxCollider>();
			// Each level's shape gets a thin collider of that level's size, e.g. 10 by 0.1 by 10
			// for level 2.
			box.size = new Vector3(indicator.widths[i], 0.1f, indicator.lengths[i]);
			// Each level has a single shape, wrapped in a one-element array for level1Displays to
			// level3Displays.
			shapes[i] = new[] { shape };
		}
		indicator.level1Displays = shapes[0];
		indicator.level2Displays = shapes[1];
		indicator.level3Displays = shapes[2];
		area.SetActive(false);

		GameObject hud = defaultViewDisplay();
		ScanController scan = SceneKit.Add<ScanController>("ScanController", Canvas);
		// The ScanController sits under the Canvas, but its charge display is moved into the HUD;
		// it holds at most 2 charges, with a chargeDuration of 300.
		scan.chargeDisplay.transform.SetParent(hud.transform, false);
		scan.chargeDuration = 300f;
		scan.maxCharges = 2;
		scan.areaIndicator = indicator;
		scan.confirmDisplay.SetActive(false);
		// The scan button both starts the scan and lets the area indicator move; confirm and
		// cancel sit in the confirm display, which starts hidden.
		Button start = SceneKit.Add<Button>("ScanButton", scan.transform);
		start.onClick.AddPersistentListener(scan, "StartScan");
		start.onClick.AddPersistentListener(indicator, "SetCanMove", true);
		Button confirm = SceneKit.Add<Button>("ConfirmScanButton", scan.confirmDisplay.transform);
		confirm.onClick.AddPersistentListener(scan, "AttemptScan");
		Button cancel = SceneKit.Add<Button>("CancelScanButton", scan.confirmDisplay.transform);
		cancel.onClick.AddPersistentListener(scan, "CancelScan");
		AddHandler(scan.gameObject, ORDER_MAP);
		AddPersistentSystem(scan.gameObject);
	}

	/// <summary>The HUD's display, made by the core as the "DefaultView" state.</summary>
	static GameObject defaultViewDisplay()
	{
		return StateNamed("DefaultView").display;
	}

	/// <summary>A UI state whose panel component sits on the state's object, its widgets inside the display.</summary>
	static T StatePanel<T>(string _name) where T : Component
	{
		UIState state = SceneKit.State(_name, Canvas);
		T panel = state.gameObject.AddComponent<T>();
		// Children are gathered first and moved afterwards, because reparenting inside the index
		// loop would lower childCount and shift later indices, skipping children. The display
		// itself stays, so a state with children [display, A, B] ends with A and B under the
		// display.
		List<Transform> widgets = new List<Transform>();
		for (int i = 0; i < state.transform.childCount; i++)
		{
			if (state.transform.GetChild(i).gameObject != state.display)
			{
				widgets.Add(state.transform.GetChild(i));
			}
		}
		foreach (Transform widget in widgets)
		{
			widget.SetParent(state.display.transform, false);
		}
		return panel;
	}

	static void BuildPOIOverlay()
	{
		POIOverlayController overlay = StatePanel<POIOverlayController>("POIOverlay");
		// The rover menu sits in a RoverViewport object inside the rover list display, and the
		// rover SelectionList lives on the menu's own object.
		overlay.roverListDisplay.AddComponent<Animator>();
		overlay.roverMenu = SceneKit.Add<ScrollMenu>("RoverMenu", SceneKit.Obj("RoverViewport", overlay.roverListDisplay.transform).transform);
		overlay.roverList = overlay.roverMenu.gameObject.AddComponent<SelectionList>();
		// The deploy button starts hidden and not interactable; showRoverButton calls
		// ShowDeployOptions with true.
		overlay.deployButton.interactable = false;
		overlay.deployButton.gameObject.SetActive(false);
		overlay.deployButton.onClick.AddPersistentListener(overlay, "DeployActiveRover");
		overlay.showRoverButton.onClick.AddPersistentListener(overlay, "ShowDeployOptions", true);
		Button close = SceneKit.Add<Button>("CloseButton", overlay.poiPopup.transform);
		close.onClick.AddPersistentListener(overlay, "Hide");
		// Each key is followed by its English and then French text, and each POI kind has a _name
		// and a _descript key.
		overlay.translator = SceneKit.Texts(overlay.gameObject,
			"metals_name", "Metal deposit", "Gisement de métal",
			"metals_descript", "A vein of metal ore a rover can mine.", "Un filon de métal qu'un rover peut extraire.",
			"silicas_name", "Silica deposit", "Gisement de silice",
			"silicas_descript", "A vein of silica a rover can mine.", "Un filon de silice qu'un rover peut extraire.",
			"mining_name", "Mixed deposit", "Gisement mixte",
			"mining_descript", "Metal and silica side by side.", "Du métal et de la silice côte à côte.",
			"debris_name", "Debris", "Débris",
			"debris_descript", "Wreckage a rover can clear away.", "Des débris qu'un rover peut dégager.",
			"explore_name", "Unexplored land", "Terrain inexploré",
			"explore_descript", "Send a rover or scan to see what lies here.", "Envoyez un rover ou scannez pour voir ce qu'il y a ici.",
			"deuterium_name", "Deuterium well", "Puits de deutérium",
			"deuterium_descript", "A well of deuterium that refills over time.", "Un puits de deutérium qui se remplit avec le temps.");

		// The popups a tap on open ground opens in sky view
		Transform pois = new GameObject("MapPOIs").transform;
		pois.SetParent(World, false);
		// TapPOI marks every popup as having resources, so only the explore popup needs clearing
		// afterwards; each gets an icon sprite named after it, e.g. MetalPOIIcon.
		tapPOIs = new[] { TapPOI("MetalPOI", POIType.MINING_METALS, pois), TapPOI("SilicaPOI", POIType.MINING_SILICAS, pois), TapPOI("ExplorePOI", POIType.EXPLORE, pois) };
		tapPOIs[2].hasResources = false;
	}

	static POIController TapPOI(string _name, POIType _type, Transform _parent)
	{
		GameObject go = new GameObject(_name);
		go.transform.SetParent(_parent, false);
		POIController poi = go.AddComponent<POIController>();
		poi.type = _type;
		poi.hasResources = true;
		poi.resourceIcon = new Sprite { name = _name + "Icon" };
		return poi;
	}
}
