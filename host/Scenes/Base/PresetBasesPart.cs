/*
 * Builds the list of ready-made starting bases offered for loading. BuildPresetBases sets up a
 * load-button controller with a button-and-label row prefab, then hangs one LoadParameters object
 * per preset under the controller's parametersRoot. Each preset gets a base index, its starting
 * metal, silica and food, and buildings made by Building from a type name, a cell and a square
 * size.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The preset bases: a list of ready-made bases offered in the base they are meant for, each building its
/// buildings and setting its resources.
/// </summary>
public static partial class BaseScene
{
	static partial void BuildPresetBases()
	{
		// The controller is added to Canvas; its row prefab is then given a Button and an empty
		// label before being parked with the other prefabs.
		LoadButtonDisplayController loader = SceneKit.Add<LoadButtonDisplayController>("PresetBases", Canvas);
		loader.buttonPrefab.AddComponent<Button>();
		SceneKit.Label("Label", loader.buttonPrefab.transform, "");
		loader.buttonPrefab.transform.SetParent(mapAndBuildingPrefabs, false);

		Transform presets = loader.parametersRoot.transform;
		// Example: "Starter colony" is offered in base 0 with 2000 metal, 2000 silica and 100
		// food, a 2-by-2 command center at cell (64,64) and a 1-by-1 habitat at (62,62).
		Preset(presets, "Starter colony", 0, 2000, 2000, 100, Building("CommandCenter", 64, 64, 2), Building("Habitat", 62, 62, 1));
		Preset(presets, "Outpost", 1, 3000, 3000, 200,
			Building("CommandCenter", 64, 64, 2), Building("Habitat", 62, 62, 1), Building("Solar", 62, 63, 1), Building("Greenhouse", 62, 64, 1));
		Preset(presets, "Mining camp", 1, 5000, 1000, 50, Building("CommandCenter", 64, 64, 2), Building("Solar", 62, 63, 1));
	}

	static void Preset(Transform _parent, string _name, int _base, int _metal, int _silica, int _food, params LoadParameters.PresetBuilding[] _buildings)
	{
		LoadParameters preset = new GameObject(_name).AddComponent<LoadParameters>();
		preset.transform.SetParent(_parent, false);
		preset.baseAvailableIn = _base;
		preset.buildings = _buildings;
		// The array reaches index FOODWATER so all three writes below fit; any other resource slot
		// stays zero.
		preset.resourceCounts = new int[(int)ResourceType.FOODWATER + 1];
		preset.resourceCounts[(int)ResourceType.METAL] = _metal;
		preset.resourceCounts[(int)ResourceType.SILICA] = _silica;
		preset.resourceCounts[(int)ResourceType.FOODWATER] = _food;
	}

	static LoadParameters.PresetBuilding Building(string _type, int _cellX, int _cellZ, int _size)
	{
		// Example: Building("Solar", 62, 63, 1) gives prefabName "Buildings/SolarPrefab" at cell
		// (62,63) with width and length both 1, so only square footprints can be made here.
		return new LoadParameters.PresetBuilding { prefabName = "Buildings/" + _type + "Prefab", cellX = _cellX, cellZ = _cellZ, width = _size, length = _size };
	}
}
