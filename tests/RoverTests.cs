using System.Linq;
using UnityEngine;
using Xunit;

public class RoverTests : BaseSceneTest
{
	RoverManager Rovers
	{
		get { return Find<RoverManager>(); }
	}

	static string ScreenAt(Component _c)
	{
		return _c.transform.position.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + _c.transform.position.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	[Fact]
	public void Explore()
	{
		EnterWithCommandCenter();
		Run("call MapController.SpawnBuilding 62 58 Buildings/RoverBayPrefab true 0 false 2 2");
		Run("call UnlockDisplayController.Hide");
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Run("call SpecialistViewController.ShowRecruits");
		Run("frames 1");
		Run("call SpecialistDisplayListItem.ToggleSelected");
		Run("call SpecialistRecruitController.RecruitSpecialist");
		Run("frames 2");
		RoverController r = Rovers.GetRovers()[0];
		System.Console.WriteLine(r.name + " " + r.transform.position + " " + map.GetCellFromWorldPos(r.transform.position));
		Find<PlayerController>().transform.position = new Vector3(0f, 50f, 0f);
		Run("touch " + At(60, 66));
		Run("call BuildingRaycaster.TestRay");
		Find<POIOverlayController>().showRoverButton.Press();
		Run("frames 1");
		Find<POIOverlayController>().roverMenu.GetComponentInChildren<RoverDisplayListItem>().selectButton.GetComponent<UnityEngine.UI.Button>().Press();
		Run("frames 1");
		System.Console.WriteLine(Run("show"));
		SpecialistDisplayListItem spec = Find<BuildingInfoOverlayController>().specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>();
		SpecialistSlotDisplayController slot = Find<BuildingInfoOverlayController>().specialistSlotControllers[0];
		Find<BuildingInfoOverlayController>().CheckSpecialistSelectionDragPosition(spec, slot);
		System.Console.WriteLine(r.GetNumAssignedSpecialists());
		Run("call BuildingInfoOverlayController.Hide");
		Run("frames 1");
		System.Console.WriteLine(Find<POIOverlayController>().deployButton.interactable);
		Find<POIOverlayController>().deployButton.Press();
		for (int i = 0; i < 40; i++)
		{
			Run("wait 2");
			System.Console.WriteLine(r.transform.position + " " + map.GetCellFromWorldPos(r.transform.position) + " cargo " + r.GetCargo() + " metal " + resources.GetCurResourceCount(ResourceType.METAL) + " idle " + r.IsIdle() + " cell " + map.GetMetalAtCell(60,66));
		}
		System.Console.WriteLine(Run("show"));
	}
}
