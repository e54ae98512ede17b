using UnityEngine;

/// <summary>
/// Sits beside the launch pad's BuildingController; its crew can only be recalled while the pad is idle.
/// </summary>
public class LaunchPadController : MonoBehaviour
{
	private BuildingController buildingController;

	public bool IsIdle()
	{
		if (buildingController == null)
		{
			buildingController = GetComponent<BuildingController>();
		}
		return buildingController == null || (!buildingController.IsConstructing() && !buildingController.IsUpgrading());
	}
}
