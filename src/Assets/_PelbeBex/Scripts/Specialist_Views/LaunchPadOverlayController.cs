using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The launch pad's crew overlay: its specialist slots and the idle specialists to drag onto them.
/// </summary>
public class LaunchPadOverlayController : MonoBehaviour
{
	public Text nameLabel;
	public ScrollMenu specialistAssignmentScrollMenu;
	public SpecialistSlotDisplayController[] specialistSlotControllers;

	private UIController uiController;
	private SpecialistManager specialistManager;
	private BuildingController activePad;

	private void Initialize()
	{
		if (uiController == null)
		{
			uiController = FindObjectOfType<UIController>();
			specialistManager = FindObjectOfType<SpecialistManager>();
		}
	}

	public void ShowLaunchPad(BuildingController _pad)
	{
		Initialize();
		activePad = _pad;
		nameLabel.text = activePad.GetName();

		SpecialistController[] crew = activePad.GetSpecialists();
		int numSlots = activePad.GetNumSpecialists();
		for (int i = 0; i < specialistSlotControllers.Length; i++)
		{
			specialistSlotControllers[i].index = i;
			if (i >= numSlots)
			{
				specialistSlotControllers[i].ShowLockedSlot(string.Empty);
			}
			else if (crew[i] != null)
			{
				specialistSlotControllers[i].ShowSpecialist(crew[i]);
			}
			else
			{
				specialistSlotControllers[i].ShowEmptySlot();
			}
		}

		SpecialistController[] idle = specialistManager.GetIdleSpecialists();
		GameObject[] items = specialistAssignmentScrollMenu.CreateMenu(idle.Length);
		for (int i = 0; i < idle.Length; i++)
		{
			SpecialistDisplayListItem item = items[i].GetComponent<SpecialistDisplayListItem>();
			item.specialistViewController = FindObjectOfType<SpecialistViewController>();
			item.specialistSelectionController = FindObjectOfType<BuildingInfoOverlayController>();
			item.trainingView = FindObjectOfType<TrainingBuildingInfoView>();
			item.launchOverlayController = this;
			item.specialistManager = specialistManager;
			item.recruitController = FindObjectOfType<SpecialistRecruitController>();
			item.SetOriginalPos();
			item.DisplaySpecialist(idle[i], "none");
		}

		uiController.ShowStateAsOverlay("LaunchPadOverlay");
	}

	public void Hide()
	{
		activePad = null;
		uiController.HideOverlay("LaunchPadOverlay");
	}

	public void CheckSpecialistSelectionDragPosition(SpecialistDisplayListItem _specialist, SpecialistSlotDisplayController _slot)
	{
		int index = System.Array.IndexOf(specialistSlotControllers, _slot);
		if (activePad != null && index >= 0 && !_slot.lockedSlotDisplayObject.activeSelf)
		{
			_slot.RemoveSpecialist();
			_specialist.AssignSpecialistToBuilding(index, activePad);
			Refresh();
		}
	}

	public void Refresh()
	{
		if (activePad != null)
		{
			ShowLaunchPad(activePad);
		}
	}
}
