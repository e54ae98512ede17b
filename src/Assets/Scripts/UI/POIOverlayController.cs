/*
 * Runs the map's point-of-interest popup. ShowPopup fills the labels from the tapped POI,
 * remembers it and its map cell, and decides whether rovers may be offered. ShowDeployOptions
 * builds a selectable rover list, and DeployActiveRover sends the chosen rover to the remembered
 * cell and POI and then closes the overlay. Update re-checks every frame whether the deploy button
 * is enabled, and it turns off the list panel once its hide animation has ended. activePOI,
 * activeRover and curCell are shared state, so ShowPopup and a rover selection must come before a
 * deploy.
 */
using UnityEngine;
using UnityEngine.UI;

public class POIOverlayController : MonoBehaviour
{

    public GameObject roverListDisplay;
    public ScrollMenu roverMenu;
    public SelectionList roverList;

    public GameObject cantDeployLabel;

    public Button deployButton;
    public Button showRoverButton;

    public Text nameLabel;
    public Text descriptionLabel;
    public Text timeLabel;

    public Image resourceIcon;
    public Text resourceAmount;
    public GameObject poiPopup;

    public DynamicTranslationController translator;

    public AudioSource deployRoverAudio;

    private UIController uiController;
    private MapController mapController;
    private RoverManager roverManager;
    private ResourceController resourceController;

    /// <summary>
    /// Set by ShowPopup and cleared by DeployActiveRover. Update and Hide read it every time they
    /// run.
    /// </summary>
    private POIController activePOI;
    private RoverController activeRover;

    private BuildingInfoOverlayController specialistSelectionController;

    private DeuteriumWellController activeWell;

    private Animator backgroundAnimator;
    /// <summary>
    /// Map cell worked out from the screen position given to ShowPopup; DeployActiveRover uses it
    /// as the rover's target.
    /// </summary>
    private Vector2 curCell;

    private bool isShowingRoverList;
    /// <summary>
    /// True only while Refresh runs, so any SetActiveRover call made in that window does not open
    /// specialist selection.
    /// </summary>
    private bool isRefreshing;

    /// <summary>
    /// Looks up its collaborators with FindObjectOfType, so each one must already be in the scene
    /// when this Start runs.
    /// </summary>
    private void Start()
    {
        uiController = FindObjectOfType<UIController>();
        mapController = FindObjectOfType<MapController>();
        roverManager = FindObjectOfType<RoverManager>();
        specialistSelectionController = FindObjectOfType<BuildingInfoOverlayController>();
        resourceController = FindObjectOfType<ResourceController>();

        // The list panel's Animator plays the show and hide states, and Update watches those
        // states to know when to deactivate the panel.
        backgroundAnimator = roverListDisplay.GetComponent<Animator>();

        roverListDisplay.SetActive(false);
    }

    private void Update()
    {
        // Checked only while the deploy button is visible: ShowDeployOptions shows it, while Hide
        // and ShowPopup hide it.
        if(deployButton.gameObject.activeSelf)
        {
            bool canDeploy = true;

            // A mining POI blocks deploys while its resource store is full. For example,
            // MINING_BOTH with metal at 100 of 100 blocks even if silica is 20 of 100, and the
            // silica check is then skipped.
            if (activePOI != null)
            {
                if(activePOI.type == POIType.MINING_METALS || activePOI.type == POIType.MINING_BOTH)
                {
                    canDeploy = resourceController.GetCurResourceCount(ResourceType.METAL, false) < resourceController.GetMaxResourceCount(ResourceType.METAL);
                }

                if(canDeploy == true)
                {
                    if(activePOI.type == POIType.MINING_BOTH || activePOI.type == POIType.MINING_SILICAS)
                    {
                        canDeploy = resourceController.GetCurResourceCount(ResourceType.SILICA, false) < resourceController.GetMaxResourceCount(ResourceType.SILICA);
                    }
                }
            }

            // Also needs a chosen rover that has at least one specialist and is not upgrading.
            deployButton.interactable = canDeploy && activeRover != null && activeRover.GetNumAssignedSpecialists() > 0 && !activeRover.IsUpgrading();
        }

        // For a disabled deuterium well the button stays off and the amount shows the remaining
        // time. Once the well is enabled while the button is still off, the count is shown and
        // only the rover conditions decide the button. activeWell is cached by ShowPopup.
        if(activePOI != null)
        {
            if(activePOI.type == POIType.MINING_DEUTERIUM && !activePOI.enabled)
            {
                deployButton.interactable = false;
                resourceAmount.text = activeWell.GetRemainingTime();
            }
            else if(activePOI.type == POIType.MINING_DEUTERIUM && activePOI.enabled && !deployButton.interactable)
            {
                resourceAmount.text = "" + activeWell.GetDeuteriumCount();
                deployButton.interactable = activeRover != null && activeRover.GetNumAssignedSpecialists() > 0 && !activeRover.IsUpgrading();
            }
        }

        // While the chosen rover is upgrading, the list is rebuilt every frame, and the default
        // argument resets the selection to -1.
        if(activeRover != null && activeRover.IsUpgrading())
        {
            ShowDeployOptions(true);
        }

        // The panel stays active while it animates. It is deactivated only after a hidden state
        // reaches normalizedTime 1, the end of its first pass; isInitialized keeps the Animator
        // from being queried before it is ready.
        if(roverListDisplay.activeSelf && backgroundAnimator.isInitialized)
        {
            if(backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden") ||
               backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHiddenPremium") ||
               backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHiddenSoft") ||
               backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHiddenSoft0") ||
               backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHiddenSoft1") ||
               backgroundAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHiddenSoft2"))
            {
                if(backgroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    roverListDisplay.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Removes the POI highlight, hides the deploy button and the list, and closes the overlay.
    /// activePOI itself is not cleared here.
    /// </summary>
    public void Hide()
    {
        if(activePOI != null)
        {
            activePOI.HideSelection();
        }

        deployButton.gameObject.SetActive(false);
        HideRoverList();

        uiController.HideOverlay("POIOverlay");
    }

    /// <summary>
    /// Only starts the hide animation; Update deactivates the panel when it finishes.
    /// </summary>
    private void HideRoverList()
    {
        isShowingRoverList = false;
        backgroundAnimator.Play("OnHidden");
    }

    /// <summary>
    /// Resets the deploy UI first, then sets the labels, stores the POI and cell, gates
    /// showRoverButton, and finally asks UIController to show the overlay.
    /// </summary>
    public void ShowPopup(Vector2 _screenPos, POIController _controller)
    {
        if(GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("POI View");
        }

        deployButton.gameObject.SetActive(false);
        HideRoverList();

        curCell = mapController.GetCellFromScreenPos(_screenPos);

        string nameKey = string.Empty, descriptionKey = string.Empty;

        if (_controller.type == POIType.MINING_METALS)
        {
            nameKey = "metals_name";
            descriptionKey = "metals_descript";
        }
        else if (_controller.type == POIType.MINING_SILICAS)
        {
            nameKey = "silicas_name";
            descriptionKey = "silicas_descript";
        }
        else if (_controller.type == POIType.MINING_BOTH)
        {
            nameKey = "mining_name";
            descriptionKey = "mining_descript";
        }
        else if(_controller.type == POIType.DEBRIS)
        {
            nameKey = "debris_name";
            descriptionKey = "debris_descript";
        }
        else if(_controller.type == POIType.EXPLORE)
        {
            nameKey = "explore_name";
            descriptionKey = "explore_descript";
        }
        else if(_controller.type == POIType.MINING_DEUTERIUM)
        {
            nameKey = "deuterium_name";
            descriptionKey = "deuterium_descript";
        }

        nameLabel.text = translator.GetText(nameKey);
        descriptionLabel.text = translator.GetText(descriptionKey);

        activePOI = _controller;

        // Uses the same capacity rule as Update, but here it gates showRoverButton and shows
        // cantDeployLabel when deploying is blocked.
        bool active = true;

        if (activePOI != null)
        {
            if (activePOI.type == POIType.MINING_METALS || activePOI.type == POIType.MINING_BOTH)
            {
                active = resourceController.GetCurResourceCount(ResourceType.METAL, false) < resourceController.GetMaxResourceCount(ResourceType.METAL);
            }

            if (active == true)
            {
                if (activePOI.type == POIType.MINING_BOTH || activePOI.type == POIType.MINING_SILICAS)
                {
                    active = resourceController.GetCurResourceCount(ResourceType.SILICA, false) < resourceController.GetMaxResourceCount(ResourceType.SILICA);
                }
            }
        }

        showRoverButton.interactable = active;
        cantDeployLabel.SetActive(!active);

        // Only POIs with resources show the amount and the icon; for the others both widgets are
        // hidden.
        if (_controller.hasResources)
        {
            resourceAmount.text = "" + _controller.resourceAmount;
            resourceIcon.sprite = _controller.resourceIcon;
        }

        resourceAmount.gameObject.SetActive(_controller.hasResources);
        resourceIcon.gameObject.SetActive(_controller.hasResources);

        // A disabled deuterium well blocks showing rovers and shows its remaining time in place of
        // an amount.
        if(activePOI.type == POIType.MINING_DEUTERIUM)
        {
            activeWell = activePOI.GetComponent<DeuteriumWellController>();

            if(!activePOI.enabled)
            {
                showRoverButton.interactable = false;
                resourceAmount.text = activeWell.GetRemainingTime();
            }
        }

        uiController.ShowStateAsOverlay("POIOverlay");
    }

    public void ShowDeployOptions(bool _resetList = true)
    {
        // Read before the rebuild so that _resetList false can restore the same index; true clears
        // the selection with -1.
        int selected = roverList.GetActiveItem();
        isShowingRoverList = true;

        // Starts disabled; Update enables it once a rover meets the conditions.
        deployButton.interactable = false;
        deployButton.gameObject.SetActive(true);

        RoverController[] rovers = roverManager.GetRoversNotUpgrading();
        // One menu entry per rover, and entry i displays rovers[i] with index i.
        GameObject[] roverSelectionOptions = roverMenu.CreateMenu(rovers.Length);

        for (int i = 0; i < roverSelectionOptions.Length; ++i)
        {
            roverSelectionOptions[i].GetComponent<RoverDisplayListItem>().DisplayRover(rovers[i], i);
        }

        // With zero options, roverList keeps its existing items and is not rebuilt.
        if (roverSelectionOptions != null && roverSelectionOptions.Length > 0)
        {
            roverList.items = roverSelectionOptions;
            roverList.Construct(false);
        }

        roverList.SetActiveItem(_resetList ? -1 : selected);

        roverListDisplay.SetActive(true);
        backgroundAnimator.Play("OnShown");
    }

    public bool IsShowingRoverList()
    {
        return isShowingRoverList;
    }

    public void SetActiveRover(RoverController _controller)
    {
        activeRover = _controller;

        // A rover with no specialists gets the specialist selection opened, so it can be staffed
        // before it is deployed.
        if(!isRefreshing && activeRover != null && activeRover.GetNumAssignedSpecialists() == 0)
        {
            specialistSelectionController.DisplaySpecialistSelection(activeRover);
        }
    }

    public RoverController GetActiveRover()
    {
        return activeRover;
    }

    public void DeployActiveRover()
    {
        if(activeRover != null)
        {
            // Deploy steps: assign the rover to the POI, clear the rover and POI references, play
            // the sound, then close. Because activePOI is null by then, Hide skips HideSelection,
            // which was already called.
            activeRover.AssignToPOI(curCell, 1, 1, activePOI);
            activeRover = null;
            activePOI.HideSelection();
            activePOI = null;
            deployRoverAudio.Play();

            Hide();
        }
    }

    /// <summary>
    /// Rebuilds only if the list is showing; _resetSelectionList false keeps the current selection.
    /// </summary>
    public void Refresh(bool _resetSelectionList = true)
    {
        isRefreshing = true;
        if (isShowingRoverList)
        {
            ShowDeployOptions(_resetSelectionList);
        }

        isRefreshing = false;
    }
}
