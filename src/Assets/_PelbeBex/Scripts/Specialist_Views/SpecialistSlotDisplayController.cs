/*
 * Runs one specialist slot in a building, training or launch-pad view: it shows a specialist's
 * portrait and stats, an empty slot or a locked message, and lets the player drag the portrait to
 * another slot. StartFollow lifts the portrait out of the slot, and Update then moves it with the
 * pointer. On release, OnPointerUp raycasts for the slot underneath and moves the specialist
 * there, leaves it in place or removes it. After a move or removal it refreshes whichever of the
 * three overlays is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SpecialistSlotDisplayController : MonoBehaviour, IPointerUpHandler {
	#region PUBLIC_FIELDS
	public GameObject specialistDisplayObject;
	public GameObject emptySlotDisplayObject;
	public GameObject lockedSlotDisplayObject;

	public AudioSource draggedOnAudio;
	public AudioSource draggedOffAudio;

	public Text lockedLabel;
	public Text nameLabel;
	public Text skillLevelLabel;

	public Image healthBarFill;
	public Image hairImage;
	public Image faceImage;

	/// <summary>
	/// Slot position passed to AssignToBuilding or AssignToRover when another slot's specialist is
	/// dropped here.
	/// </summary>
	public int index;
	#endregion

	#region PRIVATE_FIELDS
	/// <summary>
	/// Null when the slot is empty; it is cleared after a move or removal, so this slot stops
	/// updating the health and skill labels.
	/// </summary>
	private SpecialistController activeController;
	private BuildingInfoOverlayController specialistView;
	private TrainingBuildingInfoView trainingView;
	private LaunchPadOverlayController launchController;
	private SpecialistManager specialistManager;

	/// <summary>
	/// While true, Update places the portrait at the pointer plus offset, which is the gap measured
	/// in StartFollow.
	/// </summary>
	private bool followMouse = false;
	private Vector2 offset;
	private Vector2 invScreenRes;
	private RectTransform myRect;

	private Transform originalParent;
	private Vector2 originalPos;
	#endregion

	#region PUBLIC_METHODS
	/// <summary>
	/// Called on start.
	/// </summary>
	void Start() {
		specialistView = FindObjectOfType<BuildingInfoOverlayController>();
		launchController = FindObjectOfType<LaunchPadOverlayController>();
		trainingView = FindObjectOfType<TrainingBuildingInfoView>();
		specialistManager = FindObjectOfType<SpecialistManager>();
		myRect = specialistDisplayObject.GetComponent<RectTransform>();

		// Cached once here and used to turn pointer pixels into 0–1 fractions of the screen.
		invScreenRes = new Vector2(1.0f / Screen.width, 1.0f / Screen.height);

		// Home position and parent that StopFollow restores; they are saved before any drag can
		// reparent the portrait.
		originalPos = myRect.anchoredPosition;
		originalParent = transform;
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	void Update() {
		// Health and skill level are read every frame, but only while the specialist has an active
		// skill.
		if (activeController != null) {
			SpecialistSkill activeSkill = activeController.GetActiveSkill();
			if (activeSkill != null) {
				healthBarFill.fillAmount = activeController.GetCurrentHealthPercent();
				skillLevelLabel.text = "" + activeController.GetCurrentSkillLevel(activeSkill.data.name);
			}
		}

		if (followMouse) {
			Vector2 pointerPos = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			// Converts pixels to 1920x1080 space: on a 960x540 screen a touch at (480, 270)
			// becomes (0.5, 0.5) and then (960, 540). The first touch takes priority over the
			// mouse.
			pointerPos = Vector2.Scale(new Vector2(1920, 1080), Vector2.Scale(pointerPos, invScreenRes));
			myRect.anchoredPosition = pointerPos + offset;
		}
	}

	/// <summary>
	/// Hides all the displays.
	/// </summary>
	private void HideAll() {
		specialistDisplayObject.SetActive(false);
		emptySlotDisplayObject.SetActive(false);
		lockedSlotDisplayObject.SetActive(false);
	}

	/// <summary>
	/// Shows the provided specialist in this slot.
	/// </summary>
	/// <param name="_controller">_controller.</param>
	public void ShowSpecialist(SpecialistController _controller) {
		if (draggedOnAudio != null) {
			draggedOnAudio.Play();
		}

		HideAll();

		if (specialistManager == null) {
			specialistManager =  FindObjectOfType<SpecialistManager>();
		}
		
		// Labels and sprites change only for a non-null controller; the specialist display is
		// turned on either way.
		activeController = _controller;
		if (_controller != null) {
			nameLabel.text = _controller.firstName + " " + _controller.lastName;
			hairImage.sprite = specialistManager.GetHairSprite(_controller.hairSpriteIndex, _controller.isFemale);
			faceImage.sprite = specialistManager.GetFaceSprite(_controller.faceSpriteIndex, _controller.isFemale);
		}
		specialistDisplayObject.SetActive(true);
	}

	/// <summary>
	/// Shows the empty slot for this slot.
	/// </summary>
	public void ShowEmptySlot() {
		HideAll();
		emptySlotDisplayObject.SetActive(true);
	}

	/// <summary>
	/// Shows the locked slow for this slot.
	/// </summary>
	/// <param name="_message">_message.</param>
	public void ShowLockedSlot(string _message) {
		HideAll();
		lockedLabel.text = _message;
		lockedSlotDisplayObject.SetActive(true);
	}

	/// <summary>
	/// Removes the specialist on this slot from it's building / rover.
	/// </summary>
	public void RemoveSpecialist() {
		// Detaches from both the building and the rover, because the slot may belong to either; an
		// empty slot does nothing.
		if (activeController != null) {
			activeController.RemoveFromBuilding();
			activeController.RemoveFromRover();

			specialistDisplayObject.SetActive(false);
			emptySlotDisplayObject.SetActive(true);

			activeController = null;
		}
	}

	/// <summary>
	/// Called to start following the mouse pointer on drag.
	/// </summary>
	public void StartFollow() {
		if (activeController != null) {
			followMouse = true;
			emptySlotDisplayObject.SetActive(true);

			// The portrait is reparented three levels up with its world position kept, so it stays
			// put on screen but is no longer laid out by the slot. The empty-slot display shows
			// underneath it.
			specialistDisplayObject.transform.SetParent(transform.parent.parent.parent, true);
			Vector2 pointerPos = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			pointerPos = Vector2.Scale(new Vector2(1920, 1080), Vector2.Scale(pointerPos, invScreenRes));
			// Keeps the grab point under the pointer: a portrait at (100, 50) with the pointer at
			// (120, 60) gives (-20, -10).
			offset = myRect.anchoredPosition - pointerPos;
		}
	}

	/// <summary>
	/// Called when the user stops pressing (or dragges) on this slot.
	/// </summary>
	public void StopFollow() {
		if (draggedOffAudio != null) {
			draggedOffAudio.Play();
		}

		followMouse = false;
		specialistDisplayObject.transform.SetParent(originalParent);
		myRect.anchoredPosition = originalPos;
	}

	/// <summary>
	/// Called when pointer lets up on this object.
	/// </summary>
	/// <param name="_data">_data.</param>
	public void OnPointerUp(PointerEventData _data) {
		// Collects every UI hit under the release point; the first slot component found decides
		// the outcome.
		var list = new System.Collections.Generic.List<RaycastResult>();
		FindObjectOfType<EventSystem>().RaycastAll(_data, list);

		bool didMove = false;
		for (int i = 0; i < list.Count; i++) {
			SpecialistSlotDisplayController disp = list[i].gameObject.GetComponent<SpecialistSlotDisplayController>();

			if (disp != null && disp != this) {
				// On another unlocked slot, the specialist moves to that slot's index in its
				// building, or in its rover if it has no building. On a locked slot, the loop
				// breaks with didMove still false, so the code below removes the specialist.
				if (!disp.lockedSlotDisplayObject.activeSelf && activeController != null) {
					if (activeController.assignedBuilding != null) {
						activeController.AssignToBuilding(activeController.assignedBuilding, disp.index);
					} else if (activeController.assignedRover != null) {
						activeController.AssignToRover(activeController.assignedRover, disp.index, false);
					}
					activeController = null;

					// Checks the building overlay first, then the training view; otherwise the
					// launch-pad overlay is refreshed.
					if (specialistView.IsShowing()) {
						specialistView.Refresh();
					} else if (trainingView.IsShowing()) {
						trainingView.Refresh();
					} else {
						launchController.Refresh();
					}

					didMove = true;
				}

				break;
			} else if (disp != null && disp == this) {
				didMove = true;
				break;
			}
		}

		// No slot was hit, or a locked one was: the specialist leaves its building and rover
		// entirely.
		if (!didMove && activeController != null) {
			activeController.RemoveFromBuilding();
			activeController.RemoveFromRover();

			activeController = null;

			if (specialistView.IsShowing()) {
				specialistView.Refresh();
			} else if (trainingView.IsShowing()) {
				trainingView.Refresh();
			} else {
				launchController.Refresh();
			}
		}
	}
	#endregion

	#region PRIVATE_METHODS

	#endregion
}
