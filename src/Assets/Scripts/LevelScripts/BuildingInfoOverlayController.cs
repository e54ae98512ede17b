/*
 * Shows a rover's specialist overlay: its name, one-based level and sprite, and one slot
 * controller per slot marked locked, filled or empty. It also lists the idle specialists from
 * SpecialistManager. Dropping a list item on an open slot assigns that specialist to the rover at
 * the slot's index, then the whole display is rebuilt. While it shows, the player controller is
 * told it cannot move.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The specialist selection overlay of a rover: its slots, and the idle specialists to drag onto them.
/// </summary>
public class BuildingInfoOverlayController : MonoBehaviour
{
    /// <summary>
    /// One stat bar of an info view: its name, its number and its fill.
    /// </summary>
    [System.Serializable]
    public class DisplayBar
    {
        public Text statsText;
        public Text statsNumber;
        public Image statsBar;
    }

    // UI ======================================================================================================
    public Text nameLabel;
    public Text levelLabel;
    public Image roverImage;
    public ScrollMenu specialistAssignmentScrollMenu;
    public SpecialistSlotDisplayController[] specialistSlotControllers = new SpecialistSlotDisplayController[0];

    // MISC DATA ===============================================================================================
    private const string STATE_NAME = "SpecialistSelectionOverlay";

    private UIController uiController;
    private SpecialistManager specialistManager;
    private RoverManager roverManager;
    private PlayerController playerController;
    private DynamicTranslationController translator;
    private SpecialistViewController specialistViewController;
    private TrainingBuildingInfoView trainingView;
    private LaunchPadOverlayController launchOverlayController;
    private SpecialistRecruitController recruitController;

    private RoverController activeRover;
    private bool isShowing;



    void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // uiController doubles as the flag that all the references were already found.
        if (uiController == null)
        {
            uiController = FindObjectOfType<UIController>();
            specialistManager = FindObjectOfType<SpecialistManager>();
            roverManager = FindObjectOfType<RoverManager>();
            playerController = FindObjectOfType<PlayerController>();
            translator = GetComponent<DynamicTranslationController>();
            specialistViewController = FindObjectOfType<SpecialistViewController>();
            trainingView = FindObjectOfType<TrainingBuildingInfoView>();
            launchOverlayController = FindObjectOfType<LaunchPadOverlayController>();
            recruitController = FindObjectOfType<SpecialistRecruitController>();
        }
    }



    // MISC METHODS ============================================================================================
    public void DisplaySpecialistSelection(RoverController _rover)
    {
        Initialize();
        activeRover = _rover;

        nameLabel.text = activeRover.name;
        levelLabel.text = string.Empty + (activeRover.GetCurrentLevel() + 1);
        roverImage.sprite = roverManager.GetSpriteForRover(activeRover);

        SpecialistController[] currentSpecialists = activeRover.GetSpecialists();
        int numSpecialists = activeRover.GetMaxSpecialists();

        for (int i = 0; i < specialistSlotControllers.Length; i++)
        {
            // Each slot's index is set to its array position on every display.
            specialistSlotControllers[i].index = i;

            // Slots at or beyond the rover's current maximum are locked: with a maximum of 2,
            // slots 2 and 3 show the level that unlocks them.
            if (i >= numSpecialists)
            {
                // Locked text is the translated prefix, then the unlocking level number, then the
                // translated suffix.
                specialistSlotControllers[i].ShowLockedSlot(translator.GetText("building_locked_prefix") + GetLevelUnlockingSlot(i) + translator.GetText("locked_suffix"));
            }
            else if (currentSpecialists[i] != null)
            {
                specialistSlotControllers[i].ShowSpecialist(currentSpecialists[i]);
            }
            else
            {
                specialistSlotControllers[i].ShowEmptySlot();
            }
        }

        CreateSpecialistList();

        isShowing = true;
        playerController.SetCanMove(false);
        uiController.ShowStateAsOverlay(STATE_NAME);
    }

    public void Hide()
    {
        isShowing = false;
        activeRover = null;
        uiController.HideOverlay(STATE_NAME);
    }

    public void Refresh()
    {
        if (activeRover != null)
        {
            // Rebuilds the whole overlay, list included, and does nothing once Hide has cleared
            // the rover.
            DisplaySpecialistSelection(activeRover);
        }
    }

    public bool IsShowing()
    {
        return isShowing;
    }

    /// <summary>
    /// A specialist dropped on a slot: it takes that slot of the rover (replacing whoever was there).
    /// </summary>
    public void CheckSpecialistSelectionDragPosition(SpecialistDisplayListItem _specialist, SpecialistSlotDisplayController _slot)
    {
        // A slot that is not one of this overlay's gives -1 and is ignored, as is a locked slot.
        int index = System.Array.IndexOf(specialistSlotControllers, _slot);

        if (index < 0 || _slot.lockedSlotDisplayObject.activeSelf)
        {
            return;
        }

        if (_slot.specialistDisplayObject.activeSelf)
        {
            // An occupied slot is emptied first, so the dropped specialist replaces whoever was
            // there.
            _slot.RemoveSpecialist();
        }

        if (activeRover != null)
        {
            _specialist.AssignSpecialistToRover(index, activeRover, true);
        }

        Refresh();
    }

    private void CreateSpecialistList()
    {
        SpecialistController[] idleSpecialists = specialistManager.GetIdleSpecialists();
        // CreateMenu makes one item per idle specialist; item i shows specialist i.
        GameObject[] items = specialistAssignmentScrollMenu.CreateMenu(idleSpecialists.Length);

        for (int i = 0; i < idleSpecialists.Length; i++)
        {
            SpecialistDisplayListItem item = items[i].GetComponent<SpecialistDisplayListItem>();
            // Each item gets its scene references from this overlay rather than finding them
            // itself.
            item.specialistViewController = specialistViewController;
            item.specialistSelectionController = this;
            item.trainingView = trainingView;
            item.launchOverlayController = launchOverlayController;
            item.specialistManager = specialistManager;
            item.recruitController = recruitController;
            item.SetOriginalPos();
            item.DisplaySpecialist(idleSpecialists[i], "Exploration");
        }
    }

    private int GetLevelUnlockingSlot(int _slot)
    {
        // Returns the first level, one-based, whose specialist maximum exceeds the slot index. For
        // example, with values {1, 2, 4} and slot 2, level index 2 is the first above 2, so it
        // returns 3. If no level opens the slot, it returns the number of levels.
        int[] maxSpecialists = activeRover.data.maxSpecialistValues;

        for (int i = 0; i < maxSpecialists.Length; i++)
        {
            if (maxSpecialists[i] > _slot)
            {
                return i + 1;
            }
        }

        return maxSpecialists.Length;
    }
}
