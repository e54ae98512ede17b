/*
 * Creates the base's disasters and hands them to the scene's DisasterManager in three arrays. Fire
 * and decompression go under the manager as building disasters. A sandstorm under World, with its
 * texts and its sound kept from playing on awake, is the only random disaster, and a rover crash
 * is the only rover disaster. Each building prefab that carries a MaintenanceController also gets
 * a sprite for its area display, and that display is hidden.
 */
using UnityEngine;

/// <summary>
/// Disasters: fires and decompressions in buildings, the sandstorm, rover crashes; and the
/// maintenance bay's area.
/// </summary>
public static partial class BaseScene
{
	static partial void BuildDisasters()
	{
		DisasterManager manager = Object.FindObjectOfType<DisasterManager>();
		manager.buildingDisasterObjs = new[] { SceneKit.Add<FireDisaster>("FireDisaster", manager.transform).gameObject, SceneKit.Add<DecompressionDisaster>("DecompressionDisaster", manager.transform).gameObject };

		GameObject storm = new GameObject("Sandstorm");
		storm.transform.SetParent(World, false);
		SceneKit.Texts(storm,
			"success", "Success!", "Succès !",
			"survived", "You survived the sandstorm!", "Vous avez survécu à la tempête de sable !");
		storm.AddComponent<SandstormDisaster>().stormSource.playOnAwake = false;
		manager.randomDisasterObjs = new[] { storm };

		RoverCrashDisaster crash = SceneKit.Add<RoverCrashDisaster>("RoverCrashDisaster", manager.transform);
		crash.crashChance = 0.02f;
		manager.roverDisasterObjs = new[] { crash.gameObject };

		// The maintenance bay shows its area only while it is focused
		foreach (GameObject prefab in Object.FindObjectOfType<BuildingManager>().buildingPrefabs)
		{
			MaintenanceController maintenance = prefab.GetComponent<MaintenanceController>();
			if (maintenance != null)
			{
				// The prefab itself is changed, not an instance, so every bay later built from it
				// starts with its area display hidden.
				maintenance.maintenanceAreaDisplay.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "MaintenanceArea" };
				maintenance.maintenanceAreaDisplay.SetActive(false);
			}
		}
	}
}
