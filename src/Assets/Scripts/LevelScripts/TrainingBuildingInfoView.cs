/*
 * Shows a training building overlay: its sprite, skill, description, level, specialist slots and a
 * scrollable list of idle specialists that can be dragged into slots. ShowTrainingBuilding fills
 * all of it and blocks player movement, and while a building is active Update redraws the training
 * speed bar every frame. A drop on a slot goes through CheckSpecialistSelectionDragPosition, which
 * assigns the specialist and calls Refresh. Refresh re-runs ShowTrainingBuilding on the same
 * building, so the slots and the list are rebuilt. Hide clears the building and the showing flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingBuildingInfoView : MonoBehaviour
{
    private UIController uiController = null;
    private SpecialistManager specialistManager = null;
    private PlayerController playerController = null;
    private NewBuildingViewController newBuildingView = null;
    private DynamicTranslationController translator = null;
    private SpecialistViewController specialistViewController = null;
    private BuildingInfoOverlayController specialistSelectionController = null;
    /// <summary>
    /// Handed to each list item so items can call back into a training view; it is whichever
    /// instance FindObjectOfType returns.
    /// </summary>
    private TrainingBuildingInfoView trainingView = null;
    private LaunchPadOverlayController launchOverlayController = null;
    private SpecialistRecruitController recruitController = null;
    
    public Text nameLabel = null;
    public Text levelLabel = null;
    public Image buildingImage = null;
    public Text skillLabel = null;
    public GameObject infoBox = null;
    public Text descriptLabel = null;
    public ScrollMenu specialistAssignmentScrollMenu;
    public SpecialistSlotDisplayController[] specialistSlotControllers;

    private BuildingController activeBuilding = null;

    private bool isShowing = false;

    public BuildingInfoOverlayController.DisplayBar displayBar;

    void Start()
    {
        uiController = GameObject.FindObjectOfType<UIController>();
        specialistManager = GameObject.FindObjectOfType<SpecialistManager>();
        playerController = GameObject.FindObjectOfType<PlayerController>();
        newBuildingView = GameObject.FindObjectOfType<NewBuildingViewController>();
        translator = GetComponent<DynamicTranslationController>();
        recruitController = GameObject.FindObjectOfType<SpecialistRecruitController>();
        specialistViewController = GameObject.FindObjectOfType<SpecialistViewController>();
        specialistSelectionController = GameObject.FindObjectOfType<BuildingInfoOverlayController>();
        trainingView = GameObject.FindObjectOfType<TrainingBuildingInfoView>();
        launchOverlayController = GameObject.FindObjectOfType<LaunchPadOverlayController>();
    }

    void Update()
    {

        if (activeBuilding != null)
        {
            // Speed is a multiplier above 1, shown as the percentage gain; for example, 1.25
            // displays 25%.
            displayBar.statsNumber.text = ((activeBuilding.GetTrainingSpeed() - 1f) * 100f).ToString("0") + "%";
            // Fill is speed over its maximum; for example, 1.25 of 2 gives 0.625.
            displayBar.statsBar.fillAmount = activeBuilding.GetTrainingSpeed() / activeBuilding.GetMaxTrainingSpeed();
        }
    }

    public void ShowTrainingBuilding(BuildingController _controller)
    {
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Building Info View");
        }
        activeBuilding = _controller;
        
        // Picks the sprite whose name equals the building's sprite name. If none matches, the
        // image keeps whatever sprite it already had.
        for (int i = 0; i < newBuildingView.buildingSprites.Length; i++)
        {
            if (newBuildingView.buildingSprites[i].name == activeBuilding.GetSpriteName())
            {
                buildingImage.sprite = newBuildingView.buildingSprites[i];
                break;
            }
        }

        skillLabel.text = "(" + activeBuilding.GetAssociatedSkillName() + ")";
        descriptLabel.text = activeBuilding.GetDescription();
        levelLabel.text = string.Empty + (activeBuilding.GetCurrentLevel() + 1);
        nameLabel.text = activeBuilding.GetName();
        
        SpecialistController[] currentSpecialists = activeBuilding.GetSpecialists();
        int numSpecialists = activeBuilding.GetNumSpecialists();

        // Slots below the building's specialist count show either the assigned specialist or an
        // empty slot. The rest are locked and labelled with ten times the slot index; for example,
        // slot 2 shows 20. currentSpecialists must hold at least numSpecialists entries.
        for (int i = 0; i < specialistSlotControllers.Length; i++)
        {
            // Each slot's index is rewritten on every show so it matches its position in this
            // array.
            specialistSlotControllers[i].index = i;

            if (i < numSpecialists)
            {
                if (currentSpecialists[i] != null)
                {
                    specialistSlotControllers[i].ShowSpecialist(currentSpecialists[i]);
                }
                else
                {
                    specialistSlotControllers[i].ShowEmptySlot();
                }
            }
            else
            {
                specialistSlotControllers[i].ShowLockedSlot(translator.GetText("building_locked_prefix") + (i * 10) + translator.GetText("locked_suffix"));
            }
        }

        isShowing = true;

        // Movement stays blocked while the overlay is up; each Refresh passes through here again.
        playerController.SetCanMove(false);

        CreateSpecialistList();
        
        uiController.ShowStateAsOverlay("TrainingBuildingInfoOverlay");
    }

    public void Hide()
    {
        isShowing = false;
        uiController.HideOverlay("TrainingBuildingInfoOverlay");
        if (activeBuilding != null)
        {
            activeBuilding = null;
            GameObject.FindObjectOfType<BuildingViewController>().Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the scroll menu with one item per idle specialist. CreateMenu returns the item
    /// objects in order, so index walks them alongside i. Each item receives the shared controllers
    /// before it displays anything, and SetOriginalPos runs before DisplaySpecialist, which also
    /// gets this building's skill name.
    /// </summary>
    private void CreateSpecialistList()
    {
        SpecialistController[] UnassignedSpecialists = specialistManager.GetIdleSpecialists();

        GameObject[] arr = specialistAssignmentScrollMenu.CreateMenu(UnassignedSpecialists.Length);
        int index = 0;

        for (int i = 0; i < UnassignedSpecialists.Length; i++)
        {
            SpecialistDisplayListItem itemController = arr[index++].GetComponent<SpecialistDisplayListItem>();
            itemController.specialistViewController = specialistViewController;
            itemController.specialistSelectionController = specialistSelectionController;
            itemController.trainingView = trainingView;
            itemController.launchOverlayController = launchOverlayController;
            itemController.specialistManager = specialistManager;
            itemController.recruitController = recruitController;
            itemController.SetOriginalPos();
            itemController.DisplaySpecialist(UnassignedSpecialists[i], activeBuilding.GetAssociatedSkillName());
        }
    }

    /// <summary>
    /// Handles a specialist dropped on a slot. It finds the slot's position, keeping 0 if the slot
    /// is not in the array, and does nothing for a locked slot. An occupied slot is emptied first
    /// so the new specialist takes its place. After the assignment, Refresh redraws the whole
    /// overlay.
    /// </summary>
    public void CheckSpecialistSelectionDragPosition(SpecialistDisplayListItem _specialist, SpecialistSlotDisplayController _slot)
    {
        int index = 0;

        for (int i = 0; i < specialistSlotControllers.Length; i++)
        {
            if (specialistSlotControllers[i] == _slot)
            {
                index = i;
                break;
            }
        }

        if (!_slot.lockedSlotDisplayObject.activeSelf)
        {
            if (_slot.specialistDisplayObject.activeSelf)
            {
                _slot.RemoveSpecialist();
            }
            if (activeBuilding != null)
            {
                _specialist.AssignSpecialistToBuilding(index, activeBuilding);
            }
            Refresh();
        }
    }

    /// <summary>
    /// Redraws only while a building is active, so calling it after Hide does nothing.
    /// </summary>
    public void Refresh()
    {
        if (activeBuilding != null)
        {
            ShowTrainingBuilding(activeBuilding);
        }
    }

    public void ToggleInfoBox()
    {
        infoBox.SetActive(!infoBox.activeSelf);
    }

    public bool IsShowing()
    {
        return isShowing;
    }
}
