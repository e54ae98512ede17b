/*
 * A draggable list entry that shows one specialist's portrait, name, health bar, four skill bars
 * and current assignment, or the recruit reroll controls when no specialist is bound.
 * DisplaySpecialist binds a SpecialistController, and Update then polls it every frame to refresh
 * bars, level labels, recall-button visibility and the idle animation flag. StartFollow moves the
 * item up the hierarchy and tracks the pointer in a 1920x1080 reference space. OnPointerUp
 * raycasts under the pointer and hands any slot it hits to whichever overlay is showing.
 * StopFollow restores the parent and position recorded by Start or SetOriginalPos, and the
 * selection callbacks pass the bound specialist to the recruit controller.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class SpecialistDisplayListItem : MonoBehaviour, IPointerUpHandler, ISelectionListItem
{
	public GameObject specialistDisplay;
	public GameObject rerollDisplay;
	public GameObject recallButton;
	public Text rerollLabel;

	public GameObject selectedDisplay;

	public int index;
	public SelectionList myList;

	public Animator healthBarAnimator;
	public Animator myAnimator;

	public Text nameLabel;
	public Image faceSprite;
	public Image hairSprite;
	public Image healthFillBar;
	public Image socialFillBar;
	public Text socialLevelLabel;
	public Text socialLabel;
	public Image engineeringFillBar;
	public Text engineeringLevelLabel;
	public Text engineeringLabel;
	public Image explorationFillBar;
	public Text explorationLevelLabel;
	public Text explorationLabel;
	public Image productionFillBar;
	public Text productionLevelLabel;
	public Text productionLabel;
	public GameObject idleIcon;
	public GameObject buildingIcon;
	public GameObject roverIcon;
	public Text assignmentLabel;
	public DynamicTranslationController translator;

	public AudioSource pressedAudio;

	public SpecialistViewController specialistViewController;
	public BuildingInfoOverlayController specialistSelectionController;
	public TrainingBuildingInfoView trainingView;
	public LaunchPadOverlayController launchOverlayController;
	public SpecialistManager specialistManager;
	public SpecialistRecruitController recruitController;

	public Color defaultColour = Color.white;
	public Color highlightedColour = Color.white;

	/// <summary>
	/// True between StartFollow and StopFollow; while set, Update moves the item and skips the
	/// level-up animation branch.
	/// </summary>
	private bool followMouse = false;
	private SpecialistController activeController = null;
	/// <summary>
	/// Difference between the item's anchored position and the pointer at drag start, in reference
	/// units, so the item keeps its grab point instead of snapping its anchor to the pointer.
	/// </summary>
	private Vector2 offset;
	/// <summary>
	/// Reciprocal of the screen size in pixels, captured once in Start; multiplying a pixel
	/// position by it gives a 0..1 fraction of the screen.
	/// </summary>
	private Vector2 invScreenRes;
	private RectTransform myRect;
	/// <summary>
	/// LaunchPadController on the assigned building, cached by DisplaySpecialist; null when there
	/// is no building or the building has no such component.
	/// </summary>
	private LaunchPadController launchControl = null;

	/// <summary>
	/// Where StopFollow returns the item after a drag; recorded in Start and refreshed by
	/// SetOriginalPos.
	/// </summary>
	private Transform originalParent;
	private Vector2 originalPos;

	void Start()
	{
		myRect = GetComponent<RectTransform>();
		invScreenRes = new Vector2(1.0f / Screen.width, 1.0f / Screen.height);

		originalPos = myRect.anchoredPosition;
		originalParent = transform.parent;
	}

	/// <summary>
	/// Plays the shared level-up clip on layer 0, then a glow on one layer per skill: 1
	/// engineering, 2 exploration, 3 social, 4 production. The layer order differs from the
	/// parameter order.
	/// </summary>
	void PlaySkillLevelAnimation(bool _engineering, bool _exploration, bool _production, bool _social)
	{
		if((myAnimator != null && _engineering) || _exploration || _production || _social)
		{
			myAnimator.Play("SpecialistLevelUp", 0);

			if(_engineering == true)
			{
				myAnimator.Play("LevelUpGlow", 1);
			}

			if(_exploration == true)
			{
				myAnimator.Play("LevelUpGlow", 2);
			}

			if(_social == true)
			{
				myAnimator.Play("LevelUpGlow", 3);
			}

			if(_production == true)
			{
				myAnimator.Play("LevelUpGlow", 4);
			}
		}
	}

	public SpecialistController GetSpec()
	{
		// Null after DisplayRecruitControls.
		return activeController;
	}

	void Update()
	{
		if(activeController != null)
		{
			// Percent values go straight into Image.fillAmount, which Unity keeps within 0..1.
			healthFillBar.fillAmount = activeController.GetCurrentHealthPercent();
			socialFillBar.fillAmount = activeController.GetCurrentSkillPercent("Social");
			engineeringFillBar.fillAmount = activeController.GetCurrentSkillPercent("Engineering");
			explorationFillBar.fillAmount = activeController.GetCurrentSkillPercent("Exploration");
			productionFillBar.fillAmount = activeController.GetCurrentSkillPercent("Production");

			// Concatenating with an empty string turns the integer level into label text.
			socialLevelLabel.text = "" + activeController.GetCurrentSkillLevel("Social");
			engineeringLevelLabel.text = "" + activeController.GetCurrentSkillLevel("Engineering");
			explorationLevelLabel.text = "" + activeController.GetCurrentSkillLevel("Exploration");
			productionLevelLabel.text = "" + activeController.GetCurrentSkillLevel("Production");

			// The recall button is shown when the specialist is in a non-launch-pad building, in
			// an idle launch pad, or in an idle rover, and hidden otherwise. The two branches are
			// exact complements. Checking activeSelf first means SetActive is only called when the
			// state actually changes.
			if(recallButton != null)
			{
				if(recallButton.activeSelf == true && 
					(activeController.assignedBuilding == null || (launchControl != null && launchControl.IsIdle() == false)) &&
					(activeController.assignedRover == null || activeController.assignedRover.IsIdle() == false))
				{
					recallButton.SetActive(false);
				}
				else if(recallButton.activeSelf == false && 
					((activeController.assignedBuilding != null && (launchControl == null || launchControl.IsIdle())) || 
					(activeController.assignedRover != null && activeController.assignedRover.IsIdle())))
				{
					recallButton.SetActive(true);
				}
			}

			if(healthBarAnimator != null)
			{
				// IsIdle drives the health bar animation and is true only when the specialist has
				// neither a rover nor a building.
				if(activeController.assignedRover == null && activeController.assignedBuilding == null)
				{
					healthBarAnimator.SetBool("IsIdle", true);
				}
				else
				{
					healthBarAnimator.SetBool("IsIdle", false);
				}
			}
		}

		if(followMouse == true)
		{
			// The first touch takes priority over the mouse whenever any touch is present.
			Vector2 curPos = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			// Converts pixels to the 1920x1080 reference space. For example, on a 1280x720 screen
			// a pointer at (640,360) becomes (0.5,0.5), then (960,540).
			curPos = Vector2.Scale(new Vector2(1920.0f, 1080.0f), Vector2.Scale(curPos, invScreenRes));
			myRect.anchoredPosition = curPos + offset;
		}
		else if(myAnimator != null && activeController != null)
		{
			// The four level-up flags are read before the Mark...LevelsSeen calls below, and this
			// happens on every frame that is not a drag.
			PlaySkillLevelAnimation(activeController.DisplayEngineeringLevelUp(), 
									activeController.DisplayExplorationLevelUp(), 
									activeController.DisplayProductionLevelUp(), 
									activeController.DisplaySocialLevelUp());

			activeController.MarkEngineeringLevelsSeen();
			activeController.MarkExplorationLevelsSeen();
			activeController.MarkSocialLevelsSeen();
			activeController.MarkProductionLevelsSeen();
		}
	}

	public void DisplaySpecialist(SpecialistController _controller, string _highlightedSkill = "none")
	{
		// Looked up lazily, because this can run before anything assigns the manager.
		if(specialistManager == null)
		{
			specialistManager = GameObject.FindObjectOfType<SpecialistManager>();
		}
		
		rerollDisplay.SetActive(false);
		faceSprite.sprite = specialistManager.GetFaceSprite(_controller.faceSpriteIndex, _controller.isFemale);
		hairSprite.sprite = specialistManager.GetHairSprite(_controller.hairSpriteIndex, _controller.isFemale);

		// The highlight name must match exactly; the default "none" matches no skill, so every
		// label gets defaultColour.
		explorationLabel.color = explorationLevelLabel.color = (_highlightedSkill == "Exploration") ? highlightedColour : defaultColour;
		engineeringLabel.color = engineeringLevelLabel.color = (_highlightedSkill == "Engineering") ? highlightedColour : defaultColour;
		productionLabel.color = productionLevelLabel.color = (_highlightedSkill == "Production") ? highlightedColour : defaultColour;
		socialLabel.color = socialLevelLabel.color = (_highlightedSkill == "Social") ? highlightedColour : defaultColour;

		activeController = _controller;
		// Icons and the assignment label are refreshed only when idleIcon is wired. The label
		// prefers the rover name, then the building name, then the translated "idle" text.
		// launchControl is cached here and is not refreshed by Update.
		if(activeController != null && idleIcon != null)
		{
			idleIcon.SetActive(activeController.assignedBuilding == null && activeController.assignedRover == null);
			buildingIcon.SetActive(activeController.assignedBuilding != null);
			roverIcon.SetActive(activeController.assignedRover != null);
			launchControl = activeController.assignedBuilding == null ? null : activeController.assignedBuilding.GetComponent<LaunchPadController>();
			assignmentLabel.text = activeController.assignedRover != null ? activeController.assignedRover.gameObject.name : 
								   activeController.assignedBuilding != null ? activeController.assignedBuilding.GetName() : 								   
								   translator.GetText("idle");
		}

		nameLabel.text = activeController.firstName + " " + activeController.lastName;
		specialistDisplay.SetActive(true);
	}

	public void DisplayRecruitControls()
	{
		// Clearing the controller stops Update's per-frame refresh and makes GetSpec return null.
		activeController = null;
		specialistDisplay.SetActive(false);
		rerollDisplay.SetActive(true);
	}

	public void StartFollow()
	{
		followMouse = true;
		// Moves the item three levels up so it is no longer laid out inside its list container
		// while dragged. It relies on myRect and invScreenRes having been set in Start.
		transform.SetParent(transform.parent.parent.parent);

		Vector2 curPos = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
		curPos = Vector2.Scale(new Vector2(1920.0f, 1080.0f), Vector2.Scale(curPos, invScreenRes));
		// Uses the same pixel-to-reference conversion as Update, so the first dragged frame lands
		// exactly where the item already was.
		offset = myRect.anchoredPosition - curPos;
	}

	public void RecallSpecialist()
	{
		if(activeController != null)
		{
			// A rover is left only when it is idle, but a building is left unconditionally.
			if(activeController.assignedRover != null && activeController.assignedRover.IsIdle())
			{
				activeController.RemoveFromRover();
			}

			if(activeController.assignedBuilding != null)
			{
				activeController.RemoveFromBuilding();
			}

			// Re-displays the specialist to refresh the icons and label; this also resets any
			// skill highlight to the default colour.
			DisplaySpecialist(activeController);
		}
	}

	public void StopFollow()
	{
		followMouse = false;
		// Sound is played only when the object is active in the hierarchy.
		if(gameObject.activeInHierarchy) pressedAudio.Play();
		transform.SetParent(originalParent);
		myRect.anchoredPosition = originalPos;
	}

	public void GoToAssignment()
	{
		if(activeController != null)
		{			
			// Acts only while the selection overlay or training view is showing. A building
			// assignment takes precedence over a rover, and the three views are hidden once the
			// target is displayed.
			if(specialistSelectionController.IsShowing() || trainingView.IsShowing())
			{
				if(activeController.assignedBuilding != null)
				{					
					FindObjectOfType<BuildingViewController>().DisplayBuilding(activeController.assignedBuilding);
					specialistSelectionController.Hide();
					trainingView.Hide();
					specialistViewController.Hide();
				}
				else if(activeController.assignedRover != null)
				{					
					FindObjectOfType<RoverInfoDisplayController>().ShowRover(activeController.assignedRover);
					specialistSelectionController.Hide();
					trainingView.Hide();
					specialistViewController.Hide();
				}
			}
		}
	}

	public void AssignSpecialistToBuilding(int _slot, BuildingController _building)
	{
		activeController.AssignToBuilding(_building, _slot);
	}

	public void AssignSpecialistToRover(int _slot, RoverController _rover, bool _fromUser = false)
	{
		activeController.AssignToRover(_rover, _slot, _fromUser);
	}

	public Vector2 GetCurInputPos()
	{
		// Reverses the drag offset to recover the pointer position in reference units; meaningful
		// only while following.
		return myRect.anchoredPosition - offset;
	}

	public void OnPointerUp(PointerEventData _data)
	{
		if(activeController != null)
		{
			// GoToAssignment runs before the raycast, so the IsShowing checks below see whatever
			// overlay state it leaves behind.
			GoToAssignment();
			List<RaycastResult> results = new List<RaycastResult>();
			FindObjectOfType<EventSystem>().RaycastAll(_data, results);

			for(int i=0;i<results.Count;++i)
			{
				SpecialistSlotDisplayController slot = results[i].gameObject.GetComponent<SpecialistSlotDisplayController>();
				if(slot != null)
				{
					// Every slot hit is routed, in priority order: building selection overlay,
					// then training view, then the launch pad overlay as the fallback.
					if(specialistSelectionController.IsShowing())
					{
						specialistSelectionController.CheckSpecialistSelectionDragPosition(this, slot);
					}
					else if(trainingView.IsShowing())
					{
						trainingView.CheckSpecialistSelectionDragPosition(this, slot);
					}
					else
					{
						launchOverlayController.CheckSpecialistSelectionDragPosition(this, slot);
					}
				}	
			}
		}
	}

	public void AttemptRecruit()
	{
		recruitController.DisplayRecruits();
	}

	//ISelectionListItem
	public void OnSelected()
	{
		// Passes the bound specialist on; this is null when the item shows recruit controls.
		recruitController.SelectSpecialist(activeController);
		selectedDisplay.SetActive(true);
	}

	public void OnDeselected()
	{
		recruitController.SelectSpecialist(null);
		selectedDisplay.SetActive(false);
	}

	public void OnOtherSelected()
	{
		selectedDisplay.SetActive(false);
	}

	public void OnSelectionCleared()
	{
		selectedDisplay.SetActive(false);
	}
	public void ToggleSelected()
	{
		// Asks the owning list to make this item's index active.
		pressedAudio.Play();
		myList.SetActiveItem(index);
	}
	public void SetOriginalPos()
	{
		// May be called before Start has cached the RectTransform.
		if(myRect == null)
		{
			myRect = GetComponent<RectTransform>();
		}

		// Records the current layout position and parent as the return point for StopFollow.
		originalPos = myRect.anchoredPosition;
		originalParent = transform.parent;
	}
}
