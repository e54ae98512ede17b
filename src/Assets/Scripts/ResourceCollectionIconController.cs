using UnityEngine;

/// <summary>
/// The "ready to collect" icon over a building; tapping it harvests that building.
/// </summary>
public class ResourceCollectionIconController : MonoBehaviour
{
	[HideInInspector]
	public BuildingController buildingController;



	// MISC METHODS ============================================================================================
	public void Collect()
	{
		if (buildingController != null)
		{
			buildingController.HarvestResources();
		}
	}
}
