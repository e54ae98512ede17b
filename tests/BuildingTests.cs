using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests inside a base (base 1, so that no tutorial runs), with the Command Center in the middle of the map.
/// </summary>
public abstract class BaseSceneTest : GameTest
{
	protected MapController map;
	protected ResourceController resources;

	protected BaseSceneTest()
	{
		// The tutorial and the rover panel come with their own parts of the base; until they are there, blank ones stand in.
		Engine.RegisterScene(Scenes.BASE, "Base", () =>
		{
			BaseScene.Build();
			if (UnityEngine.Object.FindObjectOfType<TutorialController>() == null)
			{
				new GameObject("TutorialController").AddComponent<TutorialController>();
			}
			if (UnityEngine.Object.FindObjectOfType<RoverInfoDisplayController>() == null)
			{
				SceneKit.Add<RoverInfoDisplayController>("RoverInfo", BaseScene.Canvas);
			}
		});
	}

	protected void EnterWithCommandCenter()
	{
		EnterBase(1);
		map = Find<MapController>();
		resources = Find<ResourceController>();
		Run("call MapController.ClearArea 56 56 16 16 false");
		Run("call MapController.SpawnBuilding 64 64 Buildings/CommandCenterPrefab true 0 false 2 2");
		Run("frames 2");
	}

	/// <summary>The screen point over the centre of a cell, as "x y".</summary>
	protected string At(int _x, int _z)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(map.GetCenterOfCell(_x, _z));
		return point.x.ToString(CultureInfo.InvariantCulture) + " " + point.y.ToString(CultureInfo.InvariantCulture);
	}

	protected SnapToMapGrid Preview()
	{
		return System.Array.Find(UnityEngine.Object.FindObjectsOfType<SnapToMapGrid>(), s => s.enabled);
	}

	/// <summary>Opens the build menu, buys the first card's building and drags it from where it shows up onto the cell.</summary>
	protected void Place(int _x, int _z)
	{
		Run("call NewBuildingViewController.ShowBuildingMenu");
		Run("frames 1");
		Run("call BuildingInfoController.AttemptPurchase");
		Run("frames 1");
		Vector2 start = map.GetCellFromWorldPos(Preview().transform.position);
		Run("drag " + At((int)start.x, (int)start.y) + " " + At(_x, _z));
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
		Place(62, 62);
		Run("call NewBuildingViewController.ConfirmPurchase");
		Assert.Equal(metal - 50, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(MapCellPathState.IMPASSABLE, map.GetPathStateAtCell(62, 62));
		BuildingController habitat = Find<BuildingManager>().GetBuildingOfType("Buildings/HabitatPrefab");
		Assert.True(habitat.IsConstructing());
		Run("wait 9");
		Assert.True(habitat.IsConstructing());
		Run("wait 2");
		Assert.False(habitat.IsConstructing());
		Run("wait 1");
		Assert.Equal(cap + 10, resources.GetMaxResourceCount(ResourceType.POPULATION));
	}
}
