/*
 * Shows the pad's specialist slots and assigns a dragged specialist to the slot it is dropped on.
 * Refresh fills each slot display from the pad: slots beyond the pad's specialist count show as
 * locked, and the others show their specialist or an empty slot.
 */
using UnityEngine;

/// <summary>
/// The launch pad's crew overlay: its specialist slots, onto which idle specialists are dragged.
/// </summary>
public class LaunchPadOverlayController : MonoBehaviour {
	public SpecialistSlotDisplayController[] specialistSlotControllers;

	private BuildingController activePad;

	public void CheckSpecialistSelectionDragPosition(SpecialistDisplayListItem _specialist, SpecialistSlotDisplayController _slot) {
		int index = System.Array.IndexOf(specialistSlotControllers, _slot);
		// A slot that is not one of this overlay's gives index -1 and is ignored, as is a slot
		// that currently shows as locked.
		if (activePad != null && index >= 0 && !_slot.lockedSlotDisplayObject.activeSelf) {
			_slot.RemoveSpecialist();
			_specialist.AssignSpecialistToBuilding(index, activePad);
			Refresh();
		}
	}

	public void Refresh() {
		if (activePad == null) {
			return;
		}
		SpecialistController[] crew = activePad.GetSpecialists();
		int numSlots = activePad.GetNumSpecialists();
		for (int i = 0; i < specialistSlotControllers.Length; i++) {
			specialistSlotControllers[i].index = i;
			if (i >= numSlots) {
				specialistSlotControllers[i].ShowLockedSlot(string.Empty);
			} else if (crew[i] != null) {
				specialistSlotControllers[i].ShowSpecialist(crew[i]);
			} else {
				specialistSlotControllers[i].ShowEmptySlot();
			}
		}
	}
}
