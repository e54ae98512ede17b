using UnityEngine;

/// <summary>
/// A preset base (named after its GameObject) offered in the base given by baseAvailableIn:
/// BuildBasicBase places its buildings and sets its resources.
/// </summary>
public class LoadParameters : MonoBehaviour
{
	[System.Serializable]
	public class PresetBuilding
	{
		public string prefabName;
		public int cellX;
		public int cellZ;
		public int upgrades;
		public int width = 1;
		public int length = 1;
	}

	public int baseAvailableIn;
	public PresetBuilding[] buildings;
	public int[] resourceCounts;



	public void BuildBasicBase()
	{
		MapController mapController = FindObjectOfType<MapController>();
		for (int i = 0; i < buildings.Length; i++)
		{
			PresetBuilding building = buildings[i];
			mapController.SpawnBuilding(building.cellX, building.cellZ, building.prefabName, true, building.upgrades, true, building.width, building.length);
		}

		ResourceController resourceController = FindObjectOfType<ResourceController>();
		for (int i = 0; i < resourceCounts.Length; i++)
		{
			resourceController.SetResource((ResourceType)i, resourceCounts[i]);
		}
	}
}
